/*
 * Shows or hides hiding-related objects for a networked player from two synced flags, and lets the
 * owning player step through the children of a container object. UpdateObjectsVisibility runs when
 * the client starts and whenever either flag changes. The container is shown only when the game
 * has started and seek is false, and objectsToHide are shown in exactly the other cases. Pressing
 * key 1 sends a command to the server, which broadcasts an RPC so each client advances its own
 * copy of the child index.
 */
using Mirror;
using UnityEngine;

public class HideSikeManager : NetworkBehaviour
{
    [Header("Settings")]
    [SyncVar(hook = nameof(OnSeekChanged))]
    public bool seek;
    
    [SyncVar(hook = nameof(OnGameStartChanged))]
    public bool GameStart;

    [Header("References")]
    [SerializeField] private GameObject hideobject;
    [SerializeField] private GameObject[] objectsToHide;
    
    /// <summary>
    /// A value of -1 means no child is active, so the first cycle step turns child 0 on.
    /// </summary>
    private int currentActiveIndex = -1;

    public override void OnStartClient()
    {
        base.OnStartClient();
        // Применяем начальное состояние при подключении
        UpdateObjectsVisibility();
    }

    private void Update()
    {
        // Only the owning client may cycle, and only while the game runs and it is not seeking.
        if (!isLocalPlayer || !GameStart || seek) return;

        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            CmdCycleObjects();
        }
    }

    [Command]
    private void CmdCycleObjects()
    {
        RpcCycleObjects();
    }

    [ClientRpc]
    private void RpcCycleObjects()
    {
        if (!hideobject || hideobject.transform.childCount == 0) return;

        if (currentActiveIndex >= 0 && currentActiveIndex < hideobject.transform.childCount)
        {
            hideobject.transform.GetChild(currentActiveIndex).gameObject.SetActive(false);
        }

        // Wraps around: with 3 children the index goes -1, 0, 1, 2, 0.
        currentActiveIndex = (currentActiveIndex + 1) % hideobject.transform.childCount;
        
        hideobject.transform.GetChild(currentActiveIndex).gameObject.SetActive(true);
    }

    private void OnSeekChanged(bool oldValue, bool newValue)
    {
        UpdateObjectsVisibility();
    }

    private void OnGameStartChanged(bool oldValue, bool newValue)
    {
        UpdateObjectsVisibility();
    }

    private void UpdateObjectsVisibility()
    {
        if (hideobject == null || objectsToHide == null) return;

        bool shouldShowObjects = GameStart && !seek;
        
        // Скрываем/показываем objectsToHide
        foreach (var obj in objectsToHide)
        {
            if (obj != null) 
                obj.SetActive(!shouldShowObjects);
        }
        
        // Скрываем/показываем hideobject
        if (hideobject != null)
        {
            // When the container is shown, the index is reset to -1 and every child is turned off,
            // so the next cycle starts at child 0 with nothing else showing.
            hideobject.SetActive(shouldShowObjects);
            
            // Если hideobject показан, обрабатываем его дочерние объекты
            if (shouldShowObjects && hideobject.transform.childCount > 0)
            {
                // Сбрасываем индекс на начало
                currentActiveIndex = -1;
                
                // Деактивируем все дочерние объекты
                foreach (Transform child in hideobject.transform)
                {
                    child.gameObject.SetActive(false);
                }
            }
        }
    }
}
