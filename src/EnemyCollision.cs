/*
 * On damage, spawns the death effect over the network by prefab name from FX, then lets the
 * registered enemy respawn.
 */
using UnityEngine;
using Photon.Pun;

public class EnemyCollision : MonoBehaviour
{
    public GameObject deathParticles;

    private Enemy _enemyController;

    public void SetEnemyController(Enemy pController)
    {
        _enemyController = pController;
    }

    public void TakeDamage()
    {
        PhotonNetwork.Instantiate("FX/" + deathParticles.name, transform.position, transform.rotation);

        _enemyController.RespawnEnemy();
    }
}
