/*
 * Connection menu that reads an address and player name, then starts Mirror as host or client
 * through the scene's NetworkManager singleton. The name is kept in PlayerPrefs under "PlayerName"
 * and mirrored in the static SavedPlayerName. Progress comes from NetworkClient's static events,
 * which Start subscribes to and OnDestroy removes. A client disconnect or transport error shows a
 * message and hides the status panel three seconds later.
 */
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NetworkManagerUI : MonoBehaviour
{
    [Header("Connection UI References")]
    [SerializeField] private TMP_InputField ipAddressInputField;
    [SerializeField] private TMP_InputField playerNameInputField;
    [SerializeField] private Button hostButton;
    [SerializeField] private Button joinButton;
    [SerializeField] private GameObject connectionStatusPanel;
    [SerializeField] private TMP_Text connectionStatusText;

    private NetworkManager networkManager;

    // Static reference to store the player name
    public static string SavedPlayerName { get; private set; }

    private void Start()
    {
        networkManager = NetworkManager.singleton;
        // Without a NetworkManager the method stops before any button or event is wired, so the
        // menu stays inert.
        if (networkManager == null)
        {
            Debug.LogError("NetworkManager not found in the scene!");
            return;
        }

        // Show the current network address
        ipAddressInputField.text = networkManager.networkAddress;

        // Load previously saved player name
        playerNameInputField.text = PlayerPrefs.GetString("PlayerName", "Player");
        // The loaded value, or the "Player" default, becomes SavedPlayerName even if no button is
        // ever pressed.
        SavedPlayerName = playerNameInputField.text;

        // Set up button click handlers
        hostButton.onClick.AddListener(StartHost);
        joinButton.onClick.AddListener(StartClient);

        // Subscribe to network events
        NetworkClient.OnConnectedEvent += OnClientConnected;
        NetworkClient.OnDisconnectedEvent += OnClientDisconnected;
        NetworkClient.OnErrorEvent += OnClientError;
    }

    private void OnDestroy()
    {
        // Unsubscribe from events
        hostButton.onClick.RemoveListener(StartHost);
        joinButton.onClick.RemoveListener(StartClient);

        // The events are static and outlive this object, so without removal they would keep
        // calling handlers on a destroyed component.
        NetworkClient.OnConnectedEvent -= OnClientConnected;
        NetworkClient.OnDisconnectedEvent -= OnClientDisconnected;
        NetworkClient.OnErrorEvent -= OnClientError;
    }

    private void StartHost()
    {
        UpdateNetworkAddress();
        SavePlayerName();

        connectionStatusPanel.SetActive(true);
        connectionStatusText.text = "Starting Host...";

        try
        {
            networkManager.StartHost();
            // Set right after StartHost returns; a start that throws lands in the catch instead.
            connectionStatusText.text = "Host Started";
        }
        catch (System.Exception e)
        {
            connectionStatusText.text = $"Failed to start host: {e.Message}";
            Debug.LogError(e);
        }
    }

    private void StartClient()
    {
        UpdateNetworkAddress();
        SavePlayerName();

        connectionStatusPanel.SetActive(true);
        connectionStatusText.text = "Connecting to Server...";

        try
        {
            // Unlike the host path, no success text is set here; OnClientConnected reports it once
            // the connection completes.
            networkManager.StartClient();
        }
        catch (System.Exception e)
        {
            connectionStatusText.text = $"Failed to connect: {e.Message}";
            Debug.LogError(e);
        }
    }

    private void UpdateNetworkAddress()
    {
        // An empty field keeps the address already set on the NetworkManager.
        if (!string.IsNullOrEmpty(ipAddressInputField.text))
        {
            networkManager.networkAddress = ipAddressInputField.text;
        }
    }

    private void SavePlayerName()
    {
        // An empty name is neither stored nor applied, so the previous name stays in use.
        if (!string.IsNullOrEmpty(playerNameInputField.text))
        {
            SavedPlayerName = playerNameInputField.text;

            // Save to persistent storage 
            PlayerPrefs.SetString("PlayerName", SavedPlayerName);
            PlayerPrefs.Save();
        }
    }

    // Event handlers for Mirror's updated API
    private void OnClientConnected()
    {
        connectionStatusText.text = "Connected to Server!";
        Debug.Log("Successfully connected to server!");
    }

    /// <summary>
    /// NetworkServer.active is true while hosting, so when the host's own client disconnects, the
    /// panel and its text stay as they are.
    /// </summary>
    private void OnClientDisconnected()
    {
        // Only update UI if this is a client-only disconnection, not when hosting
        if (NetworkServer.active)
            return;

        connectionStatusText.text = "Disconnected from Server";
        Debug.Log("Disconnected from server");

        // Hide the panel after a delay
        Invoke(nameof(HideConnectionStatus), 3f);
    }

    /// <summary>
    /// Unlike disconnects, errors are shown and the panel hidden even while hosting.
    /// </summary>
    private void OnClientError(TransportError error, string message)
    {
        connectionStatusText.text = $"Network Error: {error} - {message}";
        Debug.LogError($"Network error: {error} - {message}");

        // Hide the panel after a delay
        Invoke(nameof(HideConnectionStatus), 3f);
    }

    private void HideConnectionStatus()
    {
        connectionStatusPanel.SetActive(false);
    }
}
