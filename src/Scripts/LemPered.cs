/*
 * Runs a networked tag game: one player holds the Lem flag and passes it to a nearby player with
 * E, and the receiver must wait out a cooldown before passing it on. The server and the owning
 * client each count down the match and the time spent with and without Lem. Only the owning client
 * shows these timers, a red overlay and a proximity prompt. When the server's countdown reaches
 * zero, it pays 50 money to the player with the most time without Lem, saves each player's best
 * times, clears the flags and moves players to a fixed point. Changes to Lem or IsGouGame rebuild
 * a server-spawned marker under spawnPoint.
 */
using System;
using System.IO;
using UnityEngine;
using Mirror;
using TMPro;
using UnityEngine.UI;
using System.Collections;

public class LemPered : NetworkBehaviour
{
    [Header("UI References")]
    [SerializeField] private GameObject nearbyPlayerUI;
    [SerializeField] private TMP_Text nearbyPlayerTextUI;
    [SerializeField] private Image redOverlay;

    [Header("Timer UI References")]
    [SerializeField] private TMP_Text gameTimerText;
    [SerializeField] private TMP_Text lemTrueTimerText;    // таймер для Lem=true
    [SerializeField] private TMP_Text lemFalseTimerText;   // таймер для Lem=false

    [Header("Prefabs")]
    [SerializeField] private GameObject lemPrefab;
    [SerializeField] private GameObject nonLemPrefab;
    [SerializeField] private Transform spawnPoint;
    public GameObject panelToDisable;

    [Header("Settings")]
    [SerializeField] private float interactionRadius = 3f;
    [SerializeField] private string nearbyPlayerText = "Догони его...";
    [SerializeField] private float transferCooldown = 3f;

    /// <summary>
    /// Who currently holds the tag; the hook records when it was received and rebuilds the marker.
    /// </summary>
    [SyncVar(hook = nameof(OnLemChanged))]
    public bool Lem;

    /// <summary>
    /// Whether this player is in a round; it controls timer visibility and whether a marker is
    /// spawned.
    /// </summary>
    [SyncVar(hook = nameof(OnGouGameChanged))]
    public bool IsGouGame;

    [SyncVar] public float initialGameDuration;
    /// <summary>
    /// Not synced: RpcStartGame sets it on the server and the owner, and each counts it down on its
    /// own.
    /// </summary>
    public float gameTimeRemaining;

    /// <summary>
    /// Best single-session times, loaded from and saved to the stats file, not running totals.
    /// </summary>
    public float lemTrueTime;
    public float lemFalseTime;

    /// <summary>
    /// Per-round counters, zeroed by RpcStartGame and read by EndGame to pick the winner.
    /// </summary>
    public float currentSessionLemTrueTime;
    public float currentSessionLemFalseTime;

    public bool isGameActive;

    private bool isNearbyPlayer;
    /// <summary>
    /// Starts at negative infinity so the very first transfer is never blocked by the cooldown.
    /// </summary>
    private float lastReceivedTime = float.NegativeInfinity;
    private LemPered nearbyPlayerLem;
    private GameObject spawnedPrefab;
    private string statsSavePath;
    private Coroutine timerUpdateCoroutine;

    public override void OnStartServer()
    {
        // One file per netId under the persistent data folder, so stats are tied to the network
        // id, not to an account.
        statsSavePath = Application.persistentDataPath + $"/playerStats_{netId}.dat";
        LoadPlayerStats();
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        InitializeUI();
        UpdateLemVisual();
        if (!isLocalPlayer)
        {
            // Other players' copies hide this panel so that only the owner sees it.
            panelToDisable.SetActive(false);
        }
    }
    private void InitializeUI()
    {
        if (nearbyPlayerUI != null)
        {
            nearbyPlayerUI.SetActive(false);
            nearbyPlayerTextUI.text = nearbyPlayerText;
        }

        if (redOverlay != null)
        {
            redOverlay.gameObject.SetActive(false);
        }

        UpdateTimerVisibility();
        UpdateTimerUI();
    }


