/*
 * Lets the local player collect money by aiming at it and pressing a key. The client casts a ray
 * from the screen centre, and the server repeats the tag, component and distance checks before it
 * destroys the object. A client RPC then credits the amount. Start caches the stats and camera
 * that TryPickUpMoney and PickUpMoneyClient rely on, and only the local player's instance does
 * this.
 */
using UnityEngine;
using Mirror;

public class PickUpMoney : NetworkBehaviour
{
    public LayerMask pickupLayer; // Слои для подбора предметов
    public float pickupDistance = 2f; // Дистанция подбора
    public KeyCode pickupKey = KeyCode.E; // Клавиша подбора

    private PlayerStats playerStats; // Компонент PlayerStats для текущего игрока
    private Camera playerCamera; // Камера текущего игрока

    private void Start()
    {
        if (!isLocalPlayer)
            return;

        // Получаем компонент PlayerStats для текущего игрока
        playerStats = GetComponent<PlayerStats>();
        playerCamera = GetComponentInChildren<Camera>();

        // Если камера не назначена, используем главную камеру
        if (playerCamera == null)
        {
            playerCamera = Camera.main;
        }
    }

    private void Update()
    {
        if (!isLocalPlayer)
            return;

        if (Input.GetKeyDown(pickupKey))
        {
            TryPickUpMoney();
        }
    }

    private void TryPickUpMoney()
    {
        RaycastHit hit;
        // Viewport (0.5, 0.5) is the screen centre, so the ray follows the crosshair. Only
        // colliders on pickupLayer within pickupDistance can be hit.
        if (Physics.Raycast(playerCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f)), out hit, pickupDistance, pickupLayer))
        {
            if (hit.collider.CompareTag("PickUp"))
            {
                Money money = hit.collider.GetComponent<Money>();
                if (money != null)
                {
                    PickUpMoneyServer(money.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Runs on the server with the object the client sent, so the tag, component and range checks
    /// are repeated here instead of relying on the client's raycast.
    /// </summary>
    [Command]
    void PickUpMoneyServer(GameObject moneyGameObject)
    {
        if (moneyGameObject == null)
            return;

        Money money = moneyGameObject.GetComponent<Money>();
        if (money != null && moneyGameObject.CompareTag("PickUp") && IsWithinPickupRange(moneyGameObject))
        {
            // The RPC is sent before Destroy, so the amount is read while the component still
            // exists.
            PickUpMoneyClient(money.amount);
            // Уничтожаем объект денег на сервере
            Destroy(moneyGameObject);
        }
    }

    private bool IsWithinPickupRange(GameObject target)
    {
        // Measures from the camera (even an inactive one) or from the player root to the nearest
        // point on the target's collider. For example, a coin whose surface is 1.8 units away
        // passes with the default distance of 2.
        Camera cam = GetComponentInChildren<Camera>(true);
        Vector3 origin = cam != null ? cam.transform.position : transform.position;
        Collider col = target.GetComponent<Collider>();
        Vector3 point = col != null ? col.ClosestPoint(origin) : target.transform.position;
        return Vector3.Distance(origin, point) <= pickupDistance;
    }

    [ClientRpc]
    void PickUpMoneyClient(float amount)
    {
        // Проверяем, что метод вызывается для текущего игрока
        if (isLocalPlayer && playerStats != null)
        {
            // playerStats is assigned only in the local player's Start, so the null check also
            // skips copies where Start returned early.
            playerStats.AddMoney(amount);
        }
    }
}
