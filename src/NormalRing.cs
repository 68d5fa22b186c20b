/*
 * A collectible ring that, once taken, hides on every client for 10 seconds, then reappears and
 * spawns a networked particle effect at its position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

public class NormalRing : MonoBehaviour
{

    public GameObject ringMesh;

    private Collider _collider;
    private PhotonView _photonView;

    void Awake()
    {
        _photonView = GetComponent<PhotonView>();
        _collider = GetComponent<Collider>();
    }

    public void TakeRing()
    {
        StartCoroutine(TakingRing());
    }

    private IEnumerator TakingRing()
    {
        // AllBufferedViaServer runs the RPC on every client, the sender included, and buffers it
        // so players joining later replay the hide and show in order.
        _photonView.RPC("CmdActivateRing", RpcTarget.AllBufferedViaServer, false);
        yield return new WaitForSeconds(10f);
        _photonView.RPC("CmdActivateRing", RpcTarget.AllBufferedViaServer, true);
        // Spawned through Photon from the FX/RingParticles resource, so every client sees the
        // effect.
        PhotonNetwork.Instantiate("FX/RingParticles", transform.position, Quaternion.identity, 0);
    }

    [PunRPC]
    private void CmdActivateRing(bool pActivate)
    {
        ringMesh.SetActive(pActivate);
        _collider.enabled = pActivate;
    }
}
