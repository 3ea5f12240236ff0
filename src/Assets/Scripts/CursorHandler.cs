/*
 * Sets the mouse cursor from the current tool mode. StartInit loads the cursor textures from
 * Resources. FinishInit then applies the cursor for the menu panel's current tool, so StartInit
 * must run first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValbeVan
{
    public class CursorHandler : IHandler
    {
        /// <summary>
        /// One entry per supported tool. The brush maps to null, which Cursor.SetCursor treats as
        /// the default system cursor.
        /// </summary>
        private readonly Dictionary<ToolMode, Texture2D> _textures = new Dictionary<ToolMode, Texture2D>();
        
        public Editor Editor => Editor.Instance;
        
        public void Setup()
        {
            
        }
        
        public void StartInit()
        {
            // Cleared first so that a repeated StartInit does not hit duplicate keys in
            // Dictionary.Add.
            _textures.Clear();
            _textures.Add(ToolMode.Brush, null);
            _textures.Add(ToolMode.Eraser, Resources.Load<Texture2D>("Cursor/erase"));
            _textures.Add(ToolMode.Fill, Resources.Load<Texture2D>("Cursor/fill"));
            
            _textures[ToolMode.Fill].SetPixel(0, 0, Color.red);
            _textures[ToolMode.Fill].Apply();
        }

        public void FinishInit()
        {
            SetCursor(Editor.MenuPanel.CurrentToolMode);
        }

        public void OnUpdate(float dt)
        {
            
        }

        public void SetCursor(ToolMode toolMode)
        {
            // Tool modes not listed here leave the cursor unchanged. The hotspot (0,13) is the
            // texture pixel that lines up with the mouse position for the eraser and fill cursors.
            if (toolMode == ToolMode.Brush)
            {
                Cursor.SetCursor(_textures[toolMode], Vector2.zero, CursorMode.Auto);
            }
            else if (toolMode == ToolMode.Eraser)
            {
                Cursor.SetCursor(_textures[toolMode], new Vector2(0f, 13f), CursorMode.Auto);
            }
            else if (toolMode == ToolMode.Fill)
            {
                Cursor.SetCursor(_textures[toolMode], new Vector2(0f, 13f), CursorMode.Auto);
            }
        }

        public void LoadSettings(EditorSettingsData settings) { }
        
        public void SaveSettings(EditorSettingsData settings) { }

        public void AssignDefaultSettings(EditorSettingsData settings) { }

        public void FrameContentsChanged(int frameNum) { }

        public void FrameNumChanged(int newFrameNum) { }

        public void LayerContentsChanged(int layerNum) { }

        public void LayerNumChanged(int layerNum) { }

        public void Refresh() { }
    }
}
