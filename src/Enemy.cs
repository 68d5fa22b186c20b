/*
 * Base for enemies with a respawn delay, where subclasses supply the respawn steps.
 */
using System.Collections;
using UnityEngine;

public class Enemy : MonoBehaviour
{
    [Header("Respawn")]
    public float respawnDuration = 10;

    public virtual void RespawnEnemy()
    {
    }

    protected virtual IEnumerator RespawningEnemy()
    {
        yield return null;
    }
}
