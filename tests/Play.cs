// Starts the example's scene with a fresh save folder and drives it with the example's own line commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test builds its own Play, and tests never run in parallel, because the data path and the
/// scene are shared globals.
/// </summary>
public class Play
{
    public readonly List<string> output = new List<string>();
    public readonly string folder;
    public Runner runner;

    public Play(string folder = null)
    {
        // A fresh temporary folder per Play keeps saves from leaking between tests; passing an
        // earlier folder in acts as a restart.
        this.folder = folder ?? Directory.CreateTempSubdirectory("goida").FullName;
        // Set before the Runner is built so the scene loads and saves in this folder.
        Application.persistentDataPath = this.folder;
        runner = new Runner(output.Add);
    }

    public GameScene Scene => runner.scene;
    public GameObject Host => Scene.Host;
    /// <summary>
    /// Null until a second player has joined.
    /// </summary>
    public GameObject Joined => Scene.Players.Skip(1).FirstOrDefault();

    public Play Lines(params string[] lines)
    {
        foreach (string line in lines) runner.Line(line);
        return this;
    }

    /// <summary>
    /// The trailing empty line runs a command-free step after the Host click.
    /// </summary>
    public Play Hosted(string name = "Anna") => Lines($"type nameInput {name}", "click Host", "");

    /// <summary>
    /// Throws if no component has that name; with duplicates the first one found wins.
    /// </summary>
    public T Find<T>(string name) where T : Component =>
        UnityEngine.Object.FindObjectsOfType<T>().First(c => c.name == name);

    public string Text(string name) => Find<TMPro.TMP_Text>(name).text;

    // Reads a field as the inspector shows it, private ones too.
    public static T Field<T>(object target, string name) => (T)GameScene.FieldOf(target, name).GetValue(target);

    public bool Printed(string text) => output.Any(l => l.Contains(text));
}
