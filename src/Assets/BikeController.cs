/*
 * Lets one player ride a networked physics bike. The server calls MountPlayer or DismountPlayer,
 * which set the synced rider fields, toggle the rider's own movement and hand the rider's
 * connection authority over the bike. The rider hooks then seat or release the player on each
 * machine. While riding, only the rider's machine reads input: it syncs the moving flag and drives
 * the Rigidbody, on a client both locally and through a command to the server.
 */
using Mirror;
using UnityEngine;

[RequireComponent(typeof(NetworkTransformUnreliable))]
[RequireComponent(typeof(Rigidbody))]
public class BikeController : NetworkBehaviour
{
    [Header("Bike Settings")]
    public float bikeSpeed = 15f;           //Нужно для НИИ, т.к. значение не подстраивается под масштабность модели
    public float rotationSpeed = 100f;
    /// <summary>
    /// Caps the per-axis velocity correction per call. At rest with full forward input and
    /// bikeSpeed 15 aligned with x, the wanted change of 15 is clamped to 10, so full speed is
    /// reached over more than one call.
    /// </summary>
    public float maxVelocityChange = 10f;

    public Transform playerSeat;
    public Transform bikeExitPoint;
    private Rigidbody bikeRigidbody;

    /// <summary>
    /// Update needs both this flag and a non-null rider before it does anything.
    /// </summary>
    [SyncVar] private bool isPlayerOnBike;
    [SyncVar(hook = nameof(OnPlayerOnBikeChanged))]
    private NetworkIdentity playerOnBike;
    [SyncVar(hook = nameof(OnIsMovingChanged))]
    private bool isMoving;

    private float lastMoveTime;
    /// <summary>
    /// Axis values at or below 0.1 count as idle, so slight analog drift such as 0.05 does not
    /// switch the animation to moving.
    /// </summary>
    private const float moveThreshold = 0.1f;
    private const float idleTimeout = 0.5f;

    public Animator animator;

    private void Awake()
    {
        bikeRigidbody = GetComponent<Rigidbody>();
    }

    private void Update()
    {
        if (!isPlayerOnBike || playerOnBike == null)
            return;

        // Other machines never read input here and only receive the synced state.
        if (playerOnBike.isLocalPlayer)
        {
            float moveInput = Input.GetAxis("Vertical");
            float turnInput = Input.GetAxis("Horizontal");

            bool isCurrentlyMoving = Mathf.Abs(moveInput) > moveThreshold || Mathf.Abs(turnInput) > moveThreshold;

            if (isCurrentlyMoving)
            {
                lastMoveTime = Time.time;
            }

            // Sends the state only when it flips, not every frame.
            if (isCurrentlyMoving != isMoving)
            {
                if (isServer)
                {
                    // Если этот код выполняется на сервере (isServer == true)
                    isMoving = isCurrentlyMoving;
                }
                else
                {
                    CmdSetIsMoving(isCurrentlyMoving);
                }
            }

            if (isServer)
            {
                HandleBikeMovement(moveInput, turnInput);   //Нужно, т.к. если не вызывать на сервере, 
                                                            //а вместо этого вызывать на клиенте - 
                                                            //будет запаздывать анимация, скорость и т.д.
            }
            else
            {
                // The client both sends the input to the server and applies it to its own
                // Rigidbody, so the same step runs in both places.
                CmdMoveBike(moveInput, turnInput);
                HandleBikeMovement(moveInput, turnInput);
            }
        }
    }

    [Command]
    private void CmdSetIsMoving(bool moving)
    {
        isMoving = moving;
    }

    [Command]
    private void CmdMoveBike(float moveInput, float turnInput)
    {
        HandleBikeMovement(moveInput, turnInput);
    }

    private void HandleBikeMovement(float moveInput, float turnInput)
    {
        // Negative local right is the bike's forward. Positive vertical input pushes along it, and
        // the rider's seat rotation uses the same axis.
        Vector3 localWorldVelocity = -transform.right * moveInput * bikeSpeed;
        Vector3 velocityChange = localWorldVelocity - bikeRigidbody.velocity;

        velocityChange.x = Mathf.Clamp(velocityChange.x, -maxVelocityChange, maxVelocityChange);
        velocityChange.z = Mathf.Clamp(velocityChange.z, -maxVelocityChange, maxVelocityChange);
        // Vertical velocity is left to gravity and collisions.
        velocityChange.y = 0;

        // VelocityChange applies the change directly, ignoring the bike's mass.
        bikeRigidbody.AddForce(velocityChange, ForceMode.VelocityChange);

        // Degrees per second times frame time. Full turn input at 100 and a 0.02 s frame gives 2
        // degrees. In a command, the server's own frame time is used.
        float rotation = turnInput * rotationSpeed * Time.deltaTime;
        Quaternion deltaRotation = Quaternion.Euler(0, rotation, 0);
        bikeRigidbody.MoveRotation(bikeRigidbody.rotation * deltaRotation);
    }

