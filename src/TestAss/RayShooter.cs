/*
 * Runs a hitscan gun that a player holds. While the owning local player holds the left mouse
 * button, it fires rays at fireRate intervals, draws a fading line to the hit point, and asks the
 * server to damage any PlayerStats it hits. Ammo is counted on this client and shown as prefab
 * icons under a panel found by tag. SetOwner and ClearOwner attach and detach the holder, and
 * Update does nothing until the holder is the local player. Running out of ammo starts a reload
 * that shows a reload icon for reloadTime and then refills the ammo.
 */
using UnityEngine;
using Mirror;
using System.Collections;
using System.Collections.Generic;

public class RayShooter : NetworkBehaviour
{
    [Header("Настройки")]
    public Transform rayOrigin;

    [Header("Визуализация выстрела")]
    public LineRenderer lineRenderer;

    [Header("Префабы")]
    public GameObject bulletPrefab;     // Префаб патрона
    public GameObject reloadPrefab;     // Префаб перезарядки
    public float rayDistance = 100f;
    public float damageAmount = 1f;
    public float lineWidth = 0.1f;
    public Color lineColor = Color.gray;

    [Header("Боеприпасы")]
    public int maxAmmo = 6;
    public float fireRate = 0.5f;
    public float reloadTime = 3f;
    
    private Camera playerCamera;

    private int currentAmmo;             // Текущее количество патронов
    private bool isReloading = false;    // Находится ли оружие в процессе перезарядки
    private bool isShooting = false;     // Находится ли оружие в процессе стрельбы

    private PickUpSystem ownerPickUpSystem; // Ссылка на PickUpSystem (владельца)

    private Transform bulletPanel;          // Панель для патронов
    private List<GameObject> spawnedBullets = new List<GameObject>(); // Список созданных патронов
    private Coroutine fadeCoroutine;

    void Start()
    {
        currentAmmo = maxAmmo;
        // bulletPanel is still null at this point, so this call only clears the icons; they are
        // drawn once SetOwner runs for the local player.
        UpdateBulletDisplay();
        FindBulletPanel();
    }

    void FindBulletPanel()
    {
        // Ищем BulletPanel по тегу
        GameObject panel = GameObject.FindWithTag("BulletPanel");
        if (panel != null)
        {
            bulletPanel = panel.transform;
            Debug.Log($"BulletPanel найден: {bulletPanel.name}");
        }
        else
        {
            Debug.LogWarning("BulletPanel не найден в сцене!");
        }
    }

    /// <summary>
    /// Searches for the panel again in case it appeared after Start, and takes the camera that
    /// ShootRay aims with, so this must be called before any shot.
    /// </summary>
    public void SetOwner(PickUpSystem pickUpSystem)
    {
        FindBulletPanel();

        ownerPickUpSystem = pickUpSystem;
        playerCamera = ownerPickUpSystem.playerCamera;
        if (pickUpSystem.isLocalPlayer) UpdateBulletDisplay();
        Debug.Log("Оружие подобрано игроком!");
    }

    public void ClearOwner()
    {
        ownerPickUpSystem = null;
        playerCamera = null;
        Debug.Log("Оружие выброшено!");

        ClearBulletDisplay();
    }

    /// <summary>
    /// Rebuilds the icons from scratch, one bulletPrefab per remaining round, so 6 rounds gives 6
    /// children under the panel.
    /// </summary>
    void UpdateBulletDisplay()
    {
        ClearBulletDisplay();

        if (bulletPanel == null || bulletPrefab == null) return;

        // Создаем патроны
        for (int i = 0; i < currentAmmo; i++)
        {
            GameObject bullet = Instantiate(bulletPrefab, bulletPanel);
            spawnedBullets.Add(bullet);
        }
    }

    void ClearBulletDisplay()
    {
        // Удаляем все созданные патроны
        foreach (var bullet in spawnedBullets)
        {
            if (bullet != null)
                Destroy(bullet);
        }
        spawnedBullets.Clear();
    }

    void Update()
    {
        // Only the holder's own client reads input, and copies on other clients skip all firing
        // logic.
        if (ownerPickUpSystem == null || !ownerPickUpSystem.isLocalPlayer) return;

        if (isReloading) return;

        // Reload sets isReloading before its first yield, so the next frame returns early instead
        // of starting a second reload.
        if (currentAmmo <= 0)
        {
            StartCoroutine(Reload());
            return;
        }

        // isShooting stops a second burst from starting while one is running.
        if (Input.GetMouseButtonDown(0) && !isShooting)
        {
            StartCoroutine(ShootBurst());
        }
    }

