// The Unity player's part: runs the scene frame by frame from typed lines and prints what a player would see.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Runner
{
    public readonly GameScene scene;
    readonly Action<string> print;
    readonly Dictionary<UnityEngine.Object, string> shown = new Dictionary<UnityEngine.Object, string>();
    /// <summary>
    /// Keys held in each frame of the current command; ReadKeys replaces the list and the UI
    /// commands empty it, so none carry over between lines.
    /// </summary>
    List<KeyCode> held = new List<KeyCode>();

    public Runner(Action<string> print)
    {
        this.print = print;
        // Invariant culture makes parsed and printed floats use a dot on any locale.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Debug.output = print;
        scene = GameScene.Build();
        // The first frame runs before the first report, which prints everything because nothing is
        // recorded yet.
        Frame();
        Report();
    }

    void Frame(float mouseX = 0f, float mouseY = 0f, Action uiEvent = null) => Engine.Frame(held, mouseX, mouseY, uiEvent);

    // One typed line: keys for a frame, or wait / click / type / join / quit.
    public void Line(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string command = words.Length > 0 ? words[0] : "";
        switch (command)
        {
            case "wait":
                // "wait 0.5 W" runs round(0.5 × 60) = 30 frames with W held; a wait under 1/120
                // second rounds to no frames at all.
                if (!float.TryParse(words.ElementAtOrDefault(1), NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
                {
                    print("(wait SECONDS [KEY ...])");
                    break;
                }
                ReadKeys(words.Skip(2), out float mx, out float my);
                int frames = (int)Math.Round(seconds * 60f);
                // Mouse movement goes into the first frame only, so it counts once; the loop stops
                // early once the engine stops.
                for (int i = 0; i < frames && Engine.isRunning; i++) Frame(i == 0 ? mx : 0f, i == 0 ? my : 0f);
                break;
            case "click":
                // Emptying held releases the last line's keys in this frame.
                held.Clear();
                Button button = Find<Button>(words.ElementAtOrDefault(1));
                // The button is found before the frame and clicked inside it; if none is found the
                // frame still runs, clicking nothing.
                Frame(uiEvent: () => button?.onClick.Invoke());
                break;
            case "type":
                held.Clear();
                TMP_InputField field = Find<TMP_InputField>(words.ElementAtOrDefault(1));
                Frame(uiEvent: () =>
                {
                    if (field == null) return;
                    // Words after the field name are rejoined with single spaces; ending the edit
                    // then fires onEndEdit.
                    field.text = string.Join(" ", words.Skip(2));
                    field.DeactivateInputField();
                    field.onEndEdit.Invoke(field.text);
                });
                break;
            case "join":
                held.Clear();
                NetworkServer.ConnectRemoteClient();
                Frame();
                break;
            case "quit":
                held.Clear();
                // Quit only requests a stop; a frame still runs, and Report is skipped once the
                // engine has stopped.
                Application.Quit();
                Frame();
                break;
            default:
                ReadKeys(words, out float x, out float y);
                Frame(x, y);
                break;
        }
        if (Engine.isRunning) Report();
    }

    void ReadKeys(IEnumerable<string> words, out float mouseX, out float mouseY)
    {
        mouseX = mouseY = 0f;
        held = new List<KeyCode>();
        foreach (string word in words)
        {
            // The number follows the seven-character prefix; a non-number throws from float.Parse.
            if (word.StartsWith("MouseX=")) mouseX = float.Parse(word.Substring(7), CultureInfo.InvariantCulture);
            else if (word.StartsWith("MouseY=")) mouseY = float.Parse(word.Substring(7), CultureInfo.InvariantCulture);
            else if (Enum.TryParse(word, out KeyCode key)) held.Add(key);
            else print($"(no key {word})");
        }
    }

    T Find<T>(string name) where T : Component
    {
        // Searches components on active objects only; the first whose name matches exactly wins.
        T found = UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => c.name == name);
        if (found == null) print($"(nothing named {name} here)");
        return found;
    }

    // Prints the visible texts and sliders that changed, and each player whose position or health changed.
    void Report()
    {
        foreach (TMP_Text text in UnityEngine.Object.FindObjectsOfType<TMP_Text>().Where(t => t.enabled))
        {
            Show(text, $"{text.name}: {text.text}");
        }
        foreach (Slider slider in UnityEngine.Object.FindObjectsOfType<Slider>())
        {
            Show(slider, $"{slider.name}: {slider.value:0.##}");
        }
        foreach (GameObject player in scene.Players)
        {
            var stats = player.GetComponent<PlayerStats>();
            Show(player, $"{player.name} \"{player.GetComponent<PlayerNameDisplay>().playerName}\": at {player.transform.position}, health {stats.health:0.##}");
        }
    }

    void Show(UnityEngine.Object shownObject, string line)
    {
        // An object prints when first seen, then only when its line differs from the last one
        // printed for it.
        if (shown.TryGetValue(shownObject, out string before) && before == line) return;
        shown[shownObject] = line;
        print(line);
    }
}
