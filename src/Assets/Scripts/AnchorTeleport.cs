/*
 * Lets the local player drop one networked anchor under their feet and later teleport back onto
 * it, with each action gated by its own countdown. Input and timers run only on the owning client.
 * Placement and teleport go to the server as commands: the server spawns the anchor, remembers it
 * and broadcasts it back through an RPC that sets currentAnchor and hasAnchor on clients. A new
 * placement replaces the earlier anchor, and the anchor is destroyed when the server stops or the
 * owner disconnects.
 */
using UnityEngine;
using Mirror;
using TMPro;

public class AnchorTeleport : NetworkBehaviour
{
    [Header("References")]
    public Transform playerBody;
    public TextMeshProUGUI anchorCooldownText;
    public TextMeshProUGUI teleportCooldownText;
    public GameObject anchorPrefab;

    [Header("Settings")]
    public float anchorDuration = 180f;
    public float placementCooldown = 240f;
    public float teleportCooldown = 10f;
    public float teleportHeightOffset = 0.5f;

    /// <summary>
    /// CmdSpawnAnchor sets this on the server and RpcSetAnchor sets it on every client; teleporting
    /// reads the client copy and cleanup reads the server copy.
    /// </summary>
    private GameObject currentAnchor;
    /// <summary>
    /// Both timers count seconds down to zero or just below, and an action is allowed once its
    /// timer is at or under zero.
    /// </summary>
    private float placementTimer = 0f;
    private float teleportTimer = 0f;
    private bool hasAnchor = false;
    
    private BikeInteraction bikeInteraction;

    void Start()
    {
        if (isLocalPlayer)
        {
            // Only the local player needs this, since both actions are refused while the player is
            // on a bike.
            bikeInteraction = GetComponentInParent<BikeInteraction>();
        }
    }

    void Update()
    {
        if (!isLocalPlayer) return;

        UpdateTimers();
        HandleInput();
    }

    void UpdateTimers()
    {
        if (placementTimer > 0)
        {
            placementTimer -= Time.deltaTime;
            // Shows whole seconds rounded up, so 239.2 seconds remaining displays as 240.
            anchorCooldownText.text = Mathf.Ceil(placementTimer).ToString();
        }

        if (teleportTimer > 0)
        {
            teleportTimer -= Time.deltaTime;
            teleportCooldownText.text = Mathf.Ceil(teleportTimer).ToString();
        }
    }

    void HandleInput()
    {
        if (Input.GetKeyDown(KeyCode.Z) && placementTimer <= 0)
        {
            PlaceAnchor();
        }

        if (Input.GetKeyDown(KeyCode.Q) && hasAnchor && teleportTimer <= 0)
        {
            TeleportToAnchor();
        }
    }

    void PlaceAnchor()
    {
        if (bikeInteraction != null && bikeInteraction.IsOnBike()) return;

        // The anchor sits 0.6 units below the body position.
        Vector3 position = new Vector3(playerBody.position.x, playerBody.position.y - 0.6f, playerBody.position.z);
        Quaternion rotation = Quaternion.Euler(0f, 0f, 180f);
        CmdSpawnAnchor(position, rotation);

        // The cooldown starts on the client as soon as the command is sent, without waiting for
        // the server.
        placementTimer = placementCooldown;
        anchorCooldownText.text = Mathf.Ceil(placementTimer).ToString();
    }

    void TeleportToAnchor()
    {
        if (bikeInteraction != null && bikeInteraction.IsOnBike()) return;
        // Depends on RpcSetAnchor having arrived, because hasAnchor alone does not prove the
        // object still exists.
        if (currentAnchor == null) return;

        // For example, an anchor at y = 2 with the 0.5 offset puts the body at y = 2.5, just above
        // the anchor.
        Vector3 teleportPosition = new Vector3(
            currentAnchor.transform.position.x,
            currentAnchor.transform.position.y + teleportHeightOffset,
            currentAnchor.transform.position.z
        );

        CmdTeleportToAnchor(teleportPosition);
        teleportTimer = teleportCooldown;
        teleportCooldownText.text = Mathf.Ceil(teleportTimer).ToString();
    }

    [Command]
    void CmdSpawnAnchor(Vector3 position, Quaternion rotation)
    {
        GameObject anchor = Instantiate(anchorPrefab, position, rotation);
        NetworkServer.Spawn(anchor);
        
        Anchor anchorComponent = anchor.GetComponent<Anchor>();
        anchorComponent.SetDuration(anchorDuration);

        // The new anchor is spawned first and the previous one is destroyed afterwards, so each
        // player keeps at most one.
        if (currentAnchor != null)
        {
            NetworkServer.Destroy(currentAnchor);
        }
        
        currentAnchor = anchor;
        RpcSetAnchor(anchor);
    }

    [Command]
    void CmdTeleportToAnchor(Vector3 position)
    {
        // The server moves its copy and then tells every client, so all views end at the same
        // position.
        playerBody.position = position;
        RpcTeleport(position);
    }

    [ClientRpc]
    void RpcTeleport(Vector3 position)
    {
        playerBody.position = position;
    }

    [ClientRpc]
    void RpcSetAnchor(GameObject anchor)
    {
        currentAnchor = anchor;
        hasAnchor = true;
    }

    public override void OnStopServer()
    {
        if (currentAnchor != null)
        {
            NetworkServer.Destroy(currentAnchor);
        }
    }

    public override void OnStopClient()
    {
        // Only the owning client may send this command, so other clients skip it.
        if (isLocalPlayer && currentAnchor != null)
        {
            CmdDestroyAnchor();
        }
    }

    [Command]
    void CmdDestroyAnchor()
    {
        if (currentAnchor != null)
        {
            NetworkServer.Destroy(currentAnchor);
        }
    }
}
