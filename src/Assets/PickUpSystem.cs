/*
 * Handles picking up, buying and dropping one networked item per player. Each frame the local
 * client raycasts from the screen centre to find a candidate. On key press it asks the server
 * through a Command, and the server validates ownership, tag, range and price, assigns client
 * authority and sets the heldItemIdentity SyncVar. Client RPCs and the SyncVar hook then parent
 * the item to the slot or release it, and toggle its physics. Dropping follows the same
 * Command-then-RPC path, and a shared cooldown throttles both requests.
 */
using UnityEngine;
using Mirror;

public class PickUpSystem : NetworkBehaviour
{
    public Camera playerCamera;
    public Transform slotTransform;
    [Header("Настройки подбора")]
    public float pickUpDistance = 2f;
    public KeyCode pickUpKey = KeyCode.E;
    public KeyCode dropKey = KeyCode.C;
    public float dropDistance = 1f;

    [Header("Сетевые переменные")]
    [SyncVar(hook = nameof(OnHeldItemChanged))]
    private NetworkIdentity heldItemIdentity;

    private GameObject potentialPickUp;
    private float lastPickUpTime;
    /// <summary>
    /// Seconds after a pick or drop request during which Update ignores all input.
    /// </summary>
    private const float pickUpCooldown = 0.5f;

    private PlayerAnimatorController animatorController;

    private void Start()
    {
        // ResetAllPickups is server-only, so the isServer check keeps clients from reaching it.
        if (isServer && NetworkManager.singleton.numPlayers == 1)
        {
            // Сбрасываем предметы при запуске (не при входе следующих игроков: их предметы в руках)
            ResetAllPickups();
        }

        if (!isLocalPlayer)
        {
            // Отключаем камеру для не локальных игроков
            if (playerCamera != null && playerCamera.gameObject.activeSelf)
            {
                playerCamera.gameObject.SetActive(false);
            }
            return;
        }

        if (playerCamera == null)
        {
            Debug.LogError("Не назначена камера игрока!", this);
            playerCamera = Camera.main;
        }

        if (slotTransform == null)
        {
            Debug.LogError("Не назначен слот для предмета!", this);
            slotTransform = transform;
        }

        animatorController = GetComponentInChildren<PlayerAnimatorController>();
        if (animatorController == null)
        {
            Debug.LogWarning("PlayerAnimatorController не найден среди дочерних объектов!");
        }
    }

    [Server]
    private void ResetAllPickups()
    {
        // Находим все заспавненные предметы
        GameObject[] pickups = GameObject.FindGameObjectsWithTag("PickUp");
        foreach (var pickup in pickups)
        {
            // Сбрасываем владельца предмета
            NetworkIdentity identity = pickup.GetComponent<NetworkIdentity>();
            // Authority is removed only from items that currently have an owning connection.
            if (identity != null && identity.connectionToClient != null)
            {
                identity.RemoveClientAuthority();
            }

            // Отсоединяем предмет от слота
            pickup.transform.SetParent(null);

            // Активируем физику для предмета
            SetItemPhysics(pickup, true);
        }
    }

    private void Update()
    {
        // The cooldown blocks every key, including Y. A request at t = 10.0 blocks input until t =
        // 10.5.
        if (!isLocalPlayer || Time.time < lastPickUpTime + pickUpCooldown)
            return;

        HandlePickUpInput();
        HandleDropInput();

        if (Input.GetKeyDown(KeyCode.Y))
        {
            FindSlotInChildren(); // Вызов метода при нажатии клавиши "Y"
        }
    }
    private void FindSlotInChildren()
    {
        // Includes the player's own transform and inactive-free children in hierarchy order, so
        // the first child tagged Slot wins.
        Transform[] childTransforms = GetComponentsInChildren<Transform>();

        foreach (Transform child in childTransforms)
        {
            if (child.CompareTag("Slot")) // Проверка, что у дочернего объекта тег "Slot"
            {
                slotTransform = child; // Присвоение найденного дочернего объекта слоту
                Debug.Log("Найден слот: " + child.name);
                return; // Выходим из метода, так как слот найден
            }
        }

        slotTransform = transform; // Если дочерний объект не найден, используем сам объект, к которому прикреплен скрипт
        Debug.LogWarning("Не найден объект с тегом 'Slot' среди дочерних объектов. Используется transform игрока.");
    }

