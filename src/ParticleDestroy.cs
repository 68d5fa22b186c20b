using UnityEngine;
using Photon.Pun;

public class ParticleDestroy : MonoBehaviour
{
    /// <summary>
    /// After the particle system stopped,
    /// destroy this object to not spam too much object
    /// </summary>
    public void OnParticleSystemStopped()
    {
        // Only the owner destroys it, which removes the copy on every client; Unity calls this
        // only if the particle system's stop action is set to Callback.
        if (GetComponent<PhotonView>().IsMine)
        {
            PhotonNetwork.Destroy(gameObject);
        }
    }
}
