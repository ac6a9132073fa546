/*
 * A text console for the player who is both host and local. Pressing the console key shows a
 * panel, frees the cursor and lists the players. Each submitted line is split on spaces and
 * dispatched by its first word. Teleport and game-start requests are sent as Mirror commands,
 * which find their targets by scanning scene objects and push positions through a client RPC that
 * only the matching local player applies. All output is appended to one text field that scrolls
 * after each message.
 */
using UnityEngine;
using System.Linq;
using Mirror;

public class HostConsole : NetworkBehaviour
{
    [Header("References")]
    public GameObject consolePanel;
    public TMPro.TMP_InputField consoleInput;
    public TMPro.TextMeshProUGUI consoleOutput;
    
    [Header("Settings")]
    public KeyCode consoleKey = KeyCode.Y;
    public Vector3 defaultTeleportPosition = Vector3.zero; // Координаты по умолчанию, если не указаны

    private bool isConsoleOpen = false;

    void Start()
    {
        // Every other instance turns off itself and its panel, so Update and the input listener
        // run only on the host's own player.
        if (!isLocalPlayer || !isServer)
        {
            consolePanel?.SetActive(false);
            this.enabled = false;
            return;
        }

        consolePanel.SetActive(false);
        // ProcessCommand ignores blank or whitespace-only text, so ending an edit with nothing
        // typed does nothing.
        consoleInput.onEndEdit.AddListener(ProcessCommand);
    }

    void Update()
    {
        if (Input.GetKeyDown(consoleKey) && !consoleInput.isFocused) // в поле ввода Y — это буква команды
        {
            ToggleConsole();
        }
    }

