/*
 * Keeps its child checkpoints exclusive: every child is turned black before the chosen one
 * receives the active color.
 */
using UnityEngine;

public class CheckpointManager : MonoBehaviour
{
    /// <summary>
    /// HDR color without alpha, so the emission can go above 1.
    /// </summary>
    [ColorUsage(false, true)]
    public Color checkpointActiveColor;

    public void SetCheckpoint(GameObject pCheckpoint)
    {
        foreach (Transform vCheckpoint in transform)
        {
            vCheckpoint.GetComponent<Checkpoint>().ResetColor();
        }

        pCheckpoint.GetComponent<Checkpoint>().SetColor(checkpointActiveColor);
    }

    public void ResetCheckpoints()
    {
        foreach (Transform vCheckpoint in transform)
        {
            vCheckpoint.GetComponent<Checkpoint>().ResetColor();
        }
    }
}
