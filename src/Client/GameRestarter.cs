/*
 * Restarts the game by writing a batch file next to the running executable and quitting. The
 * script waits one second, launches gameExeName and deletes itself; it is started without a
 * window.
 */
using UnityEngine;
using System.IO;

public class GameRestarter : MonoBehaviour
{
    public string gameExeName = "GoidaGeme.exe";

    public void RestartGame()
    {
        string currentPath = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
        string exeDir = Path.GetDirectoryName(currentPath);
        string bat = Path.Combine(exeDir, "restart.bat");
        string script = @"
@echo off
timeout /t 1 /nobreak >nul
start """" ""{0}""
del ""%~f0""
";
        // {0} is filled with gameExeName, and %~f0 expands to the script's own full path, which is
        // how it removes itself.
        File.WriteAllText(bat, string.Format(script, gameExeName));
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
        {
            FileName = bat,
            CreateNoWindow = true,
            UseShellExecute = false
        });
        Application.Quit();
    }
}