    private void Update()
    {
        // Server copies of remote players keep going so the server can count their time and end
        // the match.
        if (!isLocalPlayer && !isServer) return; // сервер ведёт таймеры каждого игрока

        if (isLocalPlayer) CheckForNearbyPlayers();

        // isNearbyPlayer is only set by CheckForNearbyPlayers, which runs for the local player, so
        // server copies of other players never reach this.
        if (isNearbyPlayer && Input.GetKeyDown(KeyCode.E))
        {
            TryTransferLem();
        }
        if (redOverlay != null && isLocalPlayer)
        {
            redOverlay.gameObject.SetActive(Lem);
        }
        // Обновление таймеров игры
        if (isGameActive)
        {
            gameTimeRemaining -= Time.deltaTime;

            // Clamped at zero; only the server ends the game, and clients wait for its RPCs.
            if (gameTimeRemaining <= 0)
            {
                gameTimeRemaining = 0;
                if (isServer)
                {
                    EndGame();
                }
            }

            // Exactly one of the two session counters grows each frame, so together they add up to
            // the time elapsed.
            if (Lem)
            {
                currentSessionLemTrueTime += Time.deltaTime;
            }
            else
            {
                currentSessionLemFalseTime += Time.deltaTime;
            }

            UpdateTimerUI();
        }
    }

    [ClientRpc]
    public void RpcStartGame(float duration)
    {
        // Observers skip this because they neither show nor count this player's timers.
        if (!isLocalPlayer && !isServer)
            return;

        gameTimeRemaining = duration;
        initialGameDuration = duration; // Запоминаем начальную длительность
        isGameActive = true;
        currentSessionLemTrueTime = 0f;
        currentSessionLemFalseTime = 0f;

        UpdateTimerVisibility();
        UpdateTimerUI();
    }

    private void UpdateTimerUI()
    {
        // The server copy still counts, but only the owner draws the text.
        if (!isLocalPlayer) return;

        // Обновление основного тайммера игры
        if (gameTimerText != null)
        {
            // Example: 75.9 s gives minutes 1 and seconds floor(15.9) = 15, shown as 01:15.
            int minutes = Mathf.FloorToInt(gameTimeRemaining / 60f);
            int seconds = Mathf.FloorToInt(gameTimeRemaining % 60f);
            gameTimerText.text = $"Game: {minutes:00}:{seconds:00}";

            // Визуальный эффект, когда осталось менее минуты
            if (gameTimeRemaining < 60f)
            {
                gameTimerText.color = Color.red;

                // Запускаем корутину, если еще не запущена
                if (timerUpdateCoroutine == null)
                {
                    timerUpdateCoroutine = StartCoroutine(PulseText(gameTimerText));
                }
            }
            else
            {
                gameTimerText.color = Color.white;
            }
        }

        // Обновление тайммера для Lem=true
        if (lemTrueTimerText != null)
        {
            int minutes = Mathf.FloorToInt(currentSessionLemTrueTime / 60f);
            int seconds = Mathf.FloorToInt(currentSessionLemTrueTime % 60f);
            lemTrueTimerText.text = $"Lem True: {minutes:00}:{seconds:00}";
        }

        // Обновление тайммера для Lem=false
        if (lemFalseTimerText != null)
        {
            int minutes = Mathf.FloorToInt(currentSessionLemFalseTime / 60f);
            int seconds = Mathf.FloorToInt(currentSessionLemFalseTime % 60f);
            lemFalseTimerText.text = $"Lem False: {minutes:00}:{seconds:00}";
        }
    }

