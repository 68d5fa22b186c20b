/*
 * A short-lived networked ring that flashes its visual on and off and then removes itself across
 * the network once its lifetime ends.
 */
using UnityEngine;
using Photon.Pun;

public class DamageRing : MonoBehaviour
{
    public GameObject ringVisual;

    [Space]
    public float damageDuration = 3f;
    public float blinkDuration = 0.1f;

    private float _damageEllapsed;
    private float _blinkEllapsed;

    private PhotonView _photonView;

    void Awake()
    {
        _photonView = GetComponent<PhotonView>();
    }

    void Update()
    {
        //Blinking timer
        if(_blinkEllapsed < blinkDuration)
            _blinkEllapsed += Time.deltaTime;
        else
        {
            // Each time the blink timer passes blinkDuration the visual flips, so with the
            // defaults it toggles about every 0.1 s for 3 s.
            _blinkEllapsed = 0f;
            ringVisual.SetActive(!ringVisual.activeSelf);
        }

        //Damage timer
        _damageEllapsed += Time.deltaTime;

        // Only the owning client calls PhotonNetwork.Destroy, which removes the ring on every
        // client; the others just keep counting.
        if (_damageEllapsed >= damageDuration && _photonView.IsMine)
        {
            PhotonNetwork.Destroy(gameObject);
        }
    }
}
