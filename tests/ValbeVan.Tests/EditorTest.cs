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
        protected static readonly Color32 White = new Color32(255, 255, 255, 255);
        protected static readonly Color32 Blue = new Color32(0, 0, 255, 255);
        protected static readonly Color32 Clear = new Color32(0, 0, 0, 0);

        /// <summary>
        /// Saved before the constructor changes the current directory, so Dispose can go back to
        /// it.
        /// </summary>
        private readonly string _oldDirectory = Directory.GetCurrentDirectory();
        /// <summary>
        /// Each test gets its own folder under the temp path, and every relative file name in the
        /// tests lands in it.
        /// </summary>
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "valbevan-" + Guid.NewGuid().ToString("N"));
        private ScriptPlayer _player = new ScriptPlayer();

        protected EditorTest()
        {
            Directory.CreateDirectory(Dir);
            // From here on, relative paths such as "a.json" resolve inside Dir.
            Directory.SetCurrentDirectory(Dir);
            PlayerLoop.Reset();
            UniFileBrowser.use = new UniFileBrowser();
        }

        protected static Editor Editor => Editor.Instance;
        protected static AnimData Anim => Editor.Instance.Anim;

        /// <summary>Runs script lines (an argument may hold several, split by newlines).</summary>
        protected void Run(params string[] lines)
        {
            // Each argument is split at '\n', so Run("a\nb") runs the same two lines as Run("a",
            // "b").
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

        /// <summary>Holds the keys ("LeftControl+Z", or one an argument) for a frame, then releases them last first, a frame each.</summary>
        protected void Press(params string[] keys)
        {
            // Press("LeftControl+Z") and Press("LeftControl", "Z") hold the same two keys.
            string[] held = keys.SelectMany(k => k.Split('+')).ToArray();
            Run(held.Select(k => "down " + k).Append("frame").ToArray());
            // Keys go up in reverse order, each in its own frame, so the modifiers are still held
            // when the last key is released.
            foreach (string key in held.Reverse())
            {
                Run("up " + key, "frame");
            }
        }

        /// <summary>Moves the mouse to a GUI position (y down).</summary>
        protected static string Gui(Vector2 pos)
        {
            // GUI y runs down and the script's mouse y runs up: on a 600 high screen, GUI y 100
            // becomes 500. The invariant culture writes decimals with '.' whatever the machine's
            // locale.
            return string.Format(CultureInfo.InvariantCulture, "mouse {0} {1}", pos.x, Screen.height - pos.y);
        }

        /// <summary>Moves the mouse to the center of a canvas pixel.</summary>
        protected static string On(int x, int y)
        {
            return Gui(Editor.CanvasPanel.GetGUIPosForPixelPos(new IntVector2(x, y)));
        }

        /// <summary>Presses the button on the first pixel, moves through the others and releases it.</summary>
        protected void Drag(string button, params (int x, int y)[] pixels)
        {
            // pixels[0] is read without a check, so an empty pixel list throws.
            Run(On(pixels[0].x, pixels[0].y), "down " + button, "frame 2");
            foreach ((int x, int y) in pixels.Skip(1))
            {
                Run(On(x, y), "frame");
            }
            Run("up " + button, "frame");
        }

        /// <summary>The center of a layer thumbnail of the current page (GUI position).</summary>
        protected static Vector2 LayerThumb(int i)
        {
            // The rect from GetPageLayerRect is offset by the panel's window position to give a
            // screen GUI position.
            return Editor.LayerPanel.WindowRect.position + Editor.LayerPanel.GetPageLayerRect(i).center;
        }

        /// <summary>A right-click at the GUI position, with the modifier key held if given.</summary>
        protected void RightClick(Vector2 pos, string modifier = null)
        {
            Run(Gui(pos));
            // The modifier goes down before the click and comes up after it, in a frame of its
            // own.
            if (modifier != null) Run("down " + modifier);
            Run("down Mouse1", "frame", "up Mouse1", "frame");
            if (modifier != null) Run("up " + modifier, "frame");
        }

        /// <summary>A brush click on the pixel, assigned the next number in assignment mode when assign is set.</summary>
        protected void Paint(int x, int y, bool assign = false)
        {
            Drag("Mouse0", (x, y));
            if (assign)
            {
                // Tab turns assignment mode on before the second click and off after it.
                Press("Tab");
                Drag("Mouse0", (x, y));
                Press("Tab");
            }
        }

        /// <summary>Types the text into a menu text field and confirms it with Return.</summary>
        protected void Field(string name, string text)
        {
            Run("click " + name, "frame", "type " + text, "frame", "down Return", "frame", "up Return", "frame");
        }

        /// <summary>The animation (size, frames, every layer's pixels and assignments), current frame and layer,
        /// hidden layers and selection.</summary>
        protected static string State()
        {
            SelectionHandler selection = Editor.SelectionHandler;
            // Hidden layers and assignments are sorted, so set and dictionary order never changes
            // the string. A pixel with zero alpha is written as "." whatever its RGB, so such
            // pixels compare equal.
            return $"{Anim.Width}x{Anim.Height} {Anim.NumFrames}x{Anim.NumLayers} at {Editor.CurrentFrameNum}/{Editor.CurrentLayerNum}"
                   + " hidden " + string.Join(",", Editor.LayerPanel.HiddenLayers.OrderBy(l => l))
                   + " selection " + selection.IsSelectionActive + string.Concat(selection.SelectionRects.Select(r => $" {r.xMin},{r.yMin},{r.width},{r.height}"))
                   + string.Concat(Anim.Frames.Select(f => "\nframe " + f.Time + string.Concat(f.Layers.Select(l => "\n"
                       + string.Concat(l.Pixels.Select(c => c.a > 0 ? $"{c.r:x2}{c.g:x2}{c.b:x2}{c.a:x2} " : ". "))
                       + string.Join(",", l.PixelAssignments.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value.pixelDataIndex))))));
        }

        /// <summary>Undo and redo, twice, give back the state before and after the input.</summary>
        protected void AssertUndoRedo(Action input)
        {
            string before = State();
            input();
            string after = State();
            // If the input changed nothing, the undo and redo checks below would pass without
            // testing anything.
            Assert.NotEqual(before, after);
            // The second round checks that an undo can follow a redo, and a redo an undo, more
            // than once.
            for (int i = 0; i < 2; i++)
            {
                Press("LeftControl+Z");
                Assert.Equal(before, State());
                Press("LeftControl+LeftShift+Z");
                Assert.Equal(after, State());
            }
        }

        protected static Color32 Pixel(int x, int y)
        {
            // Pixels are stored row by row: on a 16 wide canvas, (2, 3) is at index 3 * 16 + 2 =
            // 50.
            return Editor.CurrentLayerData.Pixels[y * Anim.Width + x];
        }

        public void Dispose()
        {
            // The test leaves the folder before deleting it, with its contents.
            Directory.SetCurrentDirectory(_oldDirectory);
            Directory.Delete(Dir, true);
        }
    }
}
