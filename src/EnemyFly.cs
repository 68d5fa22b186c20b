/*
 * Bobs a child enemy object up and down and brings it back after it is hit. Awake registers this
 * component as the child's controller. Only the owner of the PhotonView runs the flight.
 * Respawning hides the child on every client through a buffered RPC, waits, spawns an effect,
 * shows the child again, then restarts the flight.
 */
using System.Collections;
using UnityEngine;
using Photon.Pun;

public class EnemyFly : Enemy
{
    [Header("Enemy parameters")]
    public GameObject enemy;

    public float speed = 3 , heightOffset = 1; // Trocar para NaN para manter parado

    PhotonView _photonView;

    Vector3 _initPos;

    void Awake()
    {
        _photonView = GetComponent<PhotonView>();

        enemy.GetComponent<EnemyCollision>().SetEnemyController(this);
    }

    void Start()
    {
        StartFlying();
    }

    void StartFlying()
    {
        if (_photonView.IsMine && speed > 0) // If speed == 0 inimigo não se move, funciona com speed Nan // Trocar para NaN para manter parado
        {
            StartCoroutine(Flying());
        }
    }

    IEnumerator Flying()
    {
        _initPos = enemy.transform.position;

        // Adds a random phase so that several enemies don't bob in step.
        float startTime = Time.time + Random.Range(0, Mathf.PI);

        while (enemy.activeSelf)
        {
            enemy.transform.position = _initPos + Vector3.up * Mathf.Sin(Time.time * speed - startTime) * heightOffset;

            yield return new WaitForFixedUpdate();
        }

        // Reached once the child is hidden, and puts it back at its start height.
        enemy.transform.position = _initPos;
    }

    public override void RespawnEnemy()
    {
        StartCoroutine(RespawningEnemy());
    }

    protected override IEnumerator RespawningEnemy()
    {
        _photonView.RPC("CmdActivateEnemy", RpcTarget.AllBufferedViaServer, false);

        yield return new WaitForSeconds(respawnDuration);

        PhotonNetwork.Instantiate("FX/EnemyRespawnFX", transform.position, transform.rotation);
        yield return new WaitForSeconds(1);

        _photonView.RPC("CmdActivateEnemy", RpcTarget.AllBufferedViaServer, true);

        // The RPC goes through the server, so this waits until the child is really active, since
        // Flying would stop at once on an inactive child.
        while (!enemy.activeSelf)
        {
            yield return null;
        }

        StartFlying();
    }

    [PunRPC]
    void CmdActivateEnemy(bool pActivate)
    {
        enemy.SetActive(pActivate);
    }
}
