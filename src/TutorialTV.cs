/*
 * Shows the assigned tutorial texture on material slot 3 and hides screens marked isRestart
 * whenever play is online.
 */
using UnityEngine;
using Photon.Pun;

public class TutorialTV : MonoBehaviour
{
    public bool isRestart;
    public Renderer meshRenderer;
    public Texture tutorialTexture;

    void Start()
    {
        meshRenderer.materials[3].mainTexture = tutorialTexture;

        if(isRestart && !PhotonNetwork.OfflineMode)
            gameObject.SetActive(false);
    }
}