    /// <summary>
    /// Fires while the button stays held and stops early if the owner is cleared. Example: with
    /// fireRate 0.5 and 6 rounds, shots land at 0, 0.5, and so on up to 2.5 seconds, and then a
    /// reload starts.
    /// </summary>
    IEnumerator ShootBurst()
    {
        isShooting = true;

        while (currentAmmo > 0 && Input.GetMouseButton(0) && ownerPickUpSystem != null)
        {
            ShootRay();
            currentAmmo--;

            UpdateBulletDisplay();


            yield return new WaitForSeconds(fireRate);
        }

        isShooting = false;

        if (currentAmmo <= 0 && !isReloading)
        {
            StartCoroutine(Reload());
        }
    }

    /// <summary>
    /// Runs alongside ShowReload, which waits the same reloadTime. Both then set the ammo to
    /// maxAmmo, and ShowReload also redraws the icons.
    /// </summary>
    IEnumerator Reload()
    {
        isReloading = true;

        StartCoroutine(ShowReload());



        yield return new WaitForSeconds(reloadTime);

        currentAmmo = maxAmmo;
        isReloading = false;
    }

    IEnumerator ShowReload()
    {
        // Without the panel or the reload prefab the icon step is skipped, but Reload still
        // refills the ammo after reloadTime.
        if (bulletPanel == null || reloadPrefab == null) yield break;

        ClearBulletDisplay();

        GameObject reloadObj = Instantiate(reloadPrefab, bulletPanel);
        spawnedBullets.Add(reloadObj);

        yield return new WaitForSeconds(reloadTime);

        if (reloadObj != null)
        {
            spawnedBullets.Remove(reloadObj);
            Destroy(reloadObj);
        }

        currentAmmo = maxAmmo;
        UpdateBulletDisplay();
    }



    void ShootRay()
    {
        // Aims from rayOrigin along the camera's forward direction rather than along rayOrigin's
        // own facing.
        Ray ray = new Ray(rayOrigin.position, playerCamera.transform.forward);
        RaycastHit hit;
        bool hitSomething = Physics.Raycast(ray, out hit, rayDistance);

        // A miss still draws a line of full length, for example 100 units along the aim direction.
        Vector3 endPoint = hitSomething ? hit.point : ray.origin + ray.direction * rayDistance;
        DrawLine(ray.origin, endPoint);

        if (hitSomething)
        {
            PlayerStats playerStats = hit.collider.GetComponent<PlayerStats>();
            if (playerStats != null)
            {
                // Запрашиваем у сервера нанесение урона
                CmdDealDamage(playerStats.gameObject, damageAmount);
            }
        }
    }

    void DrawLine(Vector3 start, Vector3 end)
    {
        if (lineRenderer == null) return;

        lineRenderer.SetPosition(0, start);
        lineRenderer.SetPosition(1, end);
        lineRenderer.enabled = true;

        // Restarting the fade on every shot keeps an earlier fade from hiding the new line partway
        // through.
        if (fadeCoroutine != null) StopCoroutine(fadeCoroutine);
        fadeCoroutine = StartCoroutine(FadeOutLine());
    }

    /// <summary>
    /// Moves the alpha from lineColor's value down to zero over one second, then hides the line. On
    /// the last frame t can pass 1, which Color.Lerp clamps.
    /// </summary>
    private IEnumerator FadeOutLine()
    {
        float fadeDuration = 1f;
        float currentTime = 0f;
        Color startColor = lineColor;
        Color endColor = new Color(lineColor.r, lineColor.g, lineColor.b, 0f);

        while (currentTime < fadeDuration)
        {
            currentTime += Time.deltaTime;
            float t = currentTime / fadeDuration;
            lineRenderer.material.color = Color.Lerp(startColor, endColor, t);
            yield return null;
        }

        lineRenderer.enabled = false;
    }



    [Command]
    void CmdDealDamage(GameObject target, float damage)
    {
        // Runs on the server and returns early if the target is gone or has no NetworkIdentity.
        if (target == null || !target.TryGetComponent<NetworkIdentity>(out var netIdentity)) return;

        PlayerStats playerStats = target.GetComponent<PlayerStats>();
        if (playerStats != null)
        {
            playerStats.TakeDamage(damage);
            RpcShowDamageEffects(target, damage);
        }
    }

    [TargetRpc]
    void RpcShowDamageEffects(GameObject target, float damage)
    {
        if (target.TryGetComponent<PlayerStats>(out var playerStats) &&
            playerStats.isLocalPlayer)
        {
            playerStats.TakeDamage(damage);
        }
    }
}