    private void HandlePickUpInput()
    {
        CheckForPickUp();

        if (potentialPickUp != null && Input.GetKeyDown(pickUpKey))
        {
            Debug.Log("Попытка подобрать: " + potentialPickUp.name);
            TryPickUpItem(potentialPickUp);
            // The cooldown starts when the request is sent, whether or not the server accepts it.
            lastPickUpTime = Time.time;
        }
    }

    private void HandleDropInput()
    {
        if (heldItemIdentity != null && Input.GetKeyDown(dropKey))
        {
            // With dropDistance 1, the item is placed one unit in front of the camera and takes
            // the camera's rotation.
            Vector3 dropPosition = playerCamera.transform.position + playerCamera.transform.forward * dropDistance;
            Quaternion dropRotation = playerCamera.transform.rotation;

            CmdDropItem(dropPosition, dropRotation);
            lastPickUpTime = Time.time;
        }
    }

    private void TryPickUpItem(GameObject itemToPick)
    {
        if (itemToPick == null) return;

        Price price = itemToPick.GetComponent<Price>();
        PlayerStats playerStats = GetComponent<PlayerStats>();

        // This client-side price check only filters requests, because CmdPickUpItem checks the
        // money again on the server. Items without an active Price are free.
        if (price != null && price.IsActive())
        {
            if (playerStats.money >= price.MoneyPrice)
            {
                if (!isServer) playerStats.SubtractMoney(price.MoneyPrice); // на хосте цену списывает CmdPickUpItem
                CmdPickUpItem(itemToPick);
            }
            else
            {
                Debug.Log("Недостаточно денег");
                potentialPickUp = null;
            }
        }
        else
        {
            CmdPickUpItem(itemToPick);
        }
    }

    [Command]
    private void CmdPickUpItem(GameObject itemToPick)
    {
        // Проверки прав и состояния
        if (itemToPick == null) return;
        // A player already holding something cannot pick up a second item.
        if (heldItemIdentity != null) return;

        NetworkIdentity itemIdentity = itemToPick.GetComponent<NetworkIdentity>();
        if (itemIdentity == null) return;
        // Items owned by another connection are refused. Unowned items and items already owned by
        // this caller pass.
        if (itemIdentity.connectionToClient != null && itemIdentity.connectionToClient != connectionToClient) return;
        if (!itemToPick.CompareTag("PickUp")) return;
        if (!IsWithinPickUpRange(itemToPick)) return;

        // Проверка цены
        Price price = itemToPick.GetComponent<Price>();
        // Payment happens on the server copy of PlayerStats, after every other check, so a refused
        // request costs nothing there.
        if (price != null && price.IsActive())
        {
            PlayerStats playerStats = GetComponent<PlayerStats>();
            if (playerStats.money < price.MoneyPrice) return;

            playerStats.SubtractMoney(price.MoneyPrice);
            price.Deactivate();
        }

        // Присвоение права владения
        itemIdentity.AssignClientAuthority(connectionToClient);

        // Синхронизация состояния
        heldItemIdentity = itemIdentity;
        // Runs on every client, host included, and parents the item under this player's
        // slotTransform on each of them.
        RpcOnItemPicked(itemIdentity);
    }

    private bool IsWithinPickUpRange(GameObject target)
    {
        // On the server, playerCamera stays assigned even if Start deactivated its object, so its
        // position is still used as the origin.
        Vector3 origin = playerCamera != null ? playerCamera.transform.position : transform.position;
        Collider col = target.GetComponent<Collider>();
        Vector3 point = col != null ? col.ClosestPoint(origin) : target.transform.position;
        return Vector3.Distance(origin, point) <= pickUpDistance;
    }

    [ClientRpc]
    private void RpcOnItemPicked(NetworkIdentity itemIdentity)
    {
        if (itemIdentity == null) return;

        GameObject item = itemIdentity.gameObject;

        // Установка родителя
        item.transform.SetParent(slotTransform);

        // Настройка физики
        SetItemPhysics(item, false);

        // Clears the candidate so the just-picked item is not offered again before the next
        // raycast.
        potentialPickUp = null;

        // Обработка PickableItem
        PickableItem pickable = itemIdentity.GetComponent<PickableItem>();
        if (pickable != null)
        {
            pickable.OnPickedUp(slotTransform);
        }

        if (animatorController != null)
        {
            // animatorController is set only in the local player's Start, so only the owning
            // client sends this animation Command.
            animatorController.CmdSetPickUpState(true);
        }

        RayShooter rayShooter = item.GetComponent<RayShooter>();
        if (rayShooter != null)
        {
            rayShooter.SetOwner(this);
        }
    }

