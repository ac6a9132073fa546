/*
 * When the throw key is pressed after the cooldown, the local player launches its own Rigidbody
 * with an impulse. The direction is straight up, or up plus the flattened camera forward after a
 * right-click. The impulse is applied locally first and then relayed by ClientRpc, directly on a
 * host or through a Command on a client, so other clients apply the same impulse to their copy.
 * The remaining cooldown is shown in whole seconds and cleared at zero.
 */
using UnityEngine;
using Mirror;
using TMPro;

public class SimplePlayerThrower : NetworkBehaviour
{
    [Header("Settings")]
    public float throwForce = 10f;
    /// <summary>
    /// Scales the horizontal part against an upward part of length 1.
    /// </summary>
    public float forwardForceMultiplier = 5f;
    public float cooldownTime = 10f;
    public KeyCode throwKey = KeyCode.R;
    
    [Header("References")]
    public Rigidbody playerBody;
    public TextMeshProUGUI cooldownText;
    public Transform playerCamera;
    
    private float cooldownTimer;
    /// <summary>
    /// The mode persists between throws: a right-click turns it on and a left-click turns it off.
    /// </summary>
    private bool useAlternativeThrow;

    void Update()
    {
        if (!isLocalPlayer) return;
        
        // Update cooldown
        if (cooldownTimer > 0)
        {
            cooldownTimer -= Time.deltaTime;
            UpdateCooldownUI();
        }
        
        // Mouse right-click for alternative throw direction
        if (Input.GetMouseButtonDown(1))
        {
            useAlternativeThrow = true;
        }
        else if (Input.GetMouseButtonDown(0))
        {
            useAlternativeThrow = false;
        }
        
        // Throw on key press
        if (Input.GetKeyDown(throwKey) && cooldownTimer <= 0)
        {
            ThrowPlayer();
        }
    }

    void ThrowPlayer()
    {
        if (playerBody == null) return;
        
        Vector3 throwDirection = Vector3.up;
        
        if (useAlternativeThrow && playerCamera != null)
        {
            Vector3 cameraForward = playerCamera.forward;
            // Flattening drops any pitch. For example, a forward of (0, 0.6, 0.8) becomes (0, 0,
            // 1), giving a direction of (0, 1, 5) and an impulse of (0, 10, 50) with the defaults.
            // A camera looking straight down leaves a zero vector, so the throw stays vertical.
            cameraForward.y = 0;
            cameraForward.Normalize();
            throwDirection += cameraForward * forwardForceMultiplier;
        }
        
        // Apply force locally first
        playerBody.AddForce(throwDirection * throwForce, ForceMode.Impulse);
        cooldownTimer = cooldownTime;
        UpdateCooldownUI();
        
        // Sync with other players
        if (isServer)
        {
            RpcThrowPlayer(throwDirection);
        }
        else
        {
            CmdThrowPlayer(throwDirection);
        }
    }

    [Command]
    private void CmdThrowPlayer(Vector3 direction)
    {
        RpcThrowPlayer(direction);
    }

    [ClientRpc]
    private void RpcThrowPlayer(Vector3 direction)
    {
        // The local player already applied the impulse in ThrowPlayer, so it skips it here.
        if (!isLocalPlayer && playerBody != null)
        {
            playerBody.AddForce(direction * throwForce, ForceMode.Impulse);
        }
    }

    void UpdateCooldownUI()
    {
        if (cooldownText != null)
        {
            // An empty string hides the counter once the timer reaches zero or below.
            cooldownText.text = cooldownTimer > 0 
                ? Mathf.Ceil(cooldownTimer).ToString()
                : "";
        }
    }
}