    void ToggleConsole()
    {
        // isConsoleOpen starts false, so the first key press opens the panel.
        isConsoleOpen = !isConsoleOpen;
        consolePanel.SetActive(isConsoleOpen);
        
        if (isConsoleOpen)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            consoleInput.text = "";
            consoleInput.ActivateInputField();
            ShowOnlinePlayers(); // Показываем игроков при открытии консоли
        }
        else
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
    }

    void ProcessCommand(string command)
    {
        if (string.IsNullOrWhiteSpace(command)) return;

        AddOutput("> " + command);
        
        // The first part, lowercased, selects the command, and the remaining parts are its
        // arguments.
        string[] parts = command.Trim().Split(' ');
        string mainCommand = parts[0].ToLower();

        switch (mainCommand)
        {
            case "tp":
                HandleTeleportCommand(parts);
                break;
                
            case "players":
                ShowOnlinePlayers();
                break;
                
            case "help":
                ShowHelp();
                break;

            case "lem":
                HandleLemCommand(parts);
                break;
                
            default:
                AddOutput("Unknown command. Type 'help' for commands list");
                break;
        }

        // Clearing and refocusing after every outcome, including unknown commands, leaves the
        // field ready for the next entry.
        consoleInput.text = "";
        consoleInput.ActivateInputField();
    }

    void HandleTeleportCommand(string[] parts)
    {
        if (parts.Length < 2)
        {
            AddOutput("Usage: tp [all|nickname] [x y z]");
            return;
        }

        string target = parts[1].ToLower();
        // Coordinates are used only when parts 2 to 4 all parse. With fewer than five parts or any
        // bad number, defaultTeleportPosition is used instead; for example, "tp all 1 2" sends
        // everyone to the default.
        Vector3 position = defaultTeleportPosition;

        // Проверяем наличие координат
        if (parts.Length >= 5)
        {
            if (float.TryParse(parts[2], out float x) && 
                float.TryParse(parts[3], out float y) && 
                float.TryParse(parts[4], out float z))
            {
                position = new Vector3(x, y, z);
            }
        }
        if (target == "all")
        {
            AddOutput($"Teleporting all players to {position}");
            CmdTeleportAll(position);
        }
        else
        {
            AddOutput($"Searching for player: {target}");
            // The name is lowercased and matched as a substring, so "ann" selects every player
            // whose name contains it.
            CmdTeleportPlayer(target, position);
        }
    }

    void HandleLemCommand(string[] parts)
    {
        // Rejects a missing or non-numeric seconds value; "lem 60" starts a 60-second round.
        if (parts.Length < 2 || !float.TryParse(parts[1], out float duration))
        {
            AddOutput("Usage: lem [seconds]");
            return;
        }

        AddOutput($"Starting Lem game for {duration} seconds");
        CmdStartLemGame(duration);
    }

    [Command]
    void CmdStartLemGame(float duration)
    {
        if (!isLocalPlayer) return; // команды консоли принимаются только от хоста

        // Every LemPered in the scene counts as a participant.
        var players = FindObjectsOfType<LemPered>();
        if (players.Length == 0) return;

        // Случайный игрок становится Лемом
        LemPered lem = players[Random.Range(0, players.Length)];

        foreach (var player in players)
        {
            player.IsGouGame = true;
            // Exactly one object gets Lem set to true, while every object gets IsGouGame and the
            // duration through its RPC.
            player.Lem = player == lem;
            player.RpcStartGame(duration);
        }
    }

    [Command]
    void CmdTeleportAll(Vector3 position)
    {
        if (!isLocalPlayer) return;

        // Selects every networked object seen as a client that also carries a HostConsole.
        var players = GameObject.FindObjectsOfType<NetworkIdentity>()
            .Where(n => n.isClient && n.GetComponent<HostConsole>() != null)
            .ToList();

        foreach (var player in players)
        {
            player.GetComponent<HostConsole>()?.RpcTeleport(position);
        }

        // This runs on the host, so the message appears in the host's own console.
        AddOutput($"Teleported {players.Count} players");
    }

    [Command]
    void CmdTeleportPlayer(string playerName, Vector3 position)
    {
        if (!isLocalPlayer) return;

        // The RPC is skipped by the null check when PlayerNameDisplay is not on the same object as
        // a HostConsole.
        var players = GameObject.FindObjectsOfType<PlayerNameDisplay>()
            .Where(p => p.playerName.ToLower().Contains(playerName.ToLower()))
            .ToList();

        if (players.Count == 0)
        {
            AddOutput($"Player '{playerName}' not found");
            return;
        }

        foreach (var player in players)
        {
            player.GetComponent<HostConsole>()?.RpcTeleport(position);
            AddOutput($"Teleported player: {player.playerName}");
        }
    }

    [ClientRpc]
    void RpcTeleport(Vector3 position)
    {
        // The RPC reaches this object on every client, but only the client that owns it moves it.
        if (isLocalPlayer)
        {
            TeleportTo(position);
        }
    }

    void TeleportTo(Vector3 position)
    {
        transform.position = position;
        var rb = GetComponent<Rigidbody>();
        if (rb != null)
        {
            // Zeroing velocity keeps leftover momentum from carrying the body away from the target
            // point.
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }
    }

    void ShowOnlinePlayers()
    {
        var players = FindObjectsOfType<PlayerNameDisplay>();
        var sb = new System.Text.StringBuilder();
        sb.AppendLine($"Online players ({players.Length}):");
        
        foreach (var player in players)
        {
            sb.AppendLine($"- {player.playerName}");
        }
        
        AddOutput(sb.ToString());
    }

    void ShowHelp()
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("Available commands:");
        sb.AppendLine("- tp [all|nickname] [x y z] - телепортировать игрока(ов)");
        sb.AppendLine("- players - показать список игроков онлайн");
        sb.AppendLine("- lem [seconds] - начать игру в Лема");
        sb.AppendLine("- help - показать это сообщение");
        AddOutput(sb.ToString());
    }

    void AddOutput(string text)
    {
        if (consoleOutput != null)
        {
            consoleOutput.text += text + "\n";
            Canvas.ForceUpdateCanvases();
            // ForceUpdateCanvases refreshes preferredHeight first, so the offset accounts for the
            // newly appended text.
            consoleOutput.rectTransform.anchoredPosition = 
                new Vector2(0, consoleOutput.preferredHeight);
        }
    }
}
