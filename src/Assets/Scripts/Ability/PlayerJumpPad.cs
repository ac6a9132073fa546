using Mirror;
using System.Collections;
using TMPro;
using UnityEngine;

public class PlayerJumpPad : NetworkBehaviour
{
    [Header("Settings")]
    public KeyCode abilityKey = KeyCode.Q; // Клавиша способности

    public float throwForce = 5f; // Сила позитивного подкидывания
    public float effectRadius = 3f; // Радиус взаимодействия с игроками
    public int maxCharges = 3; // Максимальное количество зарядов способности
    public float chargeRestoreTime = 15f; // Время восстановления одного заряда

    public float minTargetDistance = 0.5f; // Минимальное расстояние, чтобы избежать ошибок при слишком близкой цели
    public float maxTargetDistance = 10f; // Максимальное расстояние, чтобы точка приземления не улетела слишком далеко

    public float throwSpeed = 10f; // Скорость, с которой джамппад перемещается к точке приземления

    [Header("References")]

    public GameObject jumpPadPrefab; // Префаб джамппада

    public TextMeshProUGUI chargesText; // UI-элемент для отображения зарядов


    public Camera playerCamera; // Камера игрока, для расчёта траектории

    [Header("Sounds")]

    public AudioClip[] abilitySounds;

    public AudioSource audioSource;

    [SyncVar(hook = nameof(OnChargesChanged))]
    private int currentCharges;

    private float restoreTimer;

    private float nextServerRestoreTime; // Время, с которого сервер примет следующее восстановление заряда
    private int pendingThrows; // Количество бросков, оплаченных зарядом и ещё не выполненных

