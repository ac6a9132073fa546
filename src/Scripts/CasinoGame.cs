/*
 * Runs a simple slot game for the local player while they stand in a trigger tagged "Casino".
 * Pressing E deducts the bet locally, plays a spin animation and, after spinDuration, asks the
 * server to roll the outcome. The server replies only to the calling client, which sets the result
 * animation and pays any winnings. After messageDisplayTime the idle state returns and input is
 * re-enabled. canInteract is the lock that stops a second spin from starting before the previous
 * one is reset.
 */
using Mirror;
using TMPro;
using UnityEngine;

public class CasinoGame : NetworkBehaviour
{
    [Header("Настройки")]
    public float interactionDistance = 3f;
    public int betAmount = 10; // Ставка в игре казино
    [Range(0, 1)]
    public float winChance = 0.3f; // Вероятность выигрыша (30%)
    public int winMultiplier = 3; // Множитель выигрыша (3x ставка)
    public float messageDisplayTime = 3f; // Время показа сообщения
    public float spinDuration = 1.5f; // Время показа анимации спина

    [Header("UI элементы")]
    public GameObject casinoUI;
    public TMP_Text messageText;

    private bool isInCasinoZone = false;
    /// <summary>
    /// Money is read and changed only through this component on the same player object.
    /// </summary>
    private PlayerStats playerStats;
    private Animator casinoAnimator;
    private GameObject currentCasinoObject;
    private bool canInteract = true;

    private void Start()
    {
        if (casinoUI != null)
        {
            casinoUI.SetActive(false);
        }
        
        playerStats = GetComponent<PlayerStats>();
        if (playerStats == null)
        {
            Debug.LogError("PlayerStats не найден на игроке!");
        }
    }

    private void Update()
    {
        if (!isLocalPlayer || !canInteract) return;

        if (isInCasinoZone && Input.GetKeyDown(KeyCode.E))
        {
            TryPlayCasinoGame();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!isLocalPlayer) return;

        if (other.CompareTag("Casino"))
        {
            currentCasinoObject = other.gameObject;
            // The Animator is looked up on the trigger or its parents, and it is cleared again on
            // exit.
            casinoAnimator = currentCasinoObject.GetComponentInParent<Animator>();
            
            if (casinoAnimator == null)
            {
                Debug.LogWarning("Animator не найден на объекте Casino или его родителях!");
            }

            isInCasinoZone = true;
            ShowCasinoUI($"Чтобы сыграть, нужно {betAmount} VHS. Нажмите E.");
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!isLocalPlayer) return;

        if (other.CompareTag("Casino"))
        {
            isInCasinoZone = false;
            currentCasinoObject = null;
            casinoAnimator = null;
            HideCasinoUI();
        }
    }

    private void ShowCasinoUI(string message)
    {
        if (casinoUI != null && messageText != null)
        {
            casinoUI.SetActive(true);
            messageText.text = message;
        }
    }

    private void HideCasinoUI()
    {
        if (casinoUI != null)
        {
            casinoUI.SetActive(false);
        }
    }

    private void TryPlayCasinoGame()
    {
        if (playerStats == null) return;

        // With betAmount 10, a player holding exactly 10 can still play.
        if (playerStats.money >= betAmount)
        {
            // Input stays locked until ResetCasinoMessage runs after the result.
            canInteract = false;
            playerStats.SubtractMoney(betAmount);
            
            // Запускаем анимацию казино
            if (casinoAnimator != null)
            {
                casinoAnimator.SetBool("baraban", true);
                casinoAnimator.SetBool("idle", false);
                casinoAnimator.SetBool("win", false);
            }

            // Отправляем команду на сервер
            Invoke(nameof(CmdPlayCasinoGameDelayed), spinDuration);
        }
        else
        {
            ShowCasinoUI($"Недостаточно VHS! Нужно {betAmount}.");
            // With too little money canInteract stays true, so the player can press E again
            // immediately.
            Invoke(nameof(ResetCasinoMessage), messageDisplayTime);
        }
    }

    /// <summary>
    /// Gives Invoke a plain method to call after the spin delay, and that method then sends the
    /// command.
    /// </summary>
    private void CmdPlayCasinoGameDelayed()
    {
        CmdPlayCasinoGame();
    }

    [Command]
    private void CmdPlayCasinoGame()
    {
        // Random.value falls between 0 and 1, so a winChance of 0.3 wins about 30% of rolls and a
        // winChance of 1 always wins.
        bool won = Random.value <= winChance;
        // With betAmount 10 and winMultiplier 3, a win pays 30 after 10 was already taken, for a
        // net gain of 20.
        int winnings = won ? betAmount * winMultiplier : 0;

        // A TargetRpc sent to connectionToClient delivers the result only to the player who spun.
        TargetCasinoResult(connectionToClient, won, winnings);
    }

    [TargetRpc]
    private void TargetCasinoResult(NetworkConnection target, bool won, int winnings)
    {
        // Останавливаем анимацию
        if (casinoAnimator != null)
        {
            casinoAnimator.SetBool("baraban", false);
            // A loss sets idle and a win sets win, so the two are never both true.
            casinoAnimator.SetBool("idle", !won);
            casinoAnimator.SetBool("win", won);
        }

        if (won)
        {
            // Winnings are added on the client's PlayerStats, and the server does not change money
            // here.
            playerStats.AddMoney(winnings);
            ShowCasinoUI($"Выигрыш! +{winnings} VHS!");
        }
        else
        {
            ShowCasinoUI("Неудача... Попробуйте ещё раз!");
        }

        Invoke(nameof(ResetCasinoMessage), messageDisplayTime);
    }

    private void ResetCasinoMessage()
    {
        canInteract = true;
        if (casinoAnimator != null)
        {
            casinoAnimator.SetBool("baraban", false);
            casinoAnimator.SetBool("idle", true);
            casinoAnimator.SetBool("win", false);
        }

        // If the player left the zone during the spin, the prompt stays hidden.
        if (isInCasinoZone)
        {
            ShowCasinoUI($"Чтобы сыграть, нужно {betAmount} VHS. Нажмите E.");
        }
    }
}
