/*
 * Gives the local player a Q ability: invisibility plus a push on nearby networked rigidbodies.
 * Timers and input run only on the owner, which starts the invisibility timer and cooldown.
 * Visibility changes go Command to ClientRpc, so every client hides or shows the body and
 * nickname. Forces are applied on the server, or on the owning client through TargetRpc for
 * client-owned objects. When the timer runs out, the same command path makes the player visible
 * again.
 */
using Mirror;
using TMPro;
using UnityEngine;
using System.Text;

public class InvisibilityPush : NetworkBehaviour
{
    [Header("Settings")]
    public float invisibilityDuration = 5f;
    public float cooldown = 15f;
    public float pushForce = 15f;
    public float pushRadius = 15f;
    public float upwardForce = 15f;

    [Header("References")]
    public GameObject playerBody;
    public TextMeshPro nicknameText;
    public TextMeshProUGUI invisibilityCooldownText;
    public GameObject playerObjectToExclude;

    private float invisibilityTimer = 0f;
    private float cooldownTimer = 0f;
    private bool isInvisible = false;

    private void Update()
    {
        if (!isLocalPlayer) return;

        UpdateTimers();
        HandleInput();
    }

    private void UpdateTimers()
    {
        if (isInvisible)
        {
            invisibilityTimer -= Time.deltaTime;
            if (invisibilityTimer <= 0)
            {
                EndInvisibility();
            }
        }

        if (cooldownTimer > 0)
        {
            cooldownTimer -= Time.deltaTime;
            if (invisibilityCooldownText != null)
            {
                // Rounds up, so the counter reads 15 with 14.2 s left.
                invisibilityCooldownText.text = Mathf.Ceil(cooldownTimer).ToString();
            }
        }
        else
        {
            if (invisibilityCooldownText != null)
                invisibilityCooldownText.text = "";
        }
    }

    private void HandleInput()
    {
        if (Input.GetKeyDown(KeyCode.Q) && cooldownTimer <= 0 && !isInvisible)
        {
            ActivateInvisibility();
        }
    }

    private void ActivateInvisibility()
    {
        isInvisible = true;
        invisibilityTimer = invisibilityDuration;
        // The cooldown starts at activation and runs during the invisibility, so with defaults the
        // ability is ready 10 s after the player reappears.
        cooldownTimer = cooldown;

        CmdSetPlayerVisibility(false);
        CmdPushObjectsAway();
    }

    private void EndInvisibility()
    {
        isInvisible = false;
        CmdSetPlayerVisibility(true);
    }

    [Command]
    private void CmdPushObjectsAway()
    {
        Collider[] colliders = Physics.OverlapSphere(transform.position, pushRadius);
        StringBuilder log = new StringBuilder("[Сервер] Отталкивание:\n");

        foreach (Collider obj in colliders)
        {
            // The caster and the configured excluded object are never pushed.
            if (obj.gameObject == gameObject || obj.gameObject == playerObjectToExclude)
                continue;

            NetworkIdentity ni = obj.GetComponent<NetworkIdentity>();
            if (ni == null)
                continue;

            Rigidbody rb = obj.GetComponent<Rigidbody>();
            if (rb != null)
            {
                Vector3 dir = (obj.transform.position - transform.position).normalized;
                // Only the horizontal direction is kept, and the vertical part is replaced by
                // upwardForce before scaling: with defaults and an object straight along +x, the
                // impulse is (15, 225, 0).
                Vector3 force = new Vector3(dir.x, upwardForce, dir.z) * pushForce;

                // A client-owned object is simulated by its owner, so the impulse goes to that
                // owner's connection; objects with no owning client are pushed by the server.
                if (ni.connectionToClient != null)
                {
                    TargetApplyForce(ni.connectionToClient, obj.gameObject, force);
                }
                else
                {
                    rb.AddForce(force, ForceMode.Impulse); // ничей объект двигает сам сервер
                }
                log.Append($"- {obj.name}: {force}\n");
            }
        }
        Debug.Log(log.ToString());
    }

    [TargetRpc]
    private void TargetApplyForce(NetworkConnection target, GameObject pushedObject, Vector3 force)
    {
        // The object may have been destroyed before this message arrived.
        if (pushedObject == null) return;

        Rigidbody rb = pushedObject.GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.AddForce(force, ForceMode.Impulse);
            Debug.Log($"[Клиент] Применена сила к {pushedObject.name}: {force}");
        }
    }

    [Command]
    private void CmdSetPlayerVisibility(bool isVisible)
    {
        RpcSetPlayerVisibility(isVisible);
    }

    [ClientRpc]
    private void RpcSetPlayerVisibility(bool isVisible)
    {
        if (playerBody != null)
            playerBody.SetActive(isVisible);

        if (nicknameText != null)
            nicknameText.gameObject.SetActive(isVisible);
    }
}
