/*
 * Attaches a configured child object to this object on every client, snapping it to the local
 * origin with no rotation. Each client asks the server on start, and the server broadcasts the
 * ClientRpc. The server also broadcasts when the object is enabled, and the context menu
 * broadcasts during play mode. Outside play mode the menu reparents the child directly in the
 * scene.
 */
using UnityEngine;
using Mirror;

public class ParentAssigner : NetworkBehaviour
{
    [SerializeField] private GameObject childObject;

    /// <summary>
    /// Setting requiresAuthority to false lets any client, not only the owner, trigger the
    /// broadcast.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdSetParent()
    {
        RpcSetParent();
    }

    [ClientRpc]
    private void RpcSetParent()
    {
        if (childObject != null)
        {
            childObject.transform.SetParent(this.transform);
            childObject.transform.localPosition = Vector3.zero;
            childObject.transform.localRotation = Quaternion.identity;
        }
        else
        {
            Debug.LogWarning("Child object is not assigned in ParentAssigner script.", this);
        }
    }

    void OnEnable()
    {
        if (isServer)
        {
            RpcSetParent();
        }
    }

    public override void OnStartClient()
    {
        CmdSetParent(); // при первом включении объект ещё не заспавнен, isServer ложен
    }

    [ContextMenu("Set Parent Manually")]
    public void SetParentManually()
    {
        if (Application.isPlaying)
        {
            if (isServer)
            {
                RpcSetParent();
            }
        }
        else
        {
            if (childObject != null)
            {
                childObject.transform.SetParent(this.transform);
                childObject.transform.localPosition = Vector3.zero;
                childObject.transform.localRotation = Quaternion.identity;
            }
        }
    }
}
