/*
 * Drives three Animator bools from three server-synced flags. A client calls a Cmd method, the
 * server sets the SyncVar and updates its own animator, and each client's SyncVar hook updates
 * that client's animator when the new value arrives. Riding takes priority over picking up, and
 * picking up over idle. The Animator is found lazily, either under animatorParent or among this
 * object's children.
 */
using Mirror;
using UnityEngine;

public class PlayerAnimatorController : NetworkBehaviour
{
    [Header("Ссылки")]
    [SerializeField] private Transform animatorParent;
    [SerializeField] private Animator animator;
    
    [Header("Параметры аниматора")]
    [SerializeField] private string pickUpParam = "isPickUp";
    [SerializeField] private string idleParam = "idle";
    [SerializeField] private string riderParam = "Rider";
    
    [SyncVar(hook = nameof(OnPickingUpChanged))]
    private bool isPickingUp = false;
    
    [SyncVar(hook = nameof(OnRidingChanged))]
    private bool isRiding = false;
    
    [SyncVar(hook = nameof(OnIdleChanged))]
    private bool isIdle = false;
    
    private void Start()
    {
        FindAnimator();
    }

    private void FindAnimator()
    {
        // An Animator assigned in the inspector is kept as is.
        if (animator != null)
            return;

        if (animatorParent != null)
            animator = animatorParent.GetComponentInChildren<Animator>();
        else
            animator = GetComponentInChildren<Animator>();
            
        if (animator == null)
            Debug.LogError($"PlayerAnimatorController: Animator не найден в {(animatorParent != null ? animatorParent.name : "дочерних объектах")}!");
    }
    
    [Command]
    public void CmdSetPickUpState(bool isPickingUp)
    {
        // Setting the SyncVar sends the value to clients. The direct call below also updates the
        // server's own animator.
        this.isPickingUp = isPickingUp;
        UpdateAnimatorStates();
    }
    
    [Command]
    public void CmdSetIdleState(bool isIdle)
    {
        this.isIdle = isIdle;
        UpdateAnimatorStates();
    }

    [Command]
    public void CmdSetRiderState(bool isRiding)
    {
        this.isRiding = isRiding;
        UpdateAnimatorStates();
    }

    [ClientRpc]
    private void RpcUpdateAnimatorStates()
    {
        UpdateAnimatorStates();
    }

    private void UpdateAnimatorStates()
    {
        // The lookup is retried here in case no Animator existed at Start. If there is still none,
        // the state is silently not applied.
        if (animator == null)
        {
            FindAnimator();
            if (animator == null)
                return;
        }
        
        // For example, isRiding and isPickingUp both true gives Rider true and the other two
        // false.
        if (isRiding)
        {
            animator.SetBool(riderParam, true);
            animator.SetBool(pickUpParam, false);
            animator.SetBool(idleParam, false);
        }
        else if (isPickingUp)
        {
            animator.SetBool(riderParam, false);
            animator.SetBool(pickUpParam, true);
            animator.SetBool(idleParam, false);
        }
        else
        {
            animator.SetBool(riderParam, false);
            animator.SetBool(pickUpParam, false);
            // Idle is applied only when neither riding nor picking up holds.
            animator.SetBool(idleParam, isIdle);
        }
    }
    
    private void OnPickingUpChanged(bool oldValue, bool newValue)
    {
        isPickingUp = newValue;
        // Each hook reapplies all three parameters, so the priority holds whichever flag changed.
        UpdateAnimatorStates();
    }

    private void OnRidingChanged(bool oldValue, bool newValue)
    {
        isRiding = newValue;
        UpdateAnimatorStates();
    }
    
    private void OnIdleChanged(bool oldValue, bool newValue)
    {
        isIdle = newValue;
        UpdateAnimatorStates();
    }
}