    /// <summary>
    /// Корутина для пульсации текста тайммера
    /// </summary>
    private IEnumerator PulseText(TMP_Text text)
    {
        float scaleAmount = 1.2f;
        Vector3 originalScale = text.transform.localScale;
        // PingPong of twice the time gives a full 1 to 1.2 to 1 scale cycle each second, until the
        // countdown leaves the 0 to 60 s window.
        while (gameTimeRemaining < 60f && gameTimeRemaining > 0)
        {
            // Пульсация масштаба
            float pingPong = Mathf.PingPong(Time.time * 2, 1);
            float scale = Mathf.Lerp(1f, scaleAmount, pingPong);
            text.transform.localScale = originalScale * scale;
            
            yield return null;
        }

        // Возвращаем исходный размер
        text.transform.localScale = originalScale;
        // Clearing the handle lets a later round start the pulse again.
        timerUpdateCoroutine = null;
    }
    [Server]
    private void EndGame()
    {
        // Определяем победителя и начисляем ему деньги
        LemPered winner = FindPlayerWithMaxLemFalseTime();
        // No winner, and no money, when no player had any time without Lem.
        if (winner != null)
        {
            PlayerStats winnerStats = winner.GetComponent<PlayerStats>();
            if (winnerStats != null)
            {
                winnerStats.money += 50f; // Добавляем 50 монет игроку
                Debug.Log($"Победитель: {winner.netId} получает 50 монет. Время в роли не Лема: {winner.currentSessionLemFalseTime}");
            }
        }

        // Сбрасываем состояние всех игроков
        foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values)
        {
            if (conn.identity != null)
            {
                LemPered playerLem = conn.identity.GetComponent<LemPered>();
                if (playerLem != null)
                {
                    // Сохраняем результаты перед сбросом
                    playerLem.SavePlayerStats();

                    // Сбрасываем сетевое состояние
                    playerLem.IsGouGame = false;
                    playerLem.Lem = false;
                    playerLem.isGameActive = false;

                    // Отправляем RPC для телепортации и полного сброса на клиенте
                    playerLem.RpcEndGame();
                    // Sent after RpcEndGame, so the client stops its timers before it is moved to
                    // the fixed end position.
                    playerLem.RpcTeleportToEnd();
                }
            }
        }
    }

    [ClientRpc]
    private void RpcTeleportToEnd()
    {
        transform.position = new Vector3(1f, 1f, 1f);

        // Удаляем спавнированный префаб
        if (spawnedPrefab != null)
        {
            NetworkServer.Destroy(spawnedPrefab);
            spawnedPrefab = null;
        }
    }

    [ClientRpc]
    private void RpcEndGame()
    {
        // Сбрасываем UI и визуальные эффекты
        isGameActive = false;

        // Stops the pulse early and restores the timer's scale and colour, because the loop in
        // PulseText would not otherwise see the game end.
        if (timerUpdateCoroutine != null)
        {
            StopCoroutine(timerUpdateCoroutine);
            timerUpdateCoroutine = null;
        }

        if (gameTimerText != null)
        {
            gameTimerText.transform.localScale = Vector3.one;
            gameTimerText.color = Color.white;
        }

        UpdateTimerVisibility();

        Debug.Log("Игра завершена!");
    }

    private LemPered FindPlayerWithMaxLemFalseTime()
    {
        LemPered bestPlayer = null;
        // Starting at zero with a strict comparison means players with zero time are never chosen,
        // ties go to the first connection, and null is returned when no one qualifies.
        float maxTime = 0f;

        foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values)
        {
            if (conn.identity != null)
            {
                LemPered playerLem = conn.identity.GetComponent<LemPered>();
                if (playerLem != null && playerLem.currentSessionLemFalseTime > maxTime)
                {
                    maxTime = playerLem.currentSessionLemFalseTime;
                    bestPlayer = playerLem;
                }
            }
        }

        return bestPlayer;
    }

    [Server]
    private void SavePlayerStats()
    {
        // Each field keeps the larger of the stored best and this session, so a shorter round does
        // not lower the record.
        if (currentSessionLemTrueTime > lemTrueTime)
        {
            lemTrueTime = currentSessionLemTrueTime;
        }
        if (currentSessionLemFalseTime > lemFalseTime)
        {
            lemFalseTime = currentSessionLemFalseTime;
        }

        // FileMode.Create overwrites the file, and two floats are written in the order
        // LoadPlayerStats reads them; closing the writer also closes the stream.
        FileStream stream = new FileStream(statsSavePath, FileMode.Create);
        BinaryWriter writer = new BinaryWriter(stream);
        PlayerStatsData data = new PlayerStatsData { lemTrueTime = this.lemTrueTime, lemFalseTime = this.lemFalseTime };
        writer.Write(data.lemTrueTime);
        writer.Write(data.lemFalseTime);
        writer.Close();
    }

    private void LoadPlayerStats()
    {
        if (File.Exists(statsSavePath))
        {
            FileStream stream = new FileStream(statsSavePath, FileMode.Open);
            BinaryReader reader = new BinaryReader(stream);
            // The file must hold at least two floats, or ReadSingle throws.
            PlayerStatsData data = new PlayerStatsData { lemTrueTime = reader.ReadSingle(), lemFalseTime = reader.ReadSingle() };
            reader.Close();
            lemTrueTime = data.lemTrueTime;
            lemFalseTime = data.lemFalseTime;
        }
    }

    private void CheckForNearbyPlayers()
    {
        // The sphere also hits this player's own collider, which is skipped; the first other
        // LemPered found is the target.
        Collider[] colliders = Physics.OverlapSphere(transform.position, interactionRadius);
        bool foundLemPered = false;
        nearbyPlayerLem = null;

        foreach (Collider col in colliders)
        {
            if (col.gameObject != gameObject)
            {
                LemPered otherLem = col.GetComponent<LemPered>();
                if (otherLem != null)
                {
                    foundLemPered = true;
                    nearbyPlayerLem = otherLem;
                    break;
                }
            }
        }

        // The prompt appears only while holding Lem and after the cooldown. Example: with a 3 s
        // cooldown and the tag received at 10.0, it shows from 13.0.
        bool canTransfer = Lem && (Time.time - lastReceivedTime) >= transferCooldown;
        isNearbyPlayer = foundLemPered && canTransfer;

        if (nearbyPlayerUI != null)
        {
            nearbyPlayerUI.SetActive(isNearbyPlayer);
        }
    }

    private void TryTransferLem()
    {
        // Repeats the client-side checks so that the command is only sent while the prompt is
        // valid.
        if (nearbyPlayerLem != null && Lem && (Time.time - lastReceivedTime) >= transferCooldown)
        {
            CmdTransferLem(this.netId, nearbyPlayerLem.netId);
        }
    }

    [Command]
    private void CmdTransferLem(uint senderId, uint targetId)
    {
        // The sender is the object that received the command, not a client-supplied id.
        NetworkIdentity senderIdentity = netIdentity; // передаёт только тот, кто прислал команду
        if (!NetworkServer.spawned.TryGetValue(targetId, out NetworkIdentity targetIdentity)) return;

        LemPered sender = senderIdentity.GetComponent<LemPered>();
        LemPered target = targetIdentity.GetComponent<LemPered>();

        // The server checks Lem and distance again using its own positions before moving the flag.
        if (sender != null && target != null && sender.Lem &&
            Array.Exists(Physics.OverlapSphere(sender.transform.position, interactionRadius), c => c.GetComponent<LemPered>() == target))
        {
            sender.Lem = false;
            target.Lem = true;
            // Starts the receiver's cooldown on the server so that the tag cannot be passed
            // straight back.
            target.lastReceivedTime = Time.time;
        }
    }

    private void OnLemChanged(bool oldValue, bool newValue)
    {
        if (newValue)
        {
            // Only gaining Lem resets the cooldown clock on this copy.
            lastReceivedTime = Time.time;
        }
        UpdateLemVisual();
    }

    private void OnGouGameChanged(bool oldValue, bool newValue)
    {
        UpdateLemVisual();
        UpdateTimerVisibility();
    }

    private void UpdateTimerVisibility()
    {
        if (!isLocalPlayer) return;

        bool shouldShow = IsGouGame;

        if (gameTimerText != null)
        {
            gameTimerText.gameObject.SetActive(shouldShow);
        }

        if (lemTrueTimerText != null)
        {
            lemTrueTimerText.gameObject.SetActive(shouldShow);
        }

        if (lemFalseTimerText != null)
        {
            lemFalseTimerText.gameObject.SetActive(shouldShow);
        }
    }

    private void UpdateLemVisual()
    {
        // The previous marker is removed before a new one is chosen for the current Lem value.
        if (spawnedPrefab != null)
        {
            NetworkServer.Destroy(spawnedPrefab);
        }

        // Only the server spawns markers, and only during a round; clients get them through
        // NetworkServer.Spawn.
        if (!IsGouGame || !isServer) // маркер создаёт сервер, клиенты получают его по сети
        {
            return;
        }

        GameObject prefabToSpawn = this.Lem ? lemPrefab : nonLemPrefab;
        if (prefabToSpawn != null && spawnPoint != null)
        {
            spawnedPrefab = Instantiate(prefabToSpawn, spawnPoint.position, spawnPoint.rotation);
            // Parented under spawnPoint so the marker follows it.
            spawnedPrefab.transform.SetParent(spawnPoint);

            NetworkServer.Spawn(spawnedPrefab);
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        // Shows the transfer radius in the editor when the object is selected.
        Gizmos.DrawWireSphere(transform.position, interactionRadius);
    }
}

/// <summary>
/// Holds the two best times that SavePlayerStats writes and LoadPlayerStats reads back.
/// </summary>
[System.Serializable]
public class PlayerStatsData
{
    public float lemTrueTime;
    public float lemFalseTime;
}
