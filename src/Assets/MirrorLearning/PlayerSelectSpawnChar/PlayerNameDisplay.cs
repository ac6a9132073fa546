using Mirror;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows the synced player name in a TMP text and sets it from the name saved in NetworkManagerUI.
/// </summary>
public class PlayerNameDisplay : NetworkBehaviour
{
    [SerializeField] private TMP_Text nameText; // UI элемент для отображения имени
    [SyncVar(hook = nameof(OnNameChanged))]
    public string playerName = "Player"; // Имя игрока

    /// <summary>
    /// Метод, вызываемый при старте локального игрока.
    /// </summary>
    public override void OnStartLocalPlayer()
    {
        base.OnStartLocalPlayer();

        // Используем ранее сохранённое имя, если оно есть
        if (!string.IsNullOrEmpty(NetworkManagerUI.SavedPlayerName))
        {
            CmdSetPlayerName(NetworkManagerUI.SavedPlayerName);
        }
    }

    /// <summary>
    /// Метод, вызываемый на сервере для установки имени.
    /// </summary>
    /// <param name="name">Новое имя игрока.</param>
    [Command]
    private void CmdSetPlayerName(string name)
    {
        // The SyncVar carries the name to all clients, including later joiners, and the hook
        // updates the label.
        playerName = name; // Синхронизируем имя через SyncVar
    }

    /// <summary>
    /// Метод, вызываемый при изменении имени.
    /// </summary>
    /// <param name="newName">Новое имя игрока.</param>
    private void OnNameChanged(string oldName, string newName)
    {
        // Rich text is off so tags typed into a name appear literally instead of formatting the
        // label.
        nameText.richText = false; // Имя отображается как обычный текст
        nameText.text = newName; // Обновляем отображение имени
    }
}
