/*
 * Shows a scoreboard panel, toggled with a key on the local player, listing money and two timers
 * for each networked object that has any nonzero value. On a host, opening the panel rebuilds the
 * list directly. A client instead sends a command, and the server answers with a ClientRpc that
 * rebuilds it. Each rebuild destroys the old rows and instantiates one prefab row per entry.
 */
using UnityEngine;
using Mirror;
using TMPro;
using System.Collections.Generic;
using System.Linq;

public class PlayerStatsUI : NetworkBehaviour
{
    [Header("UI References")]
    public GameObject statsPanel;
    public Transform statsContainer;
    public GameObject playerStatPrefab;

    [Header("Settings")]
    public KeyCode toggleKey = KeyCode.P;

    private bool isPanelActive = false;
    private List<PlayerStatData> playerStats = new List<PlayerStatData>();

    private void Update()
    {
        if (Input.GetKeyDown(toggleKey) && isLocalPlayer)
        {
            ToggleStatsPanel();
            if (isPanelActive)
            {
                if (isServer)
                {
                    UpdateAllPlayersStats();
                }
                else
                {
                    CmdRequestStatsUpdate();
                }
            }
        }
    }

    [Command]
    private void CmdRequestStatsUpdate()
    {
        UpdateAllPlayersStats();
    }

    [ClientRpc]
    private void UpdateAllPlayersStats()
    {
        // The panel flag is only toggled on the local player, so on other clients this object's
        // copy is closed and the call returns.
        if (!isPanelActive) return;

        foreach (Transform child in statsContainer)
        {
            Destroy(child.gameObject);
        }

        playerStats.Clear();

        foreach (NetworkIdentity identity in FindObjectsOfType<NetworkIdentity>())
        {
            PlayerStatData data = new PlayerStatData
            {
                playerName = identity.GetComponent<PlayerNameDisplay>()?.playerName ?? "Unknown",
                money = identity.GetComponent<PlayerStats>()?.money ?? 0f,
                lemTime = identity.GetComponent<LemPered>()?.lemTrueTime ?? 0f,
                nonLemTime = identity.GetComponent<LemPered>()?.lemFalseTime ?? 0f
            };

            // Objects with all three values at zero, including those lacking these components, are
            // left out.
            if (data.money > 0 || data.lemTime > 0 || data.nonLemTime > 0)
            {
                playerStats.Add(data);
            }
        }

        // Richest first; equal money is ordered by the larger non-lem time.
        foreach (var stat in playerStats.OrderByDescending(p => p.money)
            .ThenByDescending(p => p.nonLemTime)
            .ToList())
        {
            var statInstance = Instantiate(playerStatPrefab, statsContainer);
            var textComponents = statInstance.GetComponentsInChildren<TMP_Text>();

            // The prefab must hold at least four TMP_Text children; they are filled in hierarchy
            // order.
            if (textComponents.Length >= 4)
            {
                textComponents[0].text = stat.playerName;
                textComponents[1].text = $"Money: {stat.money}";
                textComponents[2].text = $"Lem time: {FormatTime(stat.lemTime)}";
                textComponents[3].text = $"Non-lem time: {FormatTime(stat.nonLemTime)}";
            }
        }
    }

    private void ToggleStatsPanel()
    {
        isPanelActive = !isPanelActive;
        statsPanel.SetActive(isPanelActive);
    }

    private string FormatTime(float seconds)
    {
        // For 125.7 seconds this gives 2 minutes and 5 seconds, formatted as "02:05".
        int minutes = Mathf.FloorToInt(seconds / 60);
        int remainingSeconds = Mathf.FloorToInt(seconds % 60);
        return $"{minutes:00}:{remainingSeconds:00}";
    }

    private class PlayerStatData
    {
        public string playerName;
        public float money;
        public float lemTime;
        public float nonLemTime;
    }
}
