/*
 * Lets the local player fire a grapple: a raycast from the camera picks a point, the player's
 * Rigidbody is made kinematic with gravity off, and the player object is moved straight toward
 * that point each frame until it is within one unit or the hook has lasted maxHookDuration.
 * Releasing starts a cooldown shown in whole seconds and puts back the gravity and kinematic flags
 * saved when the hook was fired. The hook point and the release go to the server as Commands and
 * come back as ClientRpcs, so other clients draw the rope on their copy of this player. Input
 * handling runs only after Start has initialized the local player.
 */
using UnityEngine;
using Mirror;
using TMPro;

/// <summary>
/// Start fetches the LineRenderer with GetComponent, which replaces any reference assigned in the
/// inspector.
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class GrapplingHook : NetworkBehaviour
{
    [Header("Settings")]
    public float maxDistance = 100f;
    public float hookSpeed = 10f;
    public float cooldownTime = 5f;
    public float maxHookDuration = 5f;
    
    [Header("References")]
    public Transform playerCamera;
    public Transform gunTip;
    public TextMeshProUGUI cooldownText;
    public GameObject playerObject;
    public LineRenderer lineRenderer;
    public Rigidbody playerRigidbody;
    
    /// <summary>
    /// On the local player this is set in TryShootHook; on other clients' copies it comes from
    /// RpcSetHookPoint.
    /// </summary>
    private Vector3 hookPoint;
    private bool isHooked;
    private float cooldownTimer;
    private float hookDurationTimer;
    /// <summary>
    /// wasGravityEnabled and wasKinematic hold the Rigidbody flags from the moment of firing, so
    /// RestoreRigidbodyState can return to them.
    /// </summary>
    private bool wasGravityEnabled;
    private bool wasKinematic;
    /// <summary>
    /// Set only on the local player, so Update ignores input on every other copy.
    /// </summary>
    private bool isInitialized;
    private BikeInteraction bikeInteraction;

    void Start()
    {
        // Runs on every copy, so remote copies also have a renderer to draw other players' ropes.
        lineRenderer = GetComponent<LineRenderer>();
        
        if (isLocalPlayer)
        {
            bikeInteraction = GetComponentInParent<BikeInteraction>();
            // A Rigidbody assigned in the inspector is kept; parents are searched only when it is
            // empty.
            if (playerRigidbody == null)
            {
                playerRigidbody = GetComponentInParent<Rigidbody>();
                if (playerRigidbody == null)
                {
                    Debug.LogError("Player Rigidbody not found!");
                }
            }
            isInitialized = true;
        }
    }

    void Update()
    {
        // Remote copies redraw each frame because the gun tip moves with the player while the hook
        // point stays fixed.
        if (!isLocalPlayer && isHooked) UpdateLineRenderer(); // у других игроков линия следует за ними
        if (!isLocalPlayer || !isInitialized) return;

        // Обновление таймера перезарядки
        if (cooldownTimer > 0)
        {
            cooldownTimer -= Time.deltaTime;
            if (cooldownText != null)
            {
                // Shown rounded up, so 4.2 seconds left reads as 5.
                cooldownText.text = Mathf.Ceil(cooldownTimer).ToString();
            }

            // Восстановление физики после окончания перезарядки
            if (cooldownTimer <= 0)
            {
                // This call changes the Rigidbody only if gravity is still off.
                RestoreRigidbodyState();
            }
        }

        // Принудительное восстановление гравитации
        if (Input.GetKeyDown(KeyCode.K))
        {
            // K while hooked does a full release, including the cooldown. Otherwise it only puts
            // the saved flags back, and only when gravity is off.
            ForceRestoreGravity();
        }

        // Стрельба крюком
        if (Input.GetKeyDown(KeyCode.Q) && cooldownTimer <= 0)
        {
            TryShootHook();
        }

        // Обработка активного крюка
        if (isHooked)
        {
            // At the default 5 seconds the hook is released, and the return skips the move for
            // that frame.
            hookDurationTimer += Time.deltaTime;

            // Отпускаем крюк по истечении времени
            if (hookDurationTimer >= maxHookDuration)
            {
                ReleaseHook();
                return;
            }

            MovePlayerTowardsHook();
            // The rope is drawn after the move so it starts at the gun tip's new position.
            UpdateLineRenderer();
        }
    }

    private void ForceRestoreGravity()
    {
        if (isHooked)
        {
            ReleaseHook();
        }
        else if (!playerRigidbody.useGravity)
        {
            RestoreRigidbodyState();
        }
    }

    private void TryShootHook()
    {
        // Не позволяем стрелять, если мы на велосипеде
        if (bikeInteraction != null && bikeInteraction.IsOnBike())
            return;

        RaycastHit hit;
        // The ray starts at the camera, not the gun tip. A miss does nothing and starts no
        // cooldown.
        if (Physics.Raycast(playerCamera.position, playerCamera.forward, out hit, maxDistance))
        {
            // Сохраняем состояние физики
            wasGravityEnabled = playerRigidbody.useGravity;
            wasKinematic = playerRigidbody.isKinematic;
            
            // Отключаем физику
            playerRigidbody.useGravity = false;
            // Kinematic mode keeps physics from pushing back against the direct position changes
            // in MovePlayerTowardsHook.
            playerRigidbody.isKinematic = true;
            playerRigidbody.velocity = Vector3.zero;

            // Сетевое обновление
            CmdSetHookPoint(hit.point);
            
            // Локальное обновление
            hookPoint = hit.point;
            isHooked = true;
            hookDurationTimer = 0f;
            lineRenderer.enabled = true;
        }
    }

    /// <summary>
    /// Gravity being off is taken as the sign that the flags are still altered. After the first
    /// restore with gravity on, later calls do nothing.
    /// </summary>
    private void RestoreRigidbodyState()
    {
        if (!playerRigidbody.useGravity)
        {
            playerRigidbody.useGravity = wasGravityEnabled;
            playerRigidbody.isKinematic = wasKinematic;
        }
    }

    /// <summary>
    /// Runs on the server and rebroadcasts the point to all clients.
    /// </summary>
    [Command]
    private void CmdSetHookPoint(Vector3 point)
    {
        RpcSetHookPoint(point);
    }

    [ClientRpc]
    private void RpcSetHookPoint(Vector3 point)
    {
        // The local player already set this state in TryShootHook, so it skips the RPC.
        if (!isLocalPlayer) // Только для других игроков
        {
            hookPoint = point;
            isHooked = true;
            if (lineRenderer != null)
            {
                lineRenderer.enabled = true;
            }
        }
    }

    private void MovePlayerTowardsHook()
    {
        // The distance is measured from playerObject before this frame's step.
        Vector3 direction = (hookPoint - playerObject.transform.position);
        float distance = direction.magnitude;
        Vector3 normalizedDirection = direction.normalized;

        // Сброс физических сил
        playerRigidbody.velocity = Vector3.zero;
        playerRigidbody.angularVelocity = Vector3.zero;

        // Движение к точке крюка
        playerObject.transform.position += normalizedDirection * hookSpeed * Time.deltaTime;

        // Автоматическое отпускание при достижении цели
        if (distance < 1f)
        {
            ReleaseHook();
        }
    }

    private void UpdateLineRenderer()
    {
        if (lineRenderer != null && gunTip != null)
        {
            // Both ends are skipped if the renderer or the gun tip is missing.
            lineRenderer.SetPosition(0, gunTip.position);
            lineRenderer.SetPosition(1, hookPoint);
        }
    }

    private void ReleaseHook()
    {
        isHooked = false;
        if (lineRenderer != null)
        {
            lineRenderer.enabled = false;
        }
        // The cooldown starts at release, not when the hook is fired.
        cooldownTimer = cooldownTime;
        CmdReleaseHook();

        // Восстановление физики через RestoreRigidbodyState
        RestoreRigidbodyState();
    }

    [Command]
    private void CmdReleaseHook()
    {
        RpcReleaseHook();
    }

    [ClientRpc]
    private void RpcReleaseHook()
    {
        if (!isLocalPlayer) // Только для других игроков
        {
            isHooked = false;
            if (lineRenderer != null)
            {
                lineRenderer.enabled = false;
            }
        }
    }

    // Аварийное восстановление при отключении персонажа
    public override void OnStopClient()
    {
        // Forces gravity on and kinematic off directly instead of using the saved flags.
        if (isLocalPlayer && isInitialized)
        {
            isHooked = false;
            if (lineRenderer != null)
            {
                lineRenderer.enabled = false;
            }
            if (playerRigidbody != null)
            {
                playerRigidbody.useGravity = true;
                playerRigidbody.isKinematic = false;
            }
        }
    }
}
