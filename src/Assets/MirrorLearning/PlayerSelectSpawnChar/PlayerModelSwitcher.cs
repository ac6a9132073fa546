/*
 * Shows one of several child models on a networked player, chosen by an index that the server
 * syncs to every copy. The local player gets trigger enter and exit events relayed from the parent
 * object. Pressing Y while inside a "SkinStoryTrigger" zone toggles a view mode and turns the
 * player round. In view mode, number keys send a command; the server checks the index and sets the
 * SyncVar, and its hook calls SetModel on clients.
 */
using Mirror;
using UnityEngine;

public class PlayerModelSwitcher : NetworkBehaviour
{
    [Header("Player Models")]
    public GameObject[] playerModels;
    public Transform playerCamera;

    [Header("Camera Settings")]
    public float cameraDistance = 5f; // Дистанция камеры
    public float cameraHeight = 2f;   // Высота камеры

    /// <summary>
    /// When the server changes this value, the hook calls SetModel, so every client shows the same
    /// model.
    /// </summary>
    [SyncVar(hook = nameof(OnActiveModelChanged))]
    private int activeModelIndex; // Индекс активной модели

    private bool isInViewMode = false; // Режим просмотра
    private GameObject currentActiveModel; // Текущая активная модель
    private Vector3 originalCameraPosition;
    private Quaternion originalCameraRotation;

    private bool isInSkinStoryTrigger = false;
    private Collider parentCollider;

    void Start()
    {
        // Only the local player caches the collider and camera pose and shows model 0 here; other
        // copies change models only through the hook.
        if (!isLocalPlayer) return;

        // Сохраняем ссылку на коллайдер родителя
        parentCollider = transform.parent.GetComponent<Collider>();
        if (parentCollider == null)
        {
            Debug.LogError("Parent object doesn't have a Collider component!");
        }

        originalCameraPosition = playerCamera.position;
        originalCameraRotation = playerCamera.rotation;
        SetModel(0); // Устанавливаем базовую модель
    }

    private void OnActiveModelChanged(int oldIndex, int newIndex)
    {
        SetModel(newIndex);
    }

    private void SetModel(int modelIndex)
    {
        // Out-of-range indices are ignored; with three models, index 5 changes nothing.
        if (modelIndex < 0 || modelIndex >= playerModels.Length) return;

        foreach (GameObject model in playerModels)
        {
            if (model != null) model.SetActive(false);
        }

        if (playerModels[modelIndex] != null)
        {
            playerModels[modelIndex].SetActive(true);
            currentActiveModel = playerModels[modelIndex];
            if (modelIndex != 0 && playerModels[0] != null)
            {
                playerModels[0].SetActive(false);
            }
        }
    }

    private void Update()
    {
        if (!isLocalPlayer) return;

        if (Input.GetKeyDown(KeyCode.Y))
        {
            if(isInSkinStoryTrigger)
            {
                ToggleViewMode();
                // The turn is applied after ToggleViewMode has placed the camera, so the model
                // ends up facing it. Two toggles restore the original heading.
                transform.Rotate(0f, 180f, 0f); // Поворачиваем модель на 180° вокруг оси Y
            }
        }

        if (isInViewMode)
        {
            // These keys work only in view mode, and only indices 0–5 can be requested.
            if (Input.GetKeyDown(KeyCode.Alpha1)) CmdSetActiveModel(1);
            if (Input.GetKeyDown(KeyCode.Alpha2)) CmdSetActiveModel(2);
            if (Input.GetKeyDown(KeyCode.Alpha3)) CmdSetActiveModel(3);
            if (Input.GetKeyDown(KeyCode.Alpha4)) CmdSetActiveModel(4);
            if (Input.GetKeyDown(KeyCode.Alpha5)) CmdSetActiveModel(5);
            if (Input.GetKeyDown(KeyCode.Alpha0)) CmdSetActiveModel(0);
        }
    }

    /// <summary>
    /// These handlers are called by the parent's ParentTriggerEvents and are subscribed in
    /// OnEnable.
    /// </summary>
    private void OnParentTriggerEnter(Collider other)
    {
        if (!isLocalPlayer) return;

        if (other.CompareTag("SkinStoryTrigger"))
        {
            isInSkinStoryTrigger = true;
            Debug.Log("Entered SkinStory trigger");
        }
    }

    private void OnParentTriggerExit(Collider other)
    {
        if (!isLocalPlayer) return;

        if (other.CompareTag("SkinStoryTrigger"))
        {
            isInSkinStoryTrigger = false;
            Debug.Log("Exited SkinStory trigger");
        }
    }

    void OnEnable()
    {
        if (transform.parent.TryGetComponent<ParentTriggerEvents>(out var triggerEvents))
        {
            triggerEvents.OnTriggerEnterEvent += OnParentTriggerEnter;
            triggerEvents.OnTriggerExitEvent += OnParentTriggerExit;
        }
        else
        {
            Debug.LogError("Parent object doesn't have ParentTriggerEvents component!");
        }
    }

    void OnDisable()
    {
        // The same handlers are removed here, so a disabled switcher stops receiving trigger
        // events.
        if (transform.parent.TryGetComponent<ParentTriggerEvents>(out var triggerEvents))
        {
            triggerEvents.OnTriggerEnterEvent -= OnParentTriggerEnter;
            triggerEvents.OnTriggerExitEvent -= OnParentTriggerExit;
        }
    }
    
    private void ToggleViewMode()
    {
        isInViewMode = !isInViewMode;

        if (isInViewMode)
        {
            // The pose is captured again on every entry, so leaving view mode restores the pose
            // from just before that entry.
            originalCameraPosition = playerCamera.position;
            originalCameraRotation = playerCamera.rotation;

            // With distance 5 and height 2, the camera sits 5 units behind the current facing and
            // 2 units up, then looks at the pivot.
            Vector3 backwardOffset = -transform.forward * cameraDistance + Vector3.up * cameraHeight;
            playerCamera.position = transform.position + backwardOffset;
            playerCamera.LookAt(transform.position);
        }
        else
        {
            playerCamera.position = originalCameraPosition;
            playerCamera.rotation = originalCameraRotation;
        }
    }

    [Command]
    private void CmdSetActiveModel(int modelIndex)
    {
        // The server checks the range again because the index comes from the client.
        if (modelIndex < 0 || modelIndex >= playerModels.Length) return;
        activeModelIndex = modelIndex;
    }
}
