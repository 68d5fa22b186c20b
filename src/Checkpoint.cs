/*
 * Marks one checkpoint by lighting its emission; the parent CheckpointManager blackens every
 * sibling first, so SetCheckpoint leaves only this one lit.
 */
using UnityEngine;

public class Checkpoint : MonoBehaviour
{
    private CheckpointManager _checkpointManager;
    private Renderer _renderer;

    void Awake()
    {
        // The parent object must carry a CheckpointManager; a checkpoint without a parent would
        // fail here on transform.parent.
        _checkpointManager = transform.parent.GetComponent<CheckpointManager>();
        _renderer = GetComponent<Renderer>();
    }

    public void SetColor(Color pColor)
    {
        // Only material slots 0 and 2 get the color, while ResetColor blackens every slot.
        _renderer.materials[0].SetColor("_EmissionColor", pColor);
        _renderer.materials[2].SetColor("_EmissionColor", pColor);
    }

    public void ResetColor()
    {
        for (int i = 0; i < _renderer.materials.Length; i++)
        {
            _renderer.materials[i].SetColor("_EmissionColor", Color.black);
        }
    }

    public void SetCheckpoint()
    {
        _checkpointManager.SetCheckpoint(gameObject);
    }

}
