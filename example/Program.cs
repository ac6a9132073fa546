// The start: lays out the scene, then runs a frame for each typed line (see README.md for the commands).
using System;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        var runner = new Runner(Console.WriteLine);
        string line;
        while (Engine.isRunning && (line = Console.ReadLine()) != null)
        {
            runner.Line(line);
        }
        if (Engine.isRunning) runner.Line("quit");
    }
}
