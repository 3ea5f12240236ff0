/*
 * Plain editor state that handlers and panels read in LoadSettings and fill in SaveSettings or
 * AssignDefaultSettings; it holds no logic. Panel placement sits in PanelLayoutData; SwatchPanel,
 * for one, writes SwatchPosX, SwatchPosY and SwatchScale there.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValbeVan
{
    /// <summary>
    /// Settings of the handlers and panels, saved with the animation.
    /// </summary>
    public class EditorSettingsData
    {
        /// <summary>
        /// The colors of swatch A and swatch B; SwatchPanel swaps the two on its hotkey.
        /// </summary>
        public Color32 CurrentColor;
        public Color32 AltColor;
        public LoopMode LoopMode;
        public bool IsRotated;
        public bool IsCanvasLightMode;
        public bool ShowGridNormal;
        public bool ShowGridAssignment;
        public int CurrentFrameNum;
        public int CurrentLayerNum;
        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        public List<int> HiddenLayers = new List<int>();
        public bool MirrorX;
        public bool MirrorY;
        public bool MirrorDiamondX;
        public bool MirrorDiamondY;
        public ToolMode CurrentToolMode;
        public bool PixelPerfectBrush;
        public bool PixelPerfectEraser;
        public bool RotationMirroring;
        public int ColorPickerColorIndex;
        public int ColorPickerHueIndex;
        public string CurrentDirectoryPath;
        /// <summary>
        /// Created together with the settings, so panels can write their fields into it at once.
        /// </summary>
        public PanelLayoutData PanelLayoutData = new PanelLayoutData();
    }

    /// <summary>
    /// Positions, scales and grid sizes of the panels.
    /// </summary>
    public class PanelLayoutData
    {
        public float CanvasPosX;
        public float CanvasPosY;
        public float CanvasScale;
        public float FramePosX;
        public float FramePosY;
        public float FrameScale;
        public int FrameNumRows;
        public int FrameNumColumns;
        public float LayerPosX;
        public float LayerPosY;
        public float LayerScale;
        public int NumLayersPerPage;
        public float ColorPickerPosX;
        public float ColorPickerPosY;
        public float ColorPickerScale;
        public int ColorPickerNumRows;
        public int ColorPickerNumColumns;
        public float SwatchPosX;
        public float SwatchPosY;
        public float SwatchScale;
    }
}
