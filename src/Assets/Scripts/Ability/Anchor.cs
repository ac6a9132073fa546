/*
 * The server destroys this networked object once the time passed to SetDuration has elapsed.
 */
using Mirror;
using UnityEngine;

public class Anchor : NetworkBehaviour
{
    [SyncVar] private float duration;
    private float spawnTime;

    public void SetDuration(float duration)
    {
        this.duration = duration;
        this.spawnTime = Time.time;
    }

    public bool IsExpired()
    {
        return Time.time - spawnTime >= duration;
    }

    private void Update()
    {
        // Before SetDuration runs, both values are zero, so the server destroys it on its first
        // frame.
        if (isServer && IsExpired())
        {
            NetworkServer.Destroy(gameObject);
        }
    }
}
