using Mirror;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(NetworkTransformUnreliable))]
public class PlayerController : NetworkBehaviour
{
    [Header("Player Settings")]
    public PlayerStats playerStats; // Ссылка на компонент с характеристиками игрока
    public Transform head; // Голова игрока для управления поворотом камеры
    public Camera playerCamera; // Камера игрока
    public AudioListener playerAudioListener; // Компонент AudioListener
    public KeyCode jumpButton = KeyCode.Space; // Кнопка для прыжка
    public KeyCode toggleCursorKey = KeyCode.Tab; // Кнопка для переключения курсора
    public KeyCode runKey = KeyCode.LeftShift; // Кнопка для начала бега
    private float yRotation = 0f;
    private bool movementEnabled = true;
    public KeyCode toggleMovementKey = KeyCode.Y; // Кнопка для переключения управления

    /// <summary>
    /// When this is false, the hook and the RPC make the Rigidbody kinematic and disable the
    /// Collider, so the player neither moves nor collides.
    /// </summary>
    [SyncVar(hook = nameof(OnCanMoveChanged))]
    public bool canMove = true; // Флаг разрешения движения

    [Header("Jump Settings")]
    public Transform raycastOrigin; // Точка старта рейкаста (под ногами игрока)
    public float raycastLength = 0.5f; // Длина рейкаста для проверки земли

    private Animator animator; // Ссылка на компонент Animator
    private Rigidbody rb; // Ссылка на Rigidbody
    private bool cursorLocked = false; // Флаг блокировки курсора
    private float xRotation = 0f; // Ограничение вертикального поворота камеры
    private bool isGrounded; // Проверка, на земле ли игрок
    private bool isRunning = false; // Флаг, указывающий, бежит ли игрок

    // Вызывается при изменении canMove
    private void OnCanMoveChanged(bool oldValue, bool newValue)
    {
        // rb is assigned in OnStartClient or OnStartAuthority. If the hook fires before that, the
        // guard skips the physics changes and only the flag is stored.
        if (rb != null)
        {
            rb.isKinematic = !newValue; // Запрещаем движение через Rigidbody
            GetComponent<Collider>().enabled = newValue; // Запрещаем столкновения
        }

        // Локально применяем новое значение для немедленной проверки
        canMove = newValue; // Синхронизация sync
    }

    // Команда для серверной установки canMove
    [Server]
    public void SetMovement(bool enabled)
    {
        canMove = enabled; // Сервер меняет состояние, и синхронизация передает его клиентам
        // The SyncVar also reaches clients that join later. The RPC applies the body and collider
        // change on clients connected now.
        RpcSetMovement(enabled); // Рассылаем новое состояние всем клиентам
    }

    [ClientRpc]
    private void RpcSetMovement(bool enabled)
    {
        if (rb != null)
        {
            rb.isKinematic = !enabled; // Обновляем локальный Rigidbody
            GetComponent<Collider>().enabled = enabled; // Обновляем локальный Collider
        }
        canMove = enabled; // Синхронизация sync
    }

    /// <summary>
    /// Runs only on the owning client. Frozen rotation keeps collisions from tipping the body,
    /// since yaw is applied manually in HandleCameraRotation.
    /// </summary>
    public override void OnStartAuthority()
    {
        rb = GetComponent<Rigidbody>();
        animatorController = GetComponentInChildren<PlayerAnimatorController>(); // Найти PlayerAnimatorController
        rb.freezeRotation = true; // Запрет вращения Rigidbody

        // Активируем камеру и аудиослушатель только для локального игрока
        if (playerCamera != null)
        {
            playerCamera.enabled = true;
        }

        if (playerAudioListener != null)
        {
            playerAudioListener.enabled = true;
        }

        // Проверяем привязку характеристик
        if (playerStats == null)
        {
            Debug.LogError("PlayerStats не назначен в инспекторе!");
        }
    }

