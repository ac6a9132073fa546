/*
 * Tracks one networked player's health, stamina and money and drives that player's own HUD. The
 * server decides damage in TakeDamage and pushes the result out through RPCs. Stamina, healing and
 * money are changed locally and mirrored to sliders and text only on the local player. Money is
 * loaded from a small binary file when the local player starts and written back when its object is
 * destroyed. Non-local copies delete the UI objects they reference in Start.
 */
using UnityEngine;
using Mirror;
using UnityEngine.UI;
using TMPro;
using System.IO;

public class PlayerStats : NetworkBehaviour
{
    [SerializeField] private float _money;
    
    public float health = 5f;      
    public float maxHealth = 5f;   
    public float stamina = 50f;    
    public float movementSpeed = 5f;
    public float runSpeed = 10f;
    public float jumpForce = 8f;

    [Header("UI References")]
    public Slider healthSlider;    
    public Slider staminaSlider;   
    public TMP_Text moneyText;      
    public Image redScreenOverlay; 

    private bool isStaminaRestoring = false;
    private float redScreenTimer;
    private bool isRedScreenActive;
    /// <summary>
    /// Length of the damage flash in seconds; also the divisor that turns the remaining timer into
    /// a fade fraction.
    /// </summary>
    private float redScreenDuration = 1f; 

    private string savePath;

    /// <summary>
    /// Every assignment, including the compound ones in AddMoney and SubtractMoney, goes through
    /// this setter, so the HUD text refreshes on the local player only.
    /// </summary>
    public float money 
    {
        get => _money;
        set 
        {
            _money = value;
            if (isLocalPlayer)
            {
                UpdateMoneyText();
            }
        }
    }

    private void Awake()
    {
        savePath = Application.persistentDataPath + "/playerMoney.dat";
    }

    public override void OnStartLocalPlayer()
    {
        base.OnStartLocalPlayer();
        // Money is loaded before the UI is set up, so InitializeUI shows the loaded amount.
        LoadMoney();
        InitializeUI();
    }

    private void InitializeUI()
    {
        if (healthSlider == null || staminaSlider == null || moneyText == null)
        {
            Debug.LogError("Не все UI компоненты назначены в инспекторе!");
            return;
        }

        healthSlider.maxValue = maxHealth;
        healthSlider.value = health;
        staminaSlider.value = stamina;
        UpdateMoneyText();
    }

    private void Start()
    {
        // Remote copies of a player destroy the UI objects they reference, leaving the HUD to the
        // local player's copy.
        if (!isLocalPlayer)
        {
            DestroyUIElements();
        }
    }

    private void OnDestroy()
    {
        if (isLocalPlayer)
        {
            SaveMoney();
        }
    }
    private void SaveMoney()
    {
        // FileMode.Create replaces any earlier file, so the file holds just the four bytes of one
        // float.
        FileStream stream = new FileStream(savePath, FileMode.Create);
        BinaryWriter writer = new BinaryWriter(stream);
        writer.Write(money);
        writer.Close();
    }

    private void LoadMoney()
    {
        if (File.Exists(savePath))
        {
            FileStream stream = new FileStream(savePath, FileMode.Open);
            BinaryReader reader = new BinaryReader(stream);
            // Only a file of exactly four bytes is read; anything else leaves money at its current
            // value.
            if (stream.Length == sizeof(float))
            {
                money = reader.ReadSingle();
            }
            reader.Close();
        }
        else
        {
            Debug.Log("Файл сохранения не найден. Используются значения по умолчанию.");
        }
    }

    private void DestroyUIElements()
    {
        if (healthSlider != null)
        {
            Destroy(healthSlider.gameObject);
        }
        if (staminaSlider != null)
        {
            Destroy(staminaSlider.gameObject);
        }
        if (moneyText != null)
        {
            Destroy(moneyText.gameObject);
        }
        if (redScreenOverlay != null)
        {
            Destroy(redScreenOverlay.gameObject);
        }
    }

    private void Update()
    {   
        if (!isLocalPlayer) return;        

        // Restores 5 points per second up to 50, so refilling from 0 takes 10 seconds, and then
        // clears the flag itself.
        if (isStaminaRestoring && stamina < 50f)
        {
            stamina += 5f * Time.deltaTime;
            stamina = Mathf.Clamp(stamina, 0f, 50f);
            staminaSlider.value = stamina;
            if (stamina >= 50f)
            {
                isStaminaRestoring = false;
            }
        }
        if (isRedScreenActive && redScreenOverlay != null)
        {
            redScreenTimer -= Time.deltaTime;
            if (redScreenTimer <= 0f)
            {
                redScreenOverlay.color = Color.clear;
                isRedScreenActive = false;
            }
            else
            {
                // Fades linearly from 0.5: with duration 1 and 0.25 seconds left, alpha is 0.5 ×
                // 0.25 = 0.125.
                float alpha = 0.5f * (redScreenTimer / redScreenDuration);
                redScreenOverlay.color = new Color(1f, 0f, 0f, alpha);
            }
        }
    }

    public void TakeDamage(float amount)
    {
        // Damage is applied only on the server, which then tells all clients the new health and
        // flashes the overlay on the owning client only.
        if (!isServer) return;
        health -= amount;
        health = Mathf.Clamp(health, 0f, maxHealth);
        RpcUpdateHealthUI(health);
        TargetShowDamageEffects(connectionToClient);
        if (health <= 0f)
        {
            health = maxHealth; // сервер тоже восстанавливает здоровье, не только клиенты
            RpcRespawnPlayer();
        }
    }

    [ClientRpc]
    private void RpcRespawnPlayer()
    {
        // Runs on every client's copy, so each one moves this player to the fixed point (1, 1, 1)
        // and refills health.
        transform.position = new Vector3(1f, 1f, 1f);
        health = maxHealth;
        if (isLocalPlayer)
        {
            healthSlider.value = health;
        }
    }

    [ClientRpc]
    private void RpcUpdateHealthUI(float currentHealth)
    {
        if (isLocalPlayer)
        {
            healthSlider.value = currentHealth;
        }
    }

    [TargetRpc]
    private void TargetShowDamageEffects(NetworkConnection target)
    {
        if (redScreenOverlay != null)
        {
            redScreenOverlay.color = new Color(1f, 0f, 0f, 0.5f);
            isRedScreenActive = true;
            redScreenTimer = redScreenDuration;
        }
    }

    public void Heal(float amount)
    {
        health += amount;
        health = Mathf.Clamp(health, 0f, maxHealth);
        if (isLocalPlayer)
        {
            healthSlider.value = health;
        }
    }

    public void UseStamina(float amount)
    {
        stamina -= amount;
        // Clamped to 0–50, so using 20 with 10 left gives 0 rather than -10.
        stamina = Mathf.Clamp(stamina, 0f, 50f);
        if (isLocalPlayer)
        {
            staminaSlider.value = stamina;
        }
    }

    public void StartStaminaRestore()
    {
        isStaminaRestoring = true;
    }

    public void StopStaminaRestore()
    {
        isStaminaRestoring = false;
    }

    public void AddMoney(float amount)
    {
        money += amount;
    }    
    
    public void UpdateMoneyText()
    {
        if (!isLocalPlayer)
        {
            return;
        }
        moneyText.text = $"VHS: {money}";
    }

    public void SubtractMoney(float amount)
    {
        money -= amount;
        // The floor is at zero, so subtracting 5 from 3 gives 0.
        money = Mathf.Clamp(money, 0f, float.PositiveInfinity);
        UpdateMoneyText();
    }
}
