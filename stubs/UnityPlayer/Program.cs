// Does the Unity player's part for the stand-in: builds the scene (a camera carrying ValbeVan.Editor),
// runs frames and feeds input from a script. Not the real player; it draws nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace UnityPlayer
{
    public class ScriptPlayer
    {
        bool _sceneBuilt;

        public bool HasQuit { get; private set; }

        /// <summary>Runs the directives; may be called again on the same scene.</summary>
        public void Run(IEnumerable<string> lines)
        {
            foreach (string rawLine in lines)
            {
                if (HasQuit) return;
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith('#')) continue;
                int space = line.IndexOf(' ');
                string directive = space < 0 ? line : line.Substring(0, space);
                string rest = space < 0 ? string.Empty : line.Substring(space + 1);
                string[] args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                switch (directive)
                {
                    case "screen":
                        Screen.SetResolution(int.Parse(args[0]), int.Parse(args[1]), false);
                        break;
                    case "mouse":
                        Input.mousePosition = new Vector3(Float(args[0]), Float(args[1]), 0f);
                        break;
                    case "down":
                        Input.SetKey(Enum.Parse<KeyCode>(args[0]), true);
                        break;
                    case "up":
                        Input.SetKey(Enum.Parse<KeyCode>(args[0]), false);
                        break;
                    case "scroll":
                        Input.SetScroll(Float(args[0]));
                        break;
                    case "click":
                        BuildScene();
                        GUI.Click(rest);
                        break;
                    case "type":
                        BuildScene();
                        GUI.Type(rest);
                        break;
                    case "file":
                        BuildScene();
                        UniFileBrowser.use.Answer(rest);
                        break;
                    case "frame":
                        BuildScene();
                        int count = args.Length > 0 ? int.Parse(args[0]) : 1;
                        float dt = args.Length > 1 ? Float(args[1]) : 1f / 60f;
                        for (int i = 0; i < count; i++)
                            PlayerLoop.Frame(dt);
                        break;
                    case "quit":
                        BuildScene();
                        PlayerLoop.Quit();
                        HasQuit = true;
                        break;
                    default:
                        throw new FormatException("Unknown directive: " + line);
                }
            }
        }

        /// <summary>
        /// The scene is built lazily, on the first click, type, file, frame or quit directive. Any
        /// screen, mouse, key or scroll directive before that runs with no camera or Editor in the
        /// scene, whereas the Unity player loads its scene before it reads any input.
        /// </summary>
        void BuildScene()
        {
            if (_sceneBuilt) return;
            _sceneBuilt = true;
            GameObject camera = new GameObject("Main Camera");
            camera.AddComponent<Camera>();
            camera.AddComponent<ValbeVan.Editor>();
        }

        static float Float(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            ScriptPlayer player = new ScriptPlayer();
            player.Run(File.ReadLines(args[0]));
            player.Run(new[] { "quit" });
        }
    }
}
