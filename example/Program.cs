using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: does Unity's part for the title scene, then runs frames as the user types.
/// Commands, one a line: press PATH, release PATH, mouse X Y, step N, quit.
/// </summary>
public static class Program
{
    public static void Main()
    {
        TitleScene.Start();
        string line;
        while (!Application.quitRequested && (line = Console.ReadLine()) != null)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            switch (words[0])
            {
                case "press": InputHost.Press(words[1]); break;
                case "release": InputHost.Release(words[1]); break;
                case "mouse": InputHost.MovePointer(new Vector2(float.Parse(words[1]), float.Parse(words[2]))); break;
                case "step":
                    int frames = words.Length > 1 ? int.Parse(words[1]) : 1;
                    for (int i = 0; i < frames && !Application.quitRequested; i++) EngineLoop.Step();
                    Console.WriteLine(TitleScene.State());
                    break;
                case "quit": return;
                default: Console.WriteLine("commands: press PATH, release PATH, mouse X Y, step N, quit"); break;
            }
        }
    }
}