    private void OnIsMovingChanged(bool oldValue, bool newValue)
    {
        // Drives the bike's animator only while a rider is set.
        if (playerOnBike != null)
        {
            animator.SetBool("isMoving", newValue);
            animator.SetBool("isIdle", !newValue);
        }
    }
    /// <summary>
    /// Runs whenever the rider changes. A new rider is snapped to the seat origin facing bike
    /// forward, and a previous rider is detached at the exit point with idle animation. Both paths
    /// also relay an RPC when running on the server.
    /// </summary>
    private void OnPlayerOnBikeChanged(NetworkIdentity oldPlayer, NetworkIdentity newPlayer)
    {
        if (newPlayer != null)
        {
            newPlayer.transform.SetParent(playerSeat);
            newPlayer.transform.localPosition = Vector3.zero;
            newPlayer.transform.localRotation = Quaternion.LookRotation(-transform.right);

            if (newPlayer.TryGetComponent<Animator>(out var animator))
            {
                animator.SetBool("isMoving", isMoving);
                animator.SetBool("isIdle", !isMoving);
            }

            if (isServer) RpcParentPlayer(newPlayer.gameObject);
        }

        if (oldPlayer != null)
        {
            oldPlayer.transform.SetParent(null);
            oldPlayer.transform.position = bikeExitPoint.position;

            if (oldPlayer.TryGetComponent<Animator>(out var animator))
            {
                animator.SetBool("isMoving", false);
                animator.SetBool("isIdle", true);
            }

            if (isServer) RpcUnparentPlayer(oldPlayer.gameObject);
        }
    }

    [ClientRpc] //Нужно, чтобы это выполнялось на всех клиентах одновременно
    private void RpcParentPlayer(GameObject player)
    {
        if (!isServer)  //На сервере это уже выполняется в NetworkIdentity
        {
            player.transform.SetParent(playerSeat);

            player.transform.localPosition = Vector3.zero;

            player.transform.localRotation = Quaternion.LookRotation(-transform.right);

            if (player.TryGetComponent<Animator>(out var animator))
            {
                animator.SetBool("isMoving", isMoving);
                animator.SetBool("isIdle", !isMoving);
            }
        }
    }
    [ClientRpc]
    private void RpcUnparentPlayer(GameObject player)
    {
        if (!isServer)
        {
            player.transform.SetParent(null);     //Работает еще и при отсоединении на сервере
            player.transform.position = bikeExitPoint.position;    //Работает только при отсоединении на сервере

            if (player.TryGetComponent<Animator>(out var animator))
            {
                animator.SetBool("isMoving", false);
                animator.SetBool("isIdle", true);
            }
        }
    }

    [Server]    //Вызвается только на сервере
    public void MountPlayer(NetworkIdentity playerIdentity) //Вызывается при BikeInteraction.CmdInteractWithBike()
    {
        // Setting playerOnBike fires the rider hook, which seats the player.
        isPlayerOnBike = true;
        playerOnBike = playerIdentity;

        //Отключаем возможность двигаться у игрока
        playerIdentity.GetComponent<PlayerController>().SetMovement(false);
        //Отключаем возможность двигаться у мотоцикла
        isMoving = false;

        //Задали authority
        netIdentity.AssignClientAuthority(playerIdentity.connectionToClient);
    }

    [Server]
    public void DismountPlayer()    //Вызывается при BikeInteraction.CmdInteractWithBike()
    {
        // With no rider, only the state below is reset.
        if (playerOnBike != null)
        {
            //Включаем возможность двигаться у игрока
            playerOnBike.GetComponent<PlayerController>().SetMovement(true);

            //Убрали authority
            this.netIdentity.RemoveClientAuthority();
        }

        //Отключаем возможность двигаться у мотоцикла
        isPlayerOnBike = false;
        // Clearing the rider fires the hook with the old rider, which detaches and repositions
        // them.
        playerOnBike = null;
        isMoving = false;

        // Set directly because OnIsMovingChanged does nothing once playerOnBike is null.
        animator.SetBool("isMoving", false);
        animator.SetBool("isIdle", true);
    }

    public bool IsPlayerOnBike()
    {
        return isPlayerOnBike;
    }
    public NetworkIdentity GetPlayerOnBike()
    {
        return playerOnBike;
    }
}
