using System.Collections;
using UnityEngine;
using Photon.Pun;


public class EnemyMoving : Enemy
{
    [Header("Enemy parameters")]
    public GameObject enemy;
    public float speed = 3.0f;
    [Space]
    public int startPath = 0;
    public Transform pathRoot;

    // Private
    private PhotonView _photonView;
    private Vector3 _initPos;


    private void Awake()
    {
        _photonView = GetComponent<PhotonView>();
        enemy.GetComponent<EnemyCollision>().SetEnemyController(this);
    }

    private void Start()
    {
        StartMoving();
    }

    /// <summary>
    /// Start moving enemy
    /// with pathRoot as an array of path points
    /// </summary>
    public void StartMoving()
    {
        // Only one client counts
        if (_photonView.IsMine)
        {
            // If contains children as path,
            // and has a speed to move along it,
            // start moving the enemy
            if (pathRoot.childCount > 0 && speed >0)
            {
                // A patrol left running from before a respawn would fight the new one.
                StopAllCoroutines();
                StartCoroutine(Moving());
            }
        }
    }

    /// <summary>
    /// Controlled moving for enemy,
    /// starting from 0 index (Current position) in path,
    /// up to the last index, and start back again from 0,
    /// </summary>
    private IEnumerator Moving()
    {
        // add start position for start position
        int vStartIndex = startPath;
        // The first lap starts at startPath; the next ones at child 0, where the last segment ends.
        int vLapStartIndex = vStartIndex;

        // Teleports to the starting waypoint first, so startPath must be a valid child index of
        // pathRoot.
        enemy.transform.position = pathRoot.GetChild(vStartIndex).position;
        enemy.transform.rotation = pathRoot.GetChild(vStartIndex).rotation;

        // while enemy object active
        while (enemy.activeSelf)
        {
            // Start with startpath Index
            for (int i = vLapStartIndex; i < pathRoot.childCount; i++)
            {
                int vNextIndex = i + 1;

                // Past the last waypoint the target wraps to child 0, so the patrol is a closed
                // loop.
                if (vNextIndex >= pathRoot.childCount)
                {
                    vNextIndex = 0;
                }

                // Beginning position and rotation
                float vEllapsed = 0;
                // Duration is distance divided by speed, so waypoints 6 units apart at speed 3
                // take 2 seconds; coincident waypoints give 0 and skip the loop.
                float vDuration = Vector3.Distance(pathRoot.GetChild(i).position, pathRoot.GetChild(vNextIndex).position) / speed;

                // Moving
                while (vEllapsed < vDuration)
                {
                    // Advancing by fixedDeltaTime keeps the motion tied to the physics step that
                    // the WaitForFixedUpdate yields follow.
                    vEllapsed += Time.fixedDeltaTime;

                    enemy.transform.position = Vector3.Lerp(pathRoot.GetChild(i).position, pathRoot.GetChild(vNextIndex).position, vEllapsed / vDuration);

                    // instead of using yield return null, use fixedupdate
                    // to match the animation
                    yield return new WaitForFixedUpdate();
                }

                // Snaps to the exact waypoint because the last fixed step can overshoot or stop
                // short of a ratio of 1.
                enemy.transform.position = pathRoot.GetChild(vNextIndex).position;

                // Rotating
                vEllapsed = 0;
                // Every turn takes half a second whatever the angle.
                vDuration = 0.5f;

                Quaternion vInitRotation = enemy.transform.rotation;
                // Looks from the next waypoint back toward the current one, so the forward axis
                // faces away from the direction just travelled.
                Quaternion vFinalRotation = Quaternion.LookRotation(pathRoot.GetChild(i).position - pathRoot.GetChild(vNextIndex).position, enemy.transform.up);

                while (vEllapsed < vDuration)
                {
                    vEllapsed += Time.fixedDeltaTime;

                    enemy.transform.rotation = Quaternion.Lerp(vInitRotation, vFinalRotation, vEllapsed / vDuration);

                    yield return new WaitForFixedUpdate();
                }

                enemy.transform.rotation = vFinalRotation;
            }

            vLapStartIndex = 0;
        }

        // Set back to default start position and rotation to avoid bug
        enemy.transform.position = pathRoot.GetChild(vStartIndex).position;
        enemy.transform.rotation = pathRoot.GetChild(vStartIndex).rotation;
    }

    public override void RespawnEnemy()
    {
        StartCoroutine(RespawningEnemy());
    }

    /// <summary>
    /// Respawn counting, disable this enemy, for specific duration,
    /// in which, console play sonic effect, waiting,
    /// and allow enemy to be activated back and start moving
    /// </summary>
    protected override IEnumerator RespawningEnemy()
    {
        // Buffered via the server, so players who join later also receive the hidden state and the
        // later reactivation.
        _photonView.RPC("CmdActivateEnemy", RpcTarget.AllBufferedViaServer, new object[] { false });

        yield return new WaitForSeconds(respawnDuration);

        // Instantiate visual branches, for a period,
        // copy sonic left over behavior
        PhotonNetwork.Instantiate("FX/EnemyRespawnFX", transform.position, transform.rotation);

        // The one-second wait lets the respawn effect play before the enemy reappears.
        yield return new WaitForSeconds(1);

        _photonView.RPC("CmdActivateEnemy", RpcTarget.AllBufferedViaServer, new object[] { true });

        // objectd need to be enabled first, before start moving again
        while (!enemy.activeSelf)
        {
            yield return null;
        }

        // StartMoving only runs the patrol on the owning client; the others see the synced
        // position.
        StartMoving();
    }

    /// <summary>
    /// Activate enemy and let other players see
    /// </summary>
    [PunRPC]
    private void CmdActivateEnemy(bool pActivate)
    {
        enemy.SetActive(pActivate);
    }
}
