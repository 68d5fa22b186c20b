using UnityEngine;

/// <summary>
/// This scripts will allow the dropdown to select
/// which map this player going to enter,
/// same with his teammate
/// </summary>
public class MapManager : MonoBehaviour
{
    public string[] sceneNames;

    public void SetMap(int pIndex)
    {
        // Relies on LocalPlayerInstance being set; pIndex must be within sceneNames, or an
        // exception is thrown.
        SonicController.LocalPlayerInstance.GetComponent<SonicController>().LoadScene(sceneNames[pIndex]);
    }
}