    [Command]
    private void CmdDropItem(Vector3 dropPosition, Quaternion dropRotation)
    {
        if (heldItemIdentity == null) return;

        // The reference is copied first because the SyncVar is cleared on the next line but is
        // still needed for the authority removal and the RPC.
        NetworkIdentity itemIdentity = heldItemIdentity;

        // Сброс ссылки
        heldItemIdentity = null;

        // Удаление права владения
        itemIdentity.RemoveClientAuthority();

        // Clearing the SyncVar lets OnHeldItemChanged unparent the old item and re-enable physics
        // on clients. The RPC then places it at the requested pose.
        RpcOnItemDropped(itemIdentity, dropPosition, dropRotation);
    }

    [ClientRpc]
    private void RpcOnItemDropped(NetworkIdentity itemIdentity, Vector3 dropPosition, Quaternion dropRotation)
    {
        if (itemIdentity == null) return;

        GameObject item = itemIdentity.gameObject;

        // Освобождение от родителя
        item.transform.SetParent(null);
        // Position and rotation are set after unparenting, so they apply in world space.
        item.transform.position = dropPosition;
        item.transform.rotation = dropRotation;

        SetItemPhysics(item, true);

        PickableItem pickable = itemIdentity.GetComponent<PickableItem>();
        if (pickable != null)
        {
            pickable.OnDropped();
        }

        if (animatorController != null)
        {
            animatorController.CmdSetPickUpState(false);
        }

        RayShooter rayShooter = item.GetComponent<RayShooter>();
        if (rayShooter != null)
        {
            // Removes this player as the RayShooter owner that RpcOnItemPicked set.
            rayShooter.ClearOwner();
        }
    }
    /// <summary>
    /// SyncVar hook. Its work overlaps with the two RPCs, and only this path also snaps the new
    /// item to the slot's local origin.
    /// </summary>
    private void OnHeldItemChanged(NetworkIdentity oldItem, NetworkIdentity newItem)
    {
        // Убираем предмет, если он уже был подобран
        if (oldItem != null)
        {
            GameObject oldItemObject = oldItem.gameObject;
            oldItemObject.transform.SetParent(null);
            SetItemPhysics(oldItemObject, true);
        }

        // Устанавливаем в руку, если новый предмет появился
        if (newItem != null)
        {
            GameObject newItemObject = newItem.gameObject;
            newItemObject.transform.SetParent(slotTransform);
            newItemObject.transform.localPosition = Vector3.zero;
            SetItemPhysics(newItemObject, false);
        }
    }

    private void SetItemPhysics(GameObject item, bool enable)
    {
        if (item == null) return;

        Rigidbody rb = item.GetComponent<Rigidbody>();
        if (rb != null)
        {
            // A held item is kinematic and ignores collisions. When released, it becomes dynamic
            // again.
            rb.isKinematic = !enable;
            rb.detectCollisions = enable;

            if (enable)
            {
                // Velocity is zeroed on release, so the item does not carry motion from before it
                // was held.
                rb.velocity = Vector3.zero;
            }
        }

        Collider col = item.GetComponent<Collider>();
        if (col != null)
        {
            // While held, the collider is disabled, so the item no longer blocks the
            // CheckForPickUp raycast.
            col.enabled = enable;
        }
    }

    private void CheckForPickUp()
    {
        // While something is held, no new candidate is tracked.
        if (heldItemIdentity != null)
        {
            potentialPickUp = null;
            return;
        }

        RaycastHit hit;

        // The ray has no layer mask, so the nearest collider of any kind decides. A wall in front
        // of an item clears the candidate.
        if (Physics.Raycast(playerCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0.5f)),
                          out hit, pickUpDistance))
        {
            NetworkIdentity itemIdentity = hit.collider.GetComponent<NetworkIdentity>();

            // Uses the same tag and ownership rules as CmdPickUpItem, so the client offers only
            // items the server would accept on those checks.
            if (hit.collider.CompareTag("PickUp") &&
                itemIdentity != null &&
                (itemIdentity.connectionToClient == null ||
                 itemIdentity.connectionToClient == connectionToClient))
            {
                potentialPickUp = hit.collider.gameObject;
            }
            else
            {
                potentialPickUp = null;
            }
        }
        else
        {
            potentialPickUp = null;
        }
    }

    private void OnDestroy()
    {
        // When a player object is destroyed on the server while holding an item, the item is
        // released at the player's position with no rotation.
        if (isServer && heldItemIdentity != null)
        {
            heldItemIdentity.RemoveClientAuthority();
            RpcOnItemDropped(heldItemIdentity, transform.position, Quaternion.identity);
        }
    }
}
