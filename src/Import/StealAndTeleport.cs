/*
 * Gives the local player a Q ability that teleports their object a fixed distance along the
 * camera's horizontal facing. When the cooldown has run out, the request goes to the server. The
 * server first takes money from each nearby Player that can pay, then broadcasts the new position,
 * and a successful theft shortens the next cooldown. Pressing Q during a cooldown instead pays a
 * fixed sum for a teleport that ignores the cooldown. The server and the owning client each keep
 * their own cooldownTimer: the server sets it in the Command, while the client sets it when the
 * teleport Rpc arrives and counts it down in Update.
 */
using Mirror;
using UnityEngine;
using TMPro;

public class StealAndTeleport : NetworkBehaviour
{
    [Header("References")]
    public Transform playerCamera;
    public GameObject playerObject;
    public TMP_Text cooldownText;

    [Header("Settings")]
    public float teleportDistance = 5f;
    public float baseCooldown = 10f;
    public float stolenCooldown = 5f;
    public float stealAmount = 20f;
    public float stealRadius = 3f;
    public float forcedTeleportCost = 20f;

    private float cooldownTimer = 0f;
    private bool hasStolen = false;
    private PlayerStats playerStats;
    private BikeInteraction bikeInteraction;

    void Start()
    {
        if (!isLocalPlayer && !isServer) return; // серверу они нужны для CmdTryTeleport
        
        // First try to get component on the player object
        playerStats = playerObject.GetComponentInParent<PlayerStats>();
        bikeInteraction = GetComponentInParent<BikeInteraction>();
        if (playerStats == null)
        {
            // Then try to find it on this object or its parents
            playerStats = GetComponentInParent<PlayerStats>();
            
            if (playerStats == null)
            {
                Debug.LogError("PlayerStats component not found! Make sure it's on the player object hierarchy.");
                // Returning here also skips clearing the cooldown text; with playerStats null,
                // forced teleports do nothing and theft always reports false.
                return;
            }
        }

        if (cooldownText != null)
            cooldownText.text = "";
    }

    void Update()
    {
        if (!isLocalPlayer) return;

        if (cooldownTimer > 0)
        {
            cooldownTimer -= Time.deltaTime;
            UpdateCooldownText();
        }
        else if (cooldownText != null && cooldownText.text != "")
        {
            cooldownText.text = "";
        }

        // The timer is read after this frame's decrement, so the ability counts as ready once the
        // timer has dropped to zero or below.
        if (Input.GetKeyDown(KeyCode.Q))
        {
            if (cooldownTimer <= 0)
            {
                CmdTryTeleport();
            }
            else
            {
                AttemptForcedTeleport();
            }
        }
    }

    private void AttemptForcedTeleport()
    {
        // Riding a bike blocks the paid teleport before any money is charged.
        if (bikeInteraction != null && bikeInteraction.IsOnBike())
        {
            return;
        }

        if (playerStats == null) return;

        if (playerStats.money >= forcedTeleportCost)
        {
            // The money is taken on the client before the Command is sent.
            playerStats.SubtractMoney(forcedTeleportCost);
            CmdForceTeleport();
        }
        else
        {
            Debug.Log("Not enough money for forced teleport!");
        }
    }

    [Command]
    void CmdForceTeleport()
    {
        Vector3 forwardDirection = playerCamera.forward;
        // Zeroing y and normalizing again keeps the jump horizontal at full length. Looking 45°
        // down, forward (0, -0.71, 0.71) becomes (0, 0, 1), so the player moves the whole
        // teleportDistance instead of about 3.5 of 5. Looking straight down leaves a zero vector,
        // and the player stays in place.
        forwardDirection.y = 0;
        forwardDirection.Normalize();

        Vector3 newPosition = playerObject.transform.position + forwardDirection * teleportDistance;
        // Passes false, so the client normally keeps its remaining cooldown, since that cooldown
        // is still running when the Rpc arrives.
        RpcTeleportPlayer(newPosition, false);
    }

    [Command]
    void CmdTryTeleport()
    {
        // Check if player is on a bike before allowing teleport
        if (bikeInteraction != null && bikeInteraction.IsOnBike())
        {
            return;
        }

        // The theft happens before the move, so nearby players are searched around the position
        // the player is leaving.
        bool stoleMoney = CheckAndStealFromPlayers();

        Vector3 forwardDirection = playerCamera.forward;
        forwardDirection.y = 0;
        forwardDirection.Normalize();

        Vector3 newPosition = playerObject.transform.position + forwardDirection * teleportDistance;
        RpcTeleportPlayer(newPosition, stoleMoney);

        // Set cooldown based on whether money was stolen
        cooldownTimer = stoleMoney ? stolenCooldown : baseCooldown;
        hasStolen = stoleMoney;
    }

    [ClientRpc]
    void RpcTeleportPlayer(Vector3 newPosition, bool stoleMoney)
    {
        playerObject.transform.position = newPosition;

        if (isLocalPlayer)
        {
            if (stoleMoney)
            {
                // A theft replaces the remaining time with the shorter stolenCooldown. Without a
                // theft, a running cooldown, as during a forced teleport, is left unchanged.
                cooldownTimer = stolenCooldown;
            }
            else if (cooldownTimer <= 0) // Only reset if current cooldown is expired
            {
                cooldownTimer = baseCooldown;
            }
            UpdateCooldownText();
        }
    }

    private bool CheckAndStealFromPlayers()
    {
        if (playerStats == null) return false;

        // Each collider in the sphere is checked on its own; stealing needs the Player tag and a
        // PlayerStats component on that collider's own object.
        Collider[] nearbyPlayers = Physics.OverlapSphere(playerObject.transform.position, stealRadius);
        bool stoleMoney = false;

        foreach (Collider col in nearbyPlayers)
        {
            if (col.gameObject != playerObject && col.CompareTag("Player"))
            {
                PlayerStats otherPlayer = col.GetComponent<PlayerStats>();
                // A target holding less than stealAmount loses nothing. For example, with
                // stealAmount 20, a player at 15 is skipped while a player at 20 drops to 0.
                if (otherPlayer != null && otherPlayer.money >= stealAmount)
                {
                    otherPlayer.SubtractMoney(stealAmount);
                    playerStats.AddMoney(stealAmount);
                    stoleMoney = true;

                    Debug.Log($"Stole {stealAmount} money from another player");
                }
            }
        }

        // True if at least one player paid, which selects the shorter cooldown.
        return stoleMoney;
    }

    void UpdateCooldownText()
    {
        if (cooldownText != null)
        {
            // Shows whole seconds rounded up, or an empty string once the timer is no longer
            // positive.
            cooldownText.text = cooldownTimer > 0 ? Mathf.Ceil(cooldownTimer).ToString() : "";
        }
    }

    /// <summary>
    /// Draws the theft radius around the player object in the editor while this object is selected.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (playerObject != null)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(playerObject.transform.position, stealRadius);
        }
    }
}
