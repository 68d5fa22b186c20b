/*
 * Plays a networked respawn effect as soon as it is spawned. Start runs one coroutine that plays
 * the particles and grows the sphere from zero to sphereScaleMax over fxDuration. It then stops
 * the particles and, over half that time, fades the sphere's material alpha to zero while doubling
 * its scale. At the end, only the owning client destroys the object through PhotonNetwork.
 */
using UnityEngine;
using Photon.Pun;
using System.Collections;

public class EnemyRespawnFX : MonoBehaviour
{
    [Header("Objects")]
    public GameObject spawnSphere;
    public ParticleSystem spawnParticles;

    [Header("Parameters")]
    public float sphereScaleMax = 1f;
    public float fxDuration = 0.5f;

    // Private
    private PhotonView _photonView;


    private void Awake()
    {
        _photonView = GetComponent<PhotonView>();
    }

    private void Start()
    {
        StartCoroutine(SpawningFX());
    }

    /// <summary>
    /// Grow the sphere while the particles play,
    /// then fade it out and remove the effect.
    /// </summary>
    private IEnumerator SpawningFX()
    {
        spawnParticles.Play();
        spawnSphere.SetActive(true);

        // Scale from 0, to max
        float vEllapsed = 0;
        float vDuration = fxDuration;

        while (vEllapsed < vDuration)
        {
            // The last frame can push vEllapsed past vDuration, but Mathf.Lerp clamps t to 1, so
            // the scale ends exactly at sphereScaleMax.
            vEllapsed += Time.deltaTime;

            spawnSphere.transform.localScale = Vector3.one * Mathf.Lerp(0, sphereScaleMax, vEllapsed / vDuration);

            yield return null;
        }

        spawnParticles.Stop();

        // Fade the material
        Renderer vRenderer = spawnSphere.GetComponent<Renderer>();
        Color vColor = vRenderer.material.color;
        float vAlpha = vColor.a;
        vEllapsed = 0;
        // For example, with fxDuration 0.5 the sphere grows for 0.5 s and fades for 0.25 s.
        vDuration = fxDuration / 2;

        while (vEllapsed < vDuration)
        {
            vEllapsed += Time.deltaTime;

            vColor.a = Mathf.Lerp(vAlpha, 0, vEllapsed / vDuration);
            vRenderer.material.color = vColor;

            spawnSphere.transform.localScale = Vector3.one * Mathf.Lerp(sphereScaleMax, sphereScaleMax * 2, vEllapsed / vDuration);

            yield return null;
        }

        // Destroy object to avoid cluttering
        if (_photonView.IsMine)
        {
            PhotonNetwork.Destroy(gameObject);
        }
    }
}