    void Update()
    {
        if (!isLocalPlayer)
        {
            return; // Управляем только локальным игроком
        }

        HandleToggleMovement(); // Проверка на нажатие кнопки переключения управления
        HandleCursorToggle(); // Переключаем состояние курсора

        // canMove comes from the server, while movementEnabled is the local toggle inside a
        // SkinStoryTrigger. Both must be true to move.
        if (canMove && movementEnabled) // Основное управление
        {
            HandleMovement(); // Управление движением
            HandleJump();     // Управление прыжком
            HandleRunning();  // Управление бегом
        }

        // Обновление состояния Rider
        if (animatorController != null)
        {
            // These Commands are sent every frame. Idle means allowed to move and speed below 0.1.
            animatorController.CmdSetRiderState(!canMove); // Rider активен только при canMove = false
            animatorController.CmdSetIdleState(canMove && rb.velocity.magnitude < 0.1f); // Idle активен только при canMove = true и отсутствии движения
        }

        // When GameStart is set and seek is false, only the camera turns and the body keeps its
        // yaw.
        HideSikeManager manager = GetComponent<HideSikeManager>();
        if (manager.GameStart && !manager.seek)
        {
            HandleHiderCameraRotation();
        }
        else
        {
            HandleCameraRotation(); // Вращение камеры
        }
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        // Remote copies also need rb so the canMove hook and RpcSetMovement can change their
        // physics.
        rb = GetComponent<Rigidbody>(); // нужен и на чужих копиях для SetMovement

        if (!isLocalPlayer)
        {
            // Отключаем камеру и AudioListener для всех остальных игроков
            if (playerCamera != null)
            {
                playerCamera.enabled = false;
            }

            if (playerAudioListener != null)
            {
                playerAudioListener.enabled = false;
            }
        }
    }

    // Обработка движения игрока
    void HandleMovement()
    {
        float moveX = Input.GetAxis("Horizontal"); // Ось A/D
        float moveZ = Input.GetAxis("Vertical");   // Ось W/S

        // Вычисляем направление относительно головы
        Vector3 forward = head.forward;
        Vector3 right = head.right;

        // Flattening then normalizing keeps speed independent of pitch. Looking 60° down,
        // forward.y is about -0.87 and the flat part 0.5, which is rescaled to 1.
        forward.y = 0; // Убираем вертикаль из направления
        right.y = 0;

        forward.Normalize();
        right.Normalize();

        // The sum is not normalized. With both axes at 1 its length is about 1.41, so diagonal
        // speed is about 1.41 × currentSpeed.
        Vector3 moveDirection = right * moveX + forward * moveZ;

        // Скорость движения из PlayerStats
        float currentSpeed = isRunning ? playerStats.runSpeed : playerStats.movementSpeed;

        // Применяем силу через Rigidbody
        rb.velocity = new Vector3(moveDirection.x * currentSpeed, rb.velocity.y, moveDirection.z * currentSpeed);

        if (isRunning && moveDirection.magnitude > 0)
        {
            // Уменьшаем выносливость
            playerStats.UseStamina(5 * Time.deltaTime); // Уменьшаем выносливость за секунду бега
            if (playerStats.stamina <= 0)
            {
                isRunning = false; // Остановить бег, если выносливость закончилась
            }
        }
    }

    // Обработка прыжка
    void HandleJump()
    {
        // Raycast для проверки, стоит ли игрок на земле
        isGrounded = Physics.Raycast(raycastOrigin.position, Vector3.down, raycastLength);

        // Выполняем прыжок
        if (Input.GetKeyDown(jumpButton) && isGrounded)
        {
            // An impulse changes velocity by jumpForce divided by the Rigidbody mass.
            rb.AddForce(Vector3.up * playerStats.jumpForce, ForceMode.Impulse); // Использование силы прыжка из PlayerStats
        }
    }

    // Обработка вращения камеры
    void HandleCameraRotation()
    {
        if (!cursorLocked)
        {
            return; // Останавливаем вращение, если курсор не заблокирован
        }

        float mouseX = Input.GetAxis("Mouse X"); // Ось X мыши
        float mouseY = Input.GetAxis("Mouse Y"); // Ось Y мыши

        // Subtracting makes mouse-up look up. Clamping to ±90 stops the view flipping over.
        xRotation -= mouseY; // Вычитаем поворот по Y (вертикально)
        xRotation = Mathf.Clamp(xRotation, -90f, 90f); // Ограничение вертикального вращения

        head.localRotation = Quaternion.Euler(xRotation, 0f, 0f); // Поворот головы только по X (вертикально)
        // Yaw turns the whole body, so head.forward and the movement directions follow the view.
        transform.Rotate(0f, mouseX, 0f); // Поворот игрока по оси Y (горизонтально)
    }

