// Start program (the engine host's part): loads the boot scene and runs the stand-in's frame loop until
// Application.Quit, the end of standard input, or the frame count given as the first argument. Each line of
// standard input is one frame and names the buttons held in it, separated by spaces:
// A B X Y L R ZL ZR PLUS MINUS UP DOWN LEFT RIGHT. Scene loads, BGM/SE plays and Debug.Log show on standard output.
using System;
using UnityEngine;

public static class Program
{
    static int Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : int.MaxValue;
        EngineHost.StartScene("GameMain", BootScene.Build);
        bool inputOpen = true;
        for (int i = 0; i < frames && !EngineHost.QuitRequested; i++)
        {
            string line = inputOpen ? Console.In.ReadLine() : null;
            if (line == null)
            {
                inputOpen = false;
                if (args.Length == 0) break;
            }
            HoldButtons(line ?? "");
            EngineHost.Frame();
        }
        return 0;
    }

    /// <summary>Holds the named buttons for this frame, through the input names InputManager reads.</summary>
    public static void HoldButtons(string line)
    {
        Input.ReleaseAll();
        foreach (var word in line.ToUpperInvariant().Split(new[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries))
        {
            switch (word)
            {
                case "A": Input.SetButton("Submit", true); break;
                case "B": Input.SetButton("Cancel", true); break;
                case "X": Input.SetButton("DpadX", true); break;
                case "Y": Input.SetButton("DpadY", true); break;
                case "L": Input.SetButton("L", true); break;
                case "R": Input.SetButton("R", true); break;
                case "PLUS": Input.SetButton("Start", true); break;
                case "MINUS": Input.SetButton("Select", true); break;
                case "ZL": Input.SetAxis("ZTriger", -1f); break;
                case "ZR": Input.SetAxis("ZTriger", 1f); break;
                case "UP": Input.SetAxis("Vertical", 1f); break;
                case "DOWN": Input.SetAxis("Vertical", -1f); break;
                case "LEFT": Input.SetAxis("Horizontal", -1f); break;
                case "RIGHT": Input.SetAxis("Horizontal", 1f); break;
            }
        }
    }
}
