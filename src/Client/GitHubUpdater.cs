/*
 * Self-updates the game from a GitHub branch archive. StartUpdate writes update.bat into the game
 * folder, starts it without a window and quits at once. The script uses PowerShell to download the
 * zip, extracts it over the game folder, deletes the zip, relaunches gameExeName and deletes
 * itself. Paths are resolved in Start, so StartUpdate relies on Start having run.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using TMPro;
using System.Diagnostics;

public class GitHubUpdater : MonoBehaviour
{
    [Header("UI элементы")]
    public Button updateButton;
    public TextMeshProUGUI statusText;
    public GameObject progressPanel;

    [Header("Настройки GitHub")]
    public string githubRepo = "Dorvino/GoidaGame";
    public string branch = "main";
    public string gameExeName = "GoidaGeme.exe";

    private string tempDownloadPath;
    private string gamePath;
    private string gameDir;

    void Start()
    {
        gamePath = Process.GetCurrentProcess().MainModule.FileName;
        gameDir = Path.GetDirectoryName(gamePath);
        tempDownloadPath = Path.Combine(gameDir, "update_temp.zip");

        if (updateButton != null)
        {
            updateButton.onClick.AddListener(StartUpdate);
        }
    }

    public void StartUpdate()
    {
        if (progressPanel != null)
        {
            progressPanel.SetActive(true);
        }

        if (statusText != null)
        {
            statusText.text = "Начинаем обновление...";
        }

        CloseGameAndUpdate();
    }

    private void CloseGameAndUpdate()
    {
        string updateScriptPath = Path.Combine(gameDir, "update.bat");
        string downloadUrl = $"https://github.com/{githubRepo}/archive/refs/heads/{branch}.zip";

        string updateScript = $@"
@echo off
echo Загрузка обновления...
powershell -command ""Invoke-WebRequest -Uri '{EscapeForPowerShell(downloadUrl)}' -OutFile '{EscapeForPowerShell(tempDownloadPath)}'""

echo Распаковка обновления...
powershell -command ""Expand-Archive -Path '{EscapeForPowerShell(tempDownloadPath)}' -DestinationPath '{EscapeForPowerShell(gameDir)}' -Force""

echo Удаление временных файлов...
del ""{tempDownloadPath}""

echo Запуск обновленной игры...
start """" ""{gameExeName}""

echo Удаление этого скрипта...
del ""%~f0""
";

        // Overwrites any update.bat left in the folder from an earlier run.
        File.WriteAllText(updateScriptPath, updateScript);

        // Запускаем скрипт и закрываем игру
        Process.Start(new ProcessStartInfo
        {
            FileName = updateScriptPath,
            CreateNoWindow = true,
            UseShellExecute = false
        });

        Application.Quit();
    }

    /// <summary>
    /// Values are placed inside single-quoted PowerShell strings, where a quote is written twice:
    /// "it's" becomes "it''s". Null is returned unchanged.
    /// </summary>
    private static string EscapeForPowerShell(string value)
    {
        return value == null ? value : value.Replace("'", "''");
    }
}