    // Обработка вращения камеры
    void HandleHiderCameraRotation()
    {
        if (!cursorLocked)
        {
            return; // Останавливаем вращение, если курсор не заблокирован
        }

        float mouseX = Input.GetAxis("Mouse X"); // Ось X мыши
        float mouseY = Input.GetAxis("Mouse Y"); // Ось Y мыши

        // Обновляем rotationX с учетом ограничений
        xRotation -= mouseY; // Вычитаем поворот по Y (вертикально)
        xRotation = Mathf.Clamp(xRotation, -90f, 90f); // Ограничение вертикального вращения

        // Обновляем rotationY для горизонтального вращения
        yRotation += mouseX; // Прибавляем горизонтальный поворот

        // Применяем общий поворот камеры (включая игрока)
        playerCamera.transform.localRotation = Quaternion.Euler(xRotation, yRotation, 0f); // Поворот по X и Y

    }

    // Обработка переключения курсора
    void HandleCursorToggle()
    {
        if (Input.GetKeyDown(toggleCursorKey))
        {
            // The cursor starts unlocked, so the view does not rotate until this key is pressed.
            cursorLocked = !cursorLocked; // Переключаем состояние курсора

            // Управляем состоянием курсора в зависимости от cursorLocked
            Cursor.lockState = cursorLocked ? CursorLockMode.Locked : CursorLockMode.None;
            Cursor.visible = !cursorLocked;
        }
    }

    // Обработка бега игрока
    void HandleRunning()
    {
        // Called every frame while held, which keeps stamina restore stopped during the run.
        if (Input.GetKey(runKey) && playerStats.stamina > 0)
        {
            isRunning = true; // Активируем бег
            playerStats.StopStaminaRestore(); // Останавливаем восстановление выносливости во время бега
        }
        
        // The IsInvoking guard keeps a single pending restore while stamina stays at 0. Invoke
        // finds the method by its string name, so renaming StartStaminaRestore breaks it without
        // an error.
        if ((Input.GetKeyUp(runKey) || playerStats.stamina <= 0) && !IsInvoking("StartStaminaRestore"))
        {
            isRunning = false; // Останавливаем бег
            // Задержка перед восстановлением выносливости
            Invoke("StartStaminaRestore", 1f); // Запускаем восстановление через 1 секунду
        }
    }

    // Метод для запуска восстановления выносливости
    private void StartStaminaRestore()
    {
        playerStats.StartStaminaRestore(); // Начинаем восстановление выносливости
    }

    // Переключение управления
    void HandleToggleMovement()
    {
        // The default key Y is the same key PlayerModelSwitcher uses for view mode, so one press
        // toggles both.
        if (Input.GetKeyDown(toggleMovementKey) && isInSkinStoryTrigger)
        {
            movementEnabled = !movementEnabled; // Переключаем состояние управления

            if (!movementEnabled)
            {
                // The velocity is saved so momentum resumes when movement is re-enabled.
                storedVelocity = rb.velocity; // Сохраняем текущую скорость
                rb.velocity = Vector3.zero; // Замораживаем движение игрока
                rb.isKinematic = true; // Включаем кинематику для предотвращения физики
            }
            else
            {
                rb.isKinematic = false; // Выключаем кинематику
                rb.velocity = storedVelocity; // Восстанавливаем скорость
            }

            // Locking the cursor with movement also re-enables camera rotation.
            cursorLocked = movementEnabled; // Курсор должен быть заблокирован, когда управление включено
            Cursor.lockState = movementEnabled ? CursorLockMode.Locked : CursorLockMode.None;
            Cursor.visible = !movementEnabled; // Видимость курсора зависит от состояния управления
        }
    }
    private bool isInSkinStoryTrigger = false;
    private Vector3 storedVelocity;
    void OnTriggerEnter(Collider other)
    {
        // Trigger events on remote copies are ignored. Only the local player's flag matters.
        if (!isLocalPlayer) return;

        if (other.CompareTag("SkinStoryTrigger"))
        {
            isInSkinStoryTrigger = true;
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (!isLocalPlayer) return;

        if (other.CompareTag("SkinStoryTrigger"))
        {
            isInSkinStoryTrigger = false;
        }
    }

    private PlayerAnimatorController animatorController;
}
