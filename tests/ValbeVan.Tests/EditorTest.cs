using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityPlayer;
using Xunit;

// The editor is a singleton and the tests change the current directory: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValbeVan.Tests
{
    /// <summary>
    /// Each test starts the editor as the player does, in a fresh scene and an empty current directory.
    /// </summary>
    public abstract class EditorTest : IDisposable
    {
        private readonly string _oldDirectory = Directory.GetCurrentDirectory();
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "valbevan-" + Guid.NewGuid().ToString("N"));
        private ScriptPlayer _player = new ScriptPlayer();

        protected EditorTest()
        {
            Directory.CreateDirectory(Dir);
            Directory.SetCurrentDirectory(Dir);
            PlayerLoop.Reset();
            UniFileBrowser.use = new UniFileBrowser();
        }

        protected static Editor Editor => Editor.Instance;
        protected static AnimData Anim => Editor.Instance.Anim;

        /// <summary>Runs script lines (an argument may hold several, split by newlines).</summary>
        protected void Run(params string[] lines)
        {
            _player.Run(lines.SelectMany(l => l.Split('\n')));
        }

        /// <summary>Quits, then starts a new scene in the same folder, with the given lines before its first frame.</summary>
        protected void Restart(params string[] before)
        {
            Run("quit");
            PlayerLoop.Reset();
            _player = new ScriptPlayer();
            Run(before);
            Run("frame");
        }

        /// <summary>Moves the mouse to a GUI position (y down).</summary>
        protected static string Gui(Vector2 pos)
        {
            return string.Format(CultureInfo.InvariantCulture, "mouse {0} {1}", pos.x, Screen.height - pos.y);
        }

        /// <summary>Moves the mouse to the centre of a canvas pixel.</summary>
        protected static string On(int x, int y)
        {
            return Gui(Editor.CanvasPanel.GetGUIPosForPixelPos(new IntVector2(x, y)));
        }

        /// <summary>Presses the button on the first pixel, moves through the others and releases it.</summary>
        protected void Drag(string button, params (int x, int y)[] pixels)
        {
            Run(On(pixels[0].x, pixels[0].y), "down " + button, "frame 2");
            foreach ((int x, int y) in pixels.Skip(1))
            {
                Run(On(x, y), "frame");
            }
            Run("up " + button, "frame");
        }

        protected static Color32 Pixel(int x, int y)
        {
            return Editor.CurrentLayerData.Pixels[y * Anim.Width + x];
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(_oldDirectory);
            Directory.Delete(Dir, true);
        }
    }
}
