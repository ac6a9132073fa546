using Mirror;
using UnityEngine;

public class NameTagBillboard : NetworkBehaviour
{
    // Камера локального игрока
    private Camera localPlayerCamera;

    private void Start()
    {
        // Проверяем, что это локальный игрок
        if (isLocalPlayer)
        {
            // Находим камеру локального игрока
            FindLocalCamera();
        }
    }

    private void FindLocalCamera()
    {
        // Ищем камеру среди дочерних объектов (у чужого игрока там его собственная камера)
        localPlayerCamera = isLocalPlayer ? GetComponentInChildren<Camera>() : null;

        // Если камера не найдена, берём основную камеру
        if (localPlayerCamera == null)
        {
            localPlayerCamera = Camera.main;
        }
    }

    /// <summary>
    /// This runs after every Update, so the tag uses this frame's camera. It faces along the
    /// camera's forward, parallel to the screen, rather than toward the camera's position.
    /// </summary>
    private void LateUpdate()
    {
        // Убеждаемся, что камера найдена
        if (localPlayerCamera == null)
        {
            // Other players' copies skip the lookup in Start and fall back to Camera.main here.
            FindLocalCamera();
            return;
        }

        // Поворачиваем объект в сторону камеры
        transform.LookAt(transform.position + localPlayerCamera.transform.rotation * Vector3.forward,
                         localPlayerCamera.transform.rotation * Vector3.up);
    }
}