    void Start()
    {
        // This runs on every peer; clients receive the server's value through the SyncVar.
        currentCharges = maxCharges; // Начинаем с полного набора зарядов


        if (playerCamera == null)
        {
            playerCamera = Camera.main; // Если камера не задана, используем основную камеру
        }

        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>(); // Инициализируем компонент AudioSource
        }

    }

    void Update()
    {
        if (!isLocalPlayer) return; // Управление должно быть только у локального игрока

        // Восстановление зарядов
        if (currentCharges < maxCharges)
        {
            restoreTimer -= Time.deltaTime;
            if (restoreTimer <= 0f)
            {
                // The client timer only asks for a charge; the server enforces the restore
                // interval itself.
                CmdRestoreCharge(); // Восстановление заряда на сервере

                // currentCharges still holds the value from before the command here, since the
                // SyncVar update arrives later.
                if (currentCharges < maxCharges)
                {
                    restoreTimer = chargeRestoreTime; // Сбрасываем таймер для следующего заряда
                }
            }
        }

        // Использование способности
        if (Input.GetKeyDown(abilityKey) && currentCharges > 0)
        {
            if (currentCharges == maxCharges) restoreTimer = chargeRestoreTime; // отсчёт начинается с первого потраченного заряда
            // The key check uses the client's synced count; the server checks it again in
            // CmdUseCharge.
            CmdUseCharge(); // Используем заряд на сервере
        }



        if (chargesText == null) return;

        // Обновление UI
        if (currentCharges < maxCharges)
        {
            chargesText.text = $"{currentCharges}/{maxCharges} {Mathf.Ceil(restoreTimer)}";
        }
        else
        {
            chargesText.text = $"{currentCharges}/{maxCharges}";
        }
    }

    [Command]
    private void CmdRestoreCharge()
    {
        if (currentCharges >= maxCharges) return;
        // Requests arriving faster than chargeRestoreTime are dropped; the first request is
        // accepted because nextServerRestoreTime starts at zero.
        if (Time.time < nextServerRestoreTime) return;

        nextServerRestoreTime = Time.time + chargeRestoreTime;

        // Увеличиваем количество зарядов, не превышая максимум
        currentCharges = Mathf.Min(currentCharges + 1, maxCharges);
    }

    [Command]
    private void CmdUseCharge()
    {
        if (currentCharges <= 0) return;

        currentCharges -= 1; // Уменьшаем количество зарядов
        // Each spent charge allows exactly one CmdSpawnJumpPad; any further spawn commands are
        // ignored.
        pendingThrows += 1;

        // Only the owning client runs the throw, because the target is computed from that player's
        // camera.
        TargetStartThrowJumpPad(connectionToClient); // Вызываем метод на стороне клиента (только для этого игрока)


        RpcPlayAbilitySound(); // Воспроизводим звук у всех клиентов
    }

    [ClientRpc]
    private void RpcPlayAbilitySound()
    {
        if (abilitySounds.Length > 0 && audioSource != null)
        {
            // Выбираем случайный звук из массива
            int randomIndex = Random.Range(0, abilitySounds.Length);
            AudioClip randomAbilityClip = abilitySounds[randomIndex];

            // Воспроизводим выбранный звук
            float startTime = Mathf.Min(0.5f, randomAbilityClip.length - 0.1f); // Смещение 0.5 секунды или на 0.1 меньше длины звука, если он короче 0.6
            audioSource.clip = randomAbilityClip;
            // Example: a 2 s clip starts at 0.5 s, a 0.4 s clip at 0.3 s.
            audioSource.time = startTime; // Устанавливаем время начала воспроизведения
            audioSource.Play();
        }
    }



    [TargetRpc]
    private void TargetStartThrowJumpPad(NetworkConnection target)
    {
        // Этот метод сработает только на клиенте, которому был предназначен RPC
        StartThrowJumpPad();
    }


    private void StartThrowJumpPad()
    {

        // Получаем мировые координаты экрана из камеры игрока
        Vector3 startPosition = playerCamera.transform.position;

        // Получаем центр экрана для расчёта целевой позиции
        Ray ray = playerCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f)); // Центр экрана во viewport-координатах

        RaycastHit hit;
        float distance = maxTargetDistance;

        // The ray goes from the camera through the viewport centre, the same direction as the
        // forward vector used below.
        if (Physics.Raycast(ray, out hit, maxTargetDistance))
        {
            // Если есть столкновение, ограничиваем расстояние до точки удара
            distance = Mathf.Max(hit.distance, minTargetDistance);
        }
        else
        {
            // Если столкновения нет, ставим джамппад в конечную точку (например, на расстоянии maxTargetDistance)
            distance = Mathf.Max(maxTargetDistance, minTargetDistance);
        }

        Vector3 targetPosition = playerCamera.transform.position + playerCamera.transform.forward * distance;

       
        // Команда серверу для спавна джамппада
        CmdSpawnJumpPad(startPosition, targetPosition, playerCamera.transform.forward);
    }

    [Command]
    private void CmdSpawnJumpPad(Vector3 startPosition, Vector3 targetPosition, Vector3 forward)
    {
        // Rejects spawns that no charge paid for; pendingThrows exists only on the server.
        if (pendingThrows <= 0) return;
        pendingThrows -= 1;

        // Спавним джамппад на сервере
        GameObject jumpPad = Instantiate(jumpPadPrefab, startPosition, Quaternion.LookRotation(forward));
        // Spawning must come before the RPC so clients can resolve the jumpPad reference through
        // its network identity.
        NetworkServer.Spawn(jumpPad);


        // Вызываем метод на клиенте для начала перемещения джамппада
        RpcStartJumpPadMovement(jumpPad, targetPosition);
    }

    [ClientRpc]
    private void RpcStartJumpPadMovement(GameObject jumpPad, Vector3 targetPosition)
    {

        // Запустить корутину на всех клиентах для плавного движения джамппада к цели
        StartCoroutine(MoveJumpPad(jumpPad, targetPosition));
    }

    private IEnumerator MoveJumpPad(GameObject jumpPad, Vector3 targetPosition)
    {
        

        JumpPad jumpPadComponent = jumpPad.GetComponent<JumpPad>();
        jumpPadComponent.Initialize(throwForce, effectRadius);

        // Stops within 0.1 units of the target; at throwSpeed 10, a 10-unit throw takes about one
        // second.
        while (Vector3.Distance(jumpPad.transform.position, targetPosition) > 0.1f)
        {
            jumpPad.transform.position = Vector3.MoveTowards(jumpPad.transform.position, targetPosition, throwSpeed * Time.deltaTime);
            yield return null;
        }

        // On the host isServer is true, so Activate also sends RpcActivate to all clients.
        jumpPadComponent.Activate(); // Включаем логику джамппада на всех клиентах
    }

    private void OnChargesChanged(int oldValue, int newValue)
    {
        currentCharges = newValue;
    }
}
