using System.Collections.Generic;
using UnityEngine;

namespace ValbeVan
{
    /// <summary>
    /// Crops or pads every frame and layer to a new size; pixels keep their (x, y) from the bottom left corner.
    /// </summary>
    public class SetCanvasDimensionsCommand : Command
    {
        private readonly int _oldWidth;
        private readonly int _oldHeight;
        private readonly int _newWidth;
        private readonly int _newHeight;

        private readonly List<FrameData> _oldFrameDatas;
        private readonly List<FrameData> _newFrameDatas = new List<FrameData>();

        private readonly bool _hadOldSelection;
        private readonly List<IntRect> _oldSelectionRects;

        public SetCanvasDimensionsCommand(int width, int height)
        {
            _oldWidth = Editor.Anim.Width;
            _oldHeight = Editor.Anim.Height;
            // The requested size is clamped. A request outside the limits can therefore end up
            // equal to the current size and be cancelled in Begin.
            _newWidth = Mathf.Clamp(width, CanvasPanel.MIN_WIDTH, CanvasPanel.MAX_WIDTH);
            _newHeight = Mathf.Clamp(height, CanvasPanel.MIN_HEIGHT, CanvasPanel.MAX_HEIGHT);
            // The old frames are kept for Undo. Begin edits layers only on the copies made with
            // new FrameData(oldFrameData).
            _oldFrameDatas = new List<FrameData>(Editor.Anim.Frames);
            _hadOldSelection = Editor.SelectionHandler.IsSelectionActive;
            _oldSelectionRects = new List<IntRect>(Editor.SelectionHandler.SelectionRects);
            CommandType = CommandType.SetCanvasDimensions;
        }

        public override void Begin()
        {
            // Nothing is recorded when the clamped size equals the current size.
            if (_newWidth == _oldWidth && _newHeight == _oldHeight)
            {
                Cancel();
                return;
            }
            foreach (FrameData oldFrameData in _oldFrameDatas)
            {
                FrameData frameData = new FrameData(oldFrameData);
                foreach (LayerData layer in frameData.Layers)
                {
                    // New pixels stay default, which is Color.clear.
                    Color32[] pixels = new Color32[_newWidth * _newHeight];
                    // Only the overlap of the old and new sizes is copied, row-major with y from
                    // the bottom. Example, 4x4 to 2x3: pixel (1,2) moves from index 2*4+1=9 to
                    // 2*2+1=5.
                    for (int y = 0; y < Mathf.Min(_oldHeight, _newHeight); y++)
                    {
                        for (int x = 0; x < Mathf.Min(_oldWidth, _newWidth); x++)
                        {
                            pixels[y * _newWidth + x] = layer.Pixels[y * _oldWidth + x];
                        }
                    }
                    Dictionary<int, PixelAssignmentData> assignments = new Dictionary<int, PixelAssignmentData>();
                    foreach (KeyValuePair<int, PixelAssignmentData> kvp in layer.PixelAssignments)
                    {
                        // Assignment keys use the same row-major index as Pixels. They are
                        // re-keyed to the new width, and keys that fall outside the new size are
                        // dropped.
                        int x = kvp.Key % _oldWidth;
                        int y = kvp.Key / _oldWidth;
                        if (x < _newWidth && y < _newHeight)
                        {
                            assignments.Add(y * _newWidth + x, kvp.Value);
                        }
                    }
                    layer.Pixels = pixels;
                    layer.PixelAssignments = assignments;
                }
                _newFrameDatas.Add(frameData);
            }
            // Begin applies the change through Redo, so the first run and every redo take the same
            // path.
            Redo();
            Finish();
        }

        private void SetFrames(List<FrameData> frameDatas, int width, int height)
        {
            // Frames are replaced by index. The frame count must still match the snapshot taken in
            // the constructor.
            for (int i = 0; i < frameDatas.Count; i++)
            {
                Editor.Anim.Frames[i] = frameDatas[i];
            }
            Editor.Anim.Width = width;
            Editor.Anim.Height = height;
            Editor.RefreshAll = true;
        }

        public override void Undo()
        {
            SetFrames(_oldFrameDatas, _oldWidth, _oldHeight);
            Editor.SelectionHandler.SelectionRects = new List<IntRect>(_oldSelectionRects);
            Editor.SelectionHandler.IsSelectionActive = _hadOldSelection;
        }

        public override void Redo()
        {
            SetFrames(_newFrameDatas, _newWidth, _newHeight);
            // The selection is dropped on resize. Undo brings back the snapshot.
            Editor.SelectionHandler.SelectionRects = new List<IntRect>();
            Editor.SelectionHandler.IsSelectionActive = false;
        }

        public override string ToString()
        {
            return "SetCanvasDimensionsCommand (" + _oldWidth + "x" + _oldHeight + "->" + _newWidth + "x" + _newHeight + ")";
        }
    }
}
