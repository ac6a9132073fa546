/*
 * Lets the local player, once Lem is set on the linked LemPered component, press X to freeze
 * another player's Rigidbody for a few seconds. Update checks Lem every frame, starts a grace
 * cooldown when Lem turns on, counts the timer down and shows it in the text. A hit from a raycast
 * through the screen centre goes to the server as a Command. The server passes it through a
 * TargetRpc to the client that owns the target, where a coroutine makes the body kinematic and
 * gravity-free and then restores both flags.
 */
using System.Collections;
using Mirror;
using UnityEngine;
using TMPro;

public class DisableRigidbodyAbility : NetworkBehaviour
{
    [Header("References")]
    public Camera playerCamera;
    public LayerMask playerLayer;
    public GameObject SkilIcon;
    public LemPered lemPeredScript;
    public TextMeshProUGUI cooldownText;

    public float maxDistance = 100f;
    [Header("Settings")]
    public float disableDuration = 5f;
    public float cooldownTime = 15f;
    public float initialCooldownAfterLem = 10f;

    private float cooldownTimer = 0f;
    private bool isOnCooldown = false;
    /// <summary>
    /// Lem value from the previous frame; comparing against it finds the false-to-true change that
    /// starts the initial cooldown.
    /// </summary>
    private bool hadLemLastFrame = false;

    void Start()
    {
        UpdateSkillIcon();
        // Seeds the previous value so that a Lem already set at start is not treated as newly
        // gained on the first Update.
        hadLemLastFrame = lemPeredScript != null && lemPeredScript.Lem;
    }

    void OnLemChanged(bool oldValue, bool newValue)
    {
        UpdateSkillIcon();
        if (newValue && !oldValue)
        {
            isOnCooldown = true;
            cooldownTimer = initialCooldownAfterLem;
        }
    }

    void UpdateSkillIcon()
    {
        if (SkilIcon != null)
        {
            SkilIcon.SetActive(lemPeredScript != null && lemPeredScript.Lem);
        }
    }
    void Update()
    {
        if (!isLocalPlayer) return;
        
        bool hasLem = lemPeredScript != null && lemPeredScript.Lem;
        if (hasLem != hadLemLastFrame)
        {
            UpdateSkillIcon();
            if (hasLem && !hadLemLastFrame)
            {
                isOnCooldown = true;
                cooldownTimer = initialCooldownAfterLem;
            }
        }
        hadLemLastFrame = hasLem;

        // Computed before the countdown below, so on the frame the timer reaches zero the key
        // still cannot fire; the ability becomes usable one frame later.
        bool canUseAbility = !isOnCooldown && hasLem;

        if (isOnCooldown)
        {
            cooldownTimer -= Time.deltaTime;
            if (cooldownTimer <= 0f)
            {
                cooldownTimer = 0f;
                isOnCooldown = false;
            }
        }

        if (Input.GetKeyDown(KeyCode.X) && canUseAbility)
        {
            TryDisablePlayerRigidbody();
        }

        if (cooldownTimer >= 0f && cooldownText != null)
        {
            // Rounds up, so 4.2 seconds left shows 5; after expiry the timer is clamped to 0 and
            // the text shows 0.
            cooldownText.text = Mathf.Ceil(cooldownTimer).ToString();
        }
    }

    void TryDisablePlayerRigidbody()
    {
        Ray ray = playerCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
        if (Physics.Raycast(ray, out RaycastHit hit, maxDistance, playerLayer))
        {
            GameObject targetPlayer = hit.collider.gameObject;
            if (targetPlayer != gameObject && targetPlayer.CompareTag("Player"))
            {
                NetworkIdentity identity = targetPlayer.GetComponent<NetworkIdentity>();
                if (identity != null)
                {
                    // Request server to find the correct connection
                    CmdDisablePlayerRigidbody(identity);
                    // The cooldown starts only when a request is actually sent, so misses and hits
                    // on non-player objects cost nothing.
                    isOnCooldown = true;
                    cooldownTimer = cooldownTime;
                }
            }
        }
    }

    [Command]
    void CmdDisablePlayerRigidbody(NetworkIdentity targetPlayerIdentity)
    {
        if (targetPlayerIdentity != null && targetPlayerIdentity.connectionToClient != null)
        {
            // connectionToClient is set only for objects owned by a client, so targets without an
            // owning client are skipped; the freeze then runs on the target owner's client.
            TargetDisableRigidbody(targetPlayerIdentity.connectionToClient, targetPlayerIdentity.gameObject);
        }
    }

    [TargetRpc]
    void TargetDisableRigidbody(NetworkConnection target, GameObject playerObj)
    {
        Rigidbody rb = playerObj.GetComponent<Rigidbody>();
        if (rb != null)
        {
            StartCoroutine(DisableRigidbodyForDuration(rb));
        }
    }

    IEnumerator DisableRigidbodyForDuration(Rigidbody rb)
    {
        if (rb.isKinematic && !rb.useGravity) yield break; // уже заморожен: прежняя заморозка сама вернёт состояние

        // The original flags are saved so that a body which was already kinematic, or already had
        // gravity off, gets its own values back rather than forced defaults.
        bool wasKinematic = rb.isKinematic;
        bool useGravity = rb.useGravity;

        rb.isKinematic = true;
        rb.useGravity = false;

        yield return new WaitForSeconds(disableDuration);

        rb.isKinematic = wasKinematic;
        rb.useGravity = useGravity;
    }
}
