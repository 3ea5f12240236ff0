/*
 * Exercises saving, loading, importing and exporting through the menu. A button click opens a file
 * window, the script's file line answers it, and the written file is read back from the test's own
 * temporary directory. JSON exports are parsed with Newtonsoft.Json, either into the editor's
 * import types or as raw tokens, and PNG exports are decoded into textures with
 * Texture2D.LoadImage. Each test runs a first frame before its input, and most paint single pixels
 * and assign them before checking names, sizes, frame times, loop mode, assignments and colours in
 * the result.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace ValbeVan.Tests
{
    public class FileTests : EditorTest
    {
        /// <summary>Clicks a menu button and answers its file window.</summary>
        private void Menu(string button, string path)
        {
            // The click gets a frame of its own, so the file window is open before the file line
            // answers it.
            Run("click " + button, "frame", "file " + path, "frame");
        }

        /// <summary>Clicks each pixel with the current tool.</summary>
        private void Paint(params (int x, int y)[] pixels)
        {
            // Each pixel is a separate click, so it becomes its own stroke rather than part of one
            // dragged line.
            foreach ((int x, int y) pixel in pixels)
            {
                Drag("Mouse0", pixel);
            }
        }

        /// <summary>Ctrl+F in assignment mode: opaque pixels get 0, 1, ... in grid order.</summary>
        private void AssignAll()
        {
            Press("Tab");
            Press("LeftControl", "F");
            Press("Tab");
        }

        private static Texture2D Png(string path)
        {
            // The 2 by 2 size is only a starting point: LoadImage replaces both the size and the
            // pixels with those of the decoded PNG.
            Texture2D texture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
            texture.LoadImage(File.ReadAllBytes(path));
            return texture;
        }

        [Fact] // job 41
        public void SavWritesJsonWithExtensionAddedAndLodLoadsItBack()
        {
            Run("frame");
            Paint((2, 3));
            // The white pixel at (2,3) is the only opaque pixel at this point, so it gets
            // assignment 0.
            AssignAll();
            // Shift+W adds a second layer. After X swaps the colours, the Blue pixel at (4,4)
            // lands on that layer.
            Press("LeftShift", "W");
            Press("X");
            Paint((4, 4));
            // Shift+Space adds a second frame, and its time is then set to 0.5.
            Press("LeftShift", "Space");
            Field("CURRENT_FRAME_TIME", "0.5");
            Run("click LOOP_MODE", "frame", "click BG_COLOR", "frame");
            // a.json already ends in .json and is written as given. anim gets the extension added
            // and becomes anim.json, the file loaded below.
            Menu("EXPORT_ANIM", "a.json");
            Menu("EXPORT_ANIM", "anim");
            Assert.Equal((true, false), (File.Exists("a.json"), File.Exists("a.json.json")));
            // Restarts into a new scene in the same folder with U held before its first frame. The
            // new scene holds a one-frame animation.
            Restart("down U");
            Run("up U", "frame");
            Assert.Equal(1, Anim.NumFrames);
            Press("LeftControl", "LeftShift", "Backspace");

            Menu("IMPORT_ANIM", "anim.json");
            Press("LeftControl", "Z"); // the NEW before the load is not undone into it

            Assert.Equal((2, 2), (Anim.NumFrames, Anim.NumLayers));
            Assert.All(Anim.Frames, f => Assert.Equal(2, f.Layers.Count));
            Assert.Equal(White, Anim.Frames[0].Layers[0].Pixels[3 * 16 + 2]);
            Assert.Equal(Blue, Anim.Frames[0].Layers[1].Pixels[4 * 16 + 4]);
            var assignment = Assert.Single(Anim.Frames[0].Layers[0].PixelAssignments);
            // The assignment comes back under key 3 * 16 + 2 = 50 with index 0.
            Assert.Equal((3 * 16 + 2, 0), (assignment.Key, assignment.Value.pixelDataIndex));
            // The second frame keeps the 0.5 seconds set before the save.
            Assert.Equal(0.5f, Anim.Frames[1].Time);
            Assert.Equal(LoopMode.PlayOnce, Anim.Settings.LoopMode);
            Assert.True(Anim.Settings.IsCanvasLightMode);
            // The current and alt colours come back swapped, as X left them.
            Assert.Equal((Blue, White), (Anim.Settings.CurrentColor, Anim.Settings.AltColor));
        }

        [Fact] // job 42
        public void SrcExportsGridSizeAndAssignedPixelsOnly()
        {
            Run("frame");
            // Widens the canvas to 20 while the height stays at 16.
            Field("WIDTH", "20");
            Paint((1, 1), (2, 1));
            // Paints two pixels but assigns only (1,1), by clicking it once in assignment mode.
            Press("Tab");
            Paint((1, 1));
            Press("Tab");

            Menu("EXPORT_LANNOREL_SOURCE", "src");

            var source = JsonConvert.DeserializeObject<LannorelSourceImportData>(File.ReadAllText("src.json"));
            Assert.Equal(20, source.GridWidth);
            Assert.Equal(16, source.GridHeight);
            // Only the assigned pixel is exported; (2,1) has a colour but no assignment.
            LannorelPixelImportData pixel = Assert.Single(source.pixelDataList);
            Assert.Equal(White, pixel.color32);
            // An assigned pixel with no weight set is exported with weight 1.
            Assert.Equal(1f, pixel.hpWeight);
        }

        [Fact] // job 43
        public void AnmExportsNameLoopModeFrameTimesAndLinksToAssignedNeighbours()
        {
            Run("frame");
            // On the 16-wide canvas the keys are 5 * 16 + 5 = 85, 86, 88 and 6 * 16 + 7 = 103, and
            // AssignAll numbers them 0 to 3 in that order.
            Paint((5, 5), (6, 5), (8, 5), (7, 6));
            AssignAll();
            // Adds a second frame, which has no assignments, and sets its time to 0.5.
            Press("LeftShift", "Space");
            Field("CURRENT_FRAME_TIME", "0.5");
            Run("click LOOP_MODE", "frame");

            Menu("EXPORT_LANNOREL_ANIM", "anm");

            var anim = JsonConvert.DeserializeObject<LannorelAnimData>(File.ReadAllText("anm.json"));
            Assert.Equal("NAME", anim.Name);
            Assert.Equal(LoopMode.PlayOnce, anim.LoopMode);
            // The first frame keeps a time of 0.1.
            Assert.Equal(new[] { 0.1f, 0.5f }, anim.Frames.Select(f => f.Time));
            Assert.Empty(anim.Frames[1].PixelAssignments);
            var assignments = anim.Frames[0].PixelAssignments;
            Assert.Equal(new[] { 85, 86, 88, 103 }, assignments.Keys.OrderBy(k => k));
            Assert.Equal(new[] { 0, 1, 2, 3 }, new[] { 85, 86, 88, 103 }.Select(k => assignments[k].pixelDataIndex));
            // Links list the indices of assigned pixels among the eight neighbours, diagonals
            // included. For example, (6,5) touches (5,5) directly and (7,6) diagonally, giving 0
            // and 3, while (8,5) touches only (7,6).
            Assert.Equal(new[] { 1 }, assignments[85].links);
            Assert.Equal(new[] { 0, 3 }, assignments[86].links);
            Assert.Equal(new[] { 3 }, assignments[88].links);
            Assert.Equal(new[] { 1, 2 }, assignments[103].links);
        }

        [Fact] // job 44
        public void ShtWritesFramesFromTopLeftAndCtrlAltRightClickWritesCurrentFrame()
        {
            Run("frame");
            // Frame 0 gets (0,0) and the frame added next gets (15,15).
            Paint((0, 0));
            Press("LeftShift", "Space");
            Paint((15, 15));

            // This export needs no file line and writes a PNG named after the animation.
            Run("click EXPORT_SPRITESHEET", "frame");
            Run(Gui(Editor.FramePanel.WindowRect.position + Editor.FramePanel.GetPageFrameRect(1).center));
            // Ctrl+Alt+right click on the second frame's thumbnail writes that frame alone as
            // NAME_1.png.
            Press("LeftControl", "LeftAlt", "Mouse1");

            Texture2D sheet = Png("NAME.png");
            // Two 16 by 16 frames give a 32 by 32 sheet.
            Assert.Equal((32, 32), (sheet.width, sheet.height));
            // Texture rows count up from the bottom. So (0,16) is frame 0's canvas pixel (0,0) in
            // the top-left cell, and (31,31) is frame 1's (15,15) in the top-right cell; the
            // bottom row of cells stays empty.
            Assert.Equal(White, (Color32)sheet.GetPixel(0, 16));
            Assert.Equal(White, (Color32)sheet.GetPixel(31, 31));
            Assert.Equal(0, ((Color32)sheet.GetPixel(0, 0)).a);
            Texture2D frame = Png("NAME_1.png");
            Assert.Equal((16, 16), (frame.width, frame.height));
            // In the single-frame PNG, canvas (15,15) sits at texture (15,15).
            Assert.Equal(White, (Color32)frame.GetPixel(15, 15));
            Assert.Equal(0, ((Color32)frame.GetPixel(0, 0)).a);
            // Writing the frame PNG leaves the frame count at 2.
            Assert.Equal(2, Anim.NumFrames);
        }

        [Fact] // job 45
        public void ImpImportsPngAsOneFrameAnimationOfItsSize()
        {
            Run("frame");
            // Adds a frame and a layer first, so the import has to replace them with its single
            // frame and layer.
            Press("LeftShift", "Space");
            Press("LeftShift", "W");
            // Blue goes at index 0 and White at index 14, the last of 5 * 3 pixels; the layer must
            // hold the same array in the same order.
            Color32[] pixels = new Color32[15];
            pixels[0] = Blue;
            pixels[14] = White;
            Texture2D texture = new Texture2D(5, 3, TextureFormat.ARGB32, false);
            texture.SetPixels32(pixels);
            File.WriteAllBytes("in.png", texture.EncodeToPNG());

            Menu("IMPORT_PNG", "in.png");

            Assert.Equal((5, 3, 1, 1), (Anim.Width, Anim.Height, Anim.NumFrames, Anim.NumLayers));
            Assert.Equal(pixels, Anim.Frames[0].Layers[0].Pixels);
            AnimData imported = Anim;
            File.WriteAllText("not.png", "not an image");
            // A file that does not decode as a PNG leaves the very same animation object in place.
            Menu("IMPORT_PNG", "not.png");
            Assert.Same(imported, Anim);
        }

        [Fact] // job 46
        public void NameFieldRenamesAnimationUsedByExports()
        {
            // The name is typed into its field without Return, and the next export already uses
            // it.
            Run("frame", "click ANIM_NAME", "frame", "type hero", "frame");
            Run("click EXPORT_SPRITESHEET", "frame");

            Assert.Equal("hero", Anim.Name);
            Assert.True(File.Exists("hero.png"));
        }

        private static LannorelPixelImportData Source(Color32 color, float weight, PixelType type = PixelType.Normal,
            bool anchor = false)
        {
            // Fills in an expected export entry, with Normal type and no anchor unless these are
            // given.
            return new LannorelPixelImportData { color32 = color, hpWeight = weight, type = type, isAnchor = anchor };
        }

        /// <summary>Sets the weight with the number keys and clicks the pixel in weight mode.</summary>
        private void Weight(int x, params string[] digits)
        {
            // Digits are pressed in order, so "Alpha5", "Alpha0" enters 5 and then 0, which the
            // expected list below shows as weight 0.5.
            foreach (string digit in digits)
            {
                Press(digit);
            }
            Paint((x, 0));
            Run("frame 30");
        }

        [Fact]
        public void SourceCompressionReadBackGivesExportedPixelsWithSharedTypesAndWeightKinds()
        {
            Run("frame");
            // Row 0 gets White at x 0 to 4 and at 7, and Blue at 5 and 6; AssignAll numbers these
            // pixels 0 to 7 by x.
            Paint((0, 0), (1, 0), (2, 0), (3, 0), (4, 0), (7, 0));
            Press("X");
            Paint((5, 0), (6, 0));
            AssignAll();
            // The first BackQuote enters weight mode and the second press leaves it.
            Press("BackQuote");
            // As the expected list below shows, digit 0 makes pixel 1 an anchor, 1 makes pixel 2
            // Explosive with weight 0.01, and 2 makes pixel 3 Invulnerable with weight 0.02.
            Weight(1, "Alpha0");
            Weight(2, "Alpha1");
            Weight(3, "Alpha2");
            Weight(4, "Alpha5", "Alpha0");
            Press("BackQuote");

            Menu("EXPORT_LANNOREL_SOURCE", "src");

            string json = File.ReadAllText("src.json");
            JToken compressed = JObject.Parse(json)["compressed"];
            // There are six distinct kinds: White at weight 1, the anchor, the Explosive, the
            // Invulnerable, White at 0.5 and Blue at 1.
            Assert.Equal(6, compressed["types"].Count());
            // Pixels 5 and 6 share the Blue kind 5, and pixel 7 shares kind 0 with pixel 0, so the
            // indices repeat.
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 5, 0 }, compressed["indices"].ToObject<int[]>());
            // Deserializing the same file must give one entry per pixel again, with each kind
            // expanded.
            Assert.Equal(new[]
            {
                Source(White, 1f), Source(White, 1f, anchor: true), Source(White, 0.01f, PixelType.Explosive),
                Source(White, 0.02f, PixelType.Invulnerable), Source(White, 0.5f), Source(Blue, 1f), Source(Blue, 1f),
                Source(White, 1f)
            }, JsonConvert.DeserializeObject<LannorelSourceImportData>(json).pixelDataList);
        }

        [Fact]
        public void SpritesheetReadBackByImpGivesSamePixelsRightWayUp()
        {
            Run("frame");
            // Frame 0 gets three White pixels, frame 1 gets one at (3,15), and frame 2 gets one
            // Blue pixel at (15,1) after X.
            Paint((0, 0), (1, 0), (0, 2));
            Press("LeftShift", "Space");
            Paint((3, 15));
            Press("LeftShift", "Space");
            Press("X");
            Paint((15, 1));
            // Copies each frame's pixels before the import replaces the animation.
            Color32[][] frames = Anim.Frames.Select(f => (Color32[])f.Layers[0].Pixels.Clone()).ToArray();

            Run("click EXPORT_SPRITESHEET", "frame");
            Press("D");
            // The sheet is imported as a one-frame 32 by 32 animation.
            Menu("IMPORT_PNG", "NAME.png");

            // Frames 0 1 on the top row, 2 at the bottom left, the last cell empty.
            Color32[] expected = new Color32[32 * 32];
            for (int i = 0; i < expected.Length; i++)
            {
                // Texture rows from y = 16 up hold the first row of cells, frames 0 and 1, and x /
                // 16 picks the cell. For frame 2's (15,1), x = 15 and y = 1 give frameNum (1 - 0)
                // * 2 + 0 = 2 and a cell index of 1 * 16 + 15 = 31, the same position in that
                // frame.
                int x = i % 32, y = i / 32, frameNum = (1 - y / 16) * 2 + x / 16;
                // frameNum 3 has no frame, so it expects the default Color32.
                expected[i] = frameNum < 3 ? frames[frameNum][y % 16 * 16 + x % 16] : new Color32();
            }
            Assert.Equal((32, 32, 1), (Anim.Width, Anim.Height, Anim.NumFrames));
            Assert.Equal(expected, Editor.CurrentLayerData.Pixels);
        }

        [Fact]
        public void LodOfFileThatIsNotJsonLeavesAnimationAsItWas()
        {
            Run("frame");
            Paint((2, 3));
            AnimData before = Anim;
            File.WriteAllText("bad.json", "this is not json");

            Menu("IMPORT_ANIM", "bad.json");

            // A file that fails to parse leaves the same animation object and its pixels in place.
            Assert.Same(before, Anim);
            Assert.Equal(White, Pixel(2, 3));
            // File browsing has ended even though the load failed.
            Assert.False(Editor.JsonHandler.IsBrowsingFiles);
        }
    }
}
