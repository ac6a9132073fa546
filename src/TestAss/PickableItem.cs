/*
 * Switches an item's local rotation between its starting value and a fixed held angle when the
 * server reports a pickup or a drop. The server sets the synced rotation and also sends an RPC, so
 * clients get the angle through the hook or the RPC. Clients that join later apply the synced
 * value in OnStartClient.
 */
using UnityEngine;
using Mirror;

public class PickableItem : NetworkBehaviour
{
    [Header("Настройки вращения")]
    [Tooltip("Локальное вращение предмета, когда он поднят")]
    public Vector3 heldRotation = Vector3.zero;

    [SyncVar(hook = nameof(OnRotationChanged))]
    private Quaternion currentRotation;

    private Quaternion initialRotation;
    private bool isPickedUp = false;

    void Start()
    {
        // Captured before any pickup so that a drop can restore it.
        initialRotation = transform.localRotation;
        currentRotation = initialRotation;
    }

    public void OnPickedUp(Transform parentTransform)
    {
        if (!isServer) return;

        isPickedUp = true;
        currentRotation = Quaternion.Euler(heldRotation);

        RpcSetPickedUpState(true);
    }

    public void OnDropped()
    {
        if (!isServer) return;

        isPickedUp = false;
        currentRotation = initialRotation;

        RpcSetPickedUpState(false);
    }

    [ClientRpc]
    void RpcSetPickedUpState(bool pickedUp)
    {
        isPickedUp = pickedUp;

        if (pickedUp)
        {
            transform.localRotation = Quaternion.Euler(heldRotation);
        }
        else
        {
            transform.localRotation = initialRotation;
        }
    }

    void OnRotationChanged(Quaternion oldRotation, Quaternion newRotation)
    {
        transform.localRotation = newRotation;
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        transform.localRotation = currentRotation;
    }
}
