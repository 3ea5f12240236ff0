/*
 * Shows the animation's frames as a paged grid of NumRows × NumColumns thumbnails and handles
 * frame-level editing. The visible page is derived from CurrentFrameNum on every GUI pass, so
 * selecting a frame also pages to it. Each thumbnail is a cached texture built by flattening the
 * frame's visible layers, held in _frameStyles by frame number. Refresh rebuilds all of them and
 * FrameContentsChanged updates one. Mouse and hotkey input is turned into editor commands, while
 * AddFrame, AddBlankFrame and RemoveFrame edit the frame list directly, keep NumFrames and
 * CurrentFrameNum consistent, and set RefreshAll so textures are rebuilt.
 */
using System.Collections.Generic;

using UnityEngine;
using System.Linq;
using System;

namespace ValbeVan
{
    public class FramePanel : Panel
    {
        public int MIN_ROWS = 1;
        public int MIN_COLUMNS = 1;

        /// <summary>
        /// One style per animation frame, indexed by frame number; each owns its background
        /// texture, which Refresh destroys before rebuilding.
        /// </summary>
        private readonly List<GUIStyle> _frameStyles = new List<GUIStyle>();

        /// <summary>
        /// Repeat timer for held prev/next keys: counts down from the current frame's Time for
        /// previous, and up toward it for next.
        /// </summary>
        private float _frameTimer;
        
        /// <summary>
        /// Extra pause after a single prev/next press before holding starts auto-repeating.
        /// </summary>
        private const float FRAME_SWITCH_HOLD_DELAY = 0.1f;

        public int CurrentFrameNum { get; set; }

        /// <summary>
        /// Both are recomputed in Window from CurrentFrameNum, so they reflect the last GUI pass
        /// and are read by HandleMouseInput on the next update.
        /// </summary>
        public int CurrentFramePageNum { get; private set; }
        public int StartingFrameNum { get; private set; }

        public int NumRows { get; set; }
        public int NumColumns { get; set; }
        public int NumFramesPerPage
        {
            get
            {
                return NumRows * NumColumns;
            }
        }
        
        /// <summary>
        /// -1 when the mouse is over no existing frame; reset at the start of every
        /// HandleMouseInput.
        /// </summary>
        public int HoveredActualFrameNum { get; set; }

        public int GetActualFrameNum(int pageFrameNum)
        {
            return StartingFrameNum + pageFrameNum;
        }

        public override void Setup()
        {
            base.Setup();

            ZoomSpeed = 200f; // Adjust this for window scaling speed
            MinScale = 100f;    // Minimum Scale (AKA size) for the window
            BorderSize = 10f;    // Border size between frames
            _windowID = 2;
        }

        public override void StartInit()
        {
            base.StartInit();
            
        }

        public override void FinishInit()
        {
            base.FinishInit();
        }

        protected override void Window(int windowID)
        {
            if (!Initialized)
            {
                return;
            }

            GUI.BeginGroup(new Rect(Vector2.zero, WindowRect.size));

            // Page is the frame number divided by frames per page. With 5 per page and
            // CurrentFrameNum 7, page 1 starts at frame 5 and shows frames 5..9.
            CurrentFramePageNum = Mathf.FloorToInt((float)CurrentFrameNum / NumFramesPerPage);
            StartingFrameNum = CurrentFramePageNum * NumFramesPerPage;

            for (int pageFrameNum = 0; pageFrameNum < NumFramesPerPage; pageFrameNum++)
            {
                Rect rect = GetPageFrameRect(pageFrameNum);
                GUI.Box(rect, string.Empty, STYLE_EMPTY);

                int actualFrameNum = GetActualFrameNum(pageFrameNum);
                // Slots beyond the cached styles keep only the empty box, so the last page can be
                // partly filled; _frameStyles must be rebuilt whenever the frame count changes.
                if (actualFrameNum < _frameStyles.Count)
                {
                    if (actualFrameNum == CurrentFrameNum)
                    {
                        GUI.Box(GetPageHighlightRect(pageFrameNum), string.Empty, STYLE_SELECTED);
                    }
                    
                    Rect frameRect = GetPageFrameRect(pageFrameNum);
                    if(Editor.Anim.Settings.IsRotated)
                    {
                        // When rotated, the thumbnail is shrunk by 16% of the slot width so the
                        // 45° diamond stays within its slot.
                        frameRect = frameRect.AdjustSize(new Vector2(-1, -1) * rect.width * 0.16f);
                    }
                    if(Editor.Anim.Settings.IsRotated)
                    {
                        // Rotation is applied around the slot center and affects only DrawFrame;
                        // the matrix is reset to identity right after so the labels are drawn
                        // unrotated.
                        GUIUtility.RotateAroundPivot(45f, rect.center);
                    }
                    DrawFrame(frameRect, actualFrameNum);
                    GUI.matrix = Matrix4x4.identity;

                    // Draw Frame Num in top corner
                    Rect labelRect = new Rect(rect.position + new Vector2(3f, 1f), rect.size);
                    // Each label is drawn twice, first with the background style offset by one
                    // pixel, then in the foreground style on top, giving a drop-shadow look.
                    GUI.Label(labelRect, actualFrameNum.ToString(), STYLE_NUMBER_LABEL_BACKGROUND);
                    labelRect = new Rect(rect.position + new Vector2(2f, 0f), rect.size);
                    STYLE_NUMBER_LABEL.normal.textColor = Color.white;
                    GUI.Label(labelRect, actualFrameNum.ToString(), STYLE_NUMBER_LABEL);

                    // Draw Pixel Count for Current Layer
                    int numPixelsDrawn = 0;
                    // Counts pixels in the current layer with any nonzero alpha; this is a
                    // per-GUI-pass scan over all NumPixels for every visible frame.
                    Color32[] pixels = Editor.Anim.Frames[actualFrameNum].GetLayerPixels(Editor.CurrentLayerNum);
                    for (int pixelInd = 0; pixelInd < pixels.Length; pixelInd++)
                    {
                        if (pixels[pixelInd].a > 0)
                        {
                            numPixelsDrawn++;
                        }
                    }
                    string label = numPixelsDrawn.ToString();
                    Vector2 labelSize = STYLE_NUMBER_LABEL.CalcSize(new GUIContent(label));
                    // Pixel count sits at the bottom-left of the slot; STYLE_NUMBER_LABEL's text
                    // color is set before each use because the style is shared.
                    labelRect = new Rect(rect.position + new Vector2(3f, rect.size.y - labelSize.y), labelSize);
                    GUI.Label(labelRect, label, STYLE_NUMBER_LABEL_BACKGROUND);
                    labelRect = new Rect(labelRect.position + new Vector2(-1f, -1f), labelRect.size);
                    STYLE_NUMBER_LABEL.normal.textColor = new Color(0.7f, 0.7f, 1f, 0.4f);
                    GUI.Label(labelRect, label, STYLE_NUMBER_LABEL);

                    // Draw Num Pixel Assignments Created for Current Layer
                    if(Editor.PixelAssignmentHandler.IsAssignmentModeActive)
                    {
                        // In assignment mode the bottom-right corner shows how many pixel
                        // assignments the frame's current layer holds.
                        label = Editor.Anim.Frames[actualFrameNum].Layers[Editor.CurrentLayerNum].PixelAssignments.Count.ToString();
                        labelSize = STYLE_NUMBER_LABEL.CalcSize(new GUIContent(label));
                        labelRect = new Rect(rect.position + rect.size - labelSize - new Vector2(1f, 0f), labelSize);                        
                        GUI.Label(labelRect, label, STYLE_NUMBER_LABEL_BACKGROUND);
                        labelRect = new Rect(labelRect.position + new Vector2(-1f, -1f), labelRect.size);
                        STYLE_NUMBER_LABEL.normal.textColor = new Color(1f, 1f, 1f, 0.4f);
                        GUI.Label(labelRect, label, STYLE_NUMBER_LABEL);
                    }

                }
            }

            GUI.EndGroup();
        }

        private void DrawFrame(Rect frameRect, int actualFrameNum)
        {
            // The repeat button under the thumbnail clears the panel's IsBeingDragged flag while
            // pressed.
            if (GUI.RepeatButton(frameRect, string.Empty, STYLE_GRID))
            {
                IsBeingDragged = false;
            }
            GUI.Box(frameRect, string.Empty, _frameStyles[actualFrameNum]);
            // Frames other than the current and hovered one get a dimming overlay.
            if (actualFrameNum != CurrentFrameNum && actualFrameNum != HoveredActualFrameNum)
            {
                GUI.Box(frameRect, string.Empty, STYLE_DIMMED);
            }
        }

        public override void OnUpdate(float dt)
        {
            base.OnUpdate(dt);


            if (Editor.IsDraggingPanel() || Editor.IsResizingPanel())
            {
                return;
            }

            HandleMouseInput();
            HandleKeyboardInput(dt);
        }

        private void HandleMouseInput()
        {
            if(Editor.JsonHandler.IsBrowsingFiles || Editor.IsEditingPixels)
            {
                return;
            }

            // Hover is recomputed from scratch each update so it clears when the mouse leaves the
            // frames.
            HoveredActualFrameNum = -1;
            for (int i = 0; i < Editor.FramePanel.NumFramesPerPage; i++)
            {
                Rect rect = GetPageFrameRect(i);
                // Slot rects are window-local, so they are offset by the window position before
                // testing the screen-space mouse position.
                if (new Rect(WindowRect.position + rect.position, rect.size).Contains(MousePosGUI))
                {
                    int actualFrameNum = GetActualFrameNum(i);
                    // Empty slots past the last frame can be hovered but do nothing.
                    if (actualFrameNum < Editor.Anim.NumFrames)
                    {
                        HoveredActualFrameNum = actualFrameNum;
                        if (Input.GetMouseButtonDown((int)MouseButton.Right) && HotkeyManager.FramePanelDeleteFrameClick)
                        {
                            Editor.CommandHandler.BeginCommand(new DeleteFrameCommand(actualFrameNum));
                        }
                        else if (actualFrameNum != CurrentFrameNum && Input.GetMouseButton((int)MouseButton.Left))
                        {
                            // The check against CurrentFrameNum avoids issuing a new command every
                            // frame while the button is held over the already-current frame.
                            Editor.CommandHandler.BeginCommand(new SetCurrentFrameNumCommand(actualFrameNum));
                        }
                    }
                    // Slots do not overlap, so the first hit ends the search, including a hit on
                    // an empty slot.
                    break;
                }
            }
        }

        private void HandleKeyboardInput(float dt)
        {
            if(Editor.JsonHandler.IsBrowsingFiles)
            {
                return;
            }

            // Only one hotkey action runs per update because of the else-if chain; every one-shot
            // action pauses playback.
            if (HotkeyManager.FramePanelAddNewBlankFrame)
            {
                Editor.CommandHandler.BeginCommand(new AddBlankFrameCommand());
                if(Editor.AnimationHandler.IsPlaying)
                {
                    Editor.AnimationHandler.Pause();
                }
            }
            else if (HotkeyManager.FramePanelDuplicateFrameBackwards)
            {
                Editor.CommandHandler.BeginCommand(new DuplicateFrameCommand(CurrentFrameNum));
                if (Editor.AnimationHandler.IsPlaying)
                {
                    Editor.AnimationHandler.Pause();
                }
            }
            else if (HotkeyManager.FramePanelDuplicateFrameForwards)
            {
                Editor.CommandHandler.BeginCommand(new DuplicateFrameCommand(CurrentFrameNum + 1));
                if (Editor.AnimationHandler.IsPlaying)
                {
                    Editor.AnimationHandler.Pause();
                }
            }
            else if (HotkeyManager.FramePanelDeleteFrames)
            {
                Editor.CommandHandler.BeginCommand(new DeleteFrameCommand(CurrentFrameNum));
                if (Editor.AnimationHandler.IsPlaying)
                {
                    Editor.AnimationHandler.Pause();
                }
            }
            else if (HotkeyManager.FramePanelPrevFrame)
            {
                GoToPrevFrame();
                // Holding prev waits the current frame's Time plus the delay before the first
                // repeat. With Time 0.1 the first repeat comes 0.2 s after the press.
                _frameTimer = Editor.CurrentFrameData.Time + FRAME_SWITCH_HOLD_DELAY;
                if (Editor.AnimationHandler.IsPlaying)
                {
                    Editor.AnimationHandler.Pause();
                }
            }
            else if (HotkeyManager.FramePanelNextFrame)
            {
                GoToNextFrame();
                // Next uses a count-up timer, so starting at -delay gives the same initial pause
                // as for previous.
                _frameTimer = -FRAME_SWITCH_HOLD_DELAY;
                if (Editor.AnimationHandler.IsPlaying)
                {
                    Editor.AnimationHandler.Pause();
                }
            }
            else if (HotkeyManager.FramePanelPrevFrameHeld && !Editor.AnimationHandler.IsPlaying)
            {
                // Subtracting dt and adding Time back keeps any leftover time, so repeats stay
                // evenly spaced instead of drifting by frame length.
                _frameTimer -= dt;
                if (_frameTimer <= 0)
                {
                    GoToPrevFrame();
                    _frameTimer += Editor.CurrentFrameData.Time;
                }
            }
            else if (HotkeyManager.FramePanelNextFrameHeld && !Editor.AnimationHandler.IsPlaying)
            {
                // Mirror of the previous-frame case: the timer counts up to the current frame's
                // Time, then carries the remainder over.
                _frameTimer += dt;
                if (_frameTimer >= Editor.CurrentFrameData.Time )
                {
                    _frameTimer -= Editor.CurrentFrameData.Time;
                    GoToNextFrame();
                }
            }
        }

        public void GoToPrevFrame()
        {
            if(Editor.Anim.NumFrames == 1)
            {                
                return;
            }
            // Wraps to the last frame from frame 0. With 4 frames, going back from 0 gives 3.
            int newFrameNum = CurrentFrameNum <= 0 ? Editor.Anim.NumFrames - 1 : CurrentFrameNum - 1;
            Editor.CommandHandler.BeginCommand(new SetCurrentFrameNumCommand(newFrameNum));            
        }

        public void GoToNextFrame()
        {
            if (Editor.Anim.NumFrames == 1)
            {
                return;
            }
            // Wraps from the last frame to 0. With 4 frames, going forward from 3 gives 0.
            int newFrameNum = CurrentFrameNum >= Editor.Anim.NumFrames - 1 ? 0 : CurrentFrameNum + 1;
            Editor.CommandHandler.BeginCommand(new SetCurrentFrameNumCommand(newFrameNum));
        }

        public void SetCurrentFrameNum(int frameNum)
        {
            CurrentFrameNum = frameNum;
            // The flag tells the editor that the current frame changed, separately from the full
            // refresh flag used by list edits.
            Editor.CurrentFrameNumChanged = true;
        }

        public void AddFrame(int frameNum, FrameData frameData)
        {
            Editor.Anim.Frames.Insert(frameNum, frameData);
            Editor.Anim.NumFrames++;
            // CurrentFrameNum is not shifted here, unlike AddBlankFrame.
            Editor.RefreshAll = true;
        }

        public void AddBlankFrame(int frameNum)
        {
            Editor.Anim.Frames.Insert(frameNum, new FrameData());
            for (int i = 0; i < Editor.Anim.NumLayers; i++)
            {
                // Adds one layer's data per existing layer so the new frame has the same layer
                // count as the others.
                Editor.LayerPanel.AddNewLayerData(frameNum, 0, Editor.NumPixels);
            }
            Editor.Anim.NumFrames++;
            // Keeps the same frame selected when inserting before it. With current 3, inserting at
            // 2 makes current 4; inserting at 3 leaves current at 3, which is now the new blank
            // frame.
            if (CurrentFrameNum > frameNum)
            {
                CurrentFrameNum++;
            }
            Editor.RefreshAll = true;
        }

        // Removes a frame at a given index- note this does NOT DELETE
        public void RemoveFrame(int frameNum)
        {
            if (Editor.Anim.NumFrames == 1)
            {
                return; // There must be at least one frame
            }

            Editor.Anim.Frames.RemoveAt(frameNum);
            // NumFrames is still the old count here. Removing before the current frame shifts it
            // down; removing the current frame when it was last moves to the new last. With 5
            // frames and current 4, removing 4 gives 3; removing current 2 leaves 2, now the
            // following frame.
            if (frameNum < CurrentFrameNum ||
                (frameNum == CurrentFrameNum && CurrentFrameNum == Editor.Anim.NumFrames - 1))
            {
                if(CurrentFrameNum != 0)
                {
                    CurrentFrameNum--;
                }
            }
            // The count is decremented only after the checks above, which compare against the
            // pre-removal count.
            Editor.Anim.NumFrames--;
            Editor.RefreshAll = true;
        }
        
        public Color32[] GetFlattenedPixels(int frameNum)
        {
            Color32[] retPixels = new Color32[Editor.NumPixels];

            // Start Transparent Black
            for (int i = 0; i < retPixels.Length; i++)
            {
                retPixels[i] = new Color32(0, 0, 0, 0);
            }

            // Cycle thru layers, draw over top of each other if not hidden
            for (int i = 0; i < Editor.Anim.NumLayers; i++)
            {
                // Layers are composited in ascending index order, so higher layers end up on top.
                if (Editor.LayerPanel.IsLayerHidden(i))
                {
                    continue;
                }
                for (int p = 0; p < Editor.NumPixels; p++)
                {
                    Color32 col = Editor.Anim.Frames[frameNum].Layers[i].Pixels[p];
                    // If current pixel layer is NOT transparent, paint it over
                    if (col.a == 255)
                    {
                        // Only fully opaque pixels (alpha 255) overwrite; partially transparent
                        // pixels are left out of the thumbnail entirely.
                        retPixels[p] = col;
                    }
                }
            }

            return retPixels;
        }

        public Vector2 GetFrameSize()
        {
            // Frame size is the window size minus one border per gap, counting both outer edges.
            // With width 450, 5 columns and border 10 it is (450 - 60) / 5 = 78.
            return new Vector2((WindowRect.width - BorderSize * (NumColumns + 1)) / NumColumns, (WindowRect.height - BorderSize * (NumRows + 1)) / NumRows);
        }

        public Rect GetPageFrameRect(int pageFrameNum)
        {
            Vector2 frameSize = GetFrameSize();

            int frameXInd = pageFrameNum % NumColumns;
            int frameYInd = Mathf.FloorToInt((float)pageFrameNum / NumColumns);
            // Slot position is one border plus a whole number of frame-plus-border steps. With
            // frame width 78 and border 10, slot 3 starts at x = 10 + 3 × 88 = 274.
            return new Rect(BorderSize + frameXInd * (frameSize.x + BorderSize),
                            BorderSize + frameYInd * (frameSize.y + BorderSize),                            
                            frameSize.x,
                            frameSize.y);
        }

        public Rect GetPageHighlightRect(int pageFrameNum)
        {
            Vector2 frameSize = GetFrameSize();

            int frameXInd = pageFrameNum % NumColumns;
            int frameYInd = Mathf.FloorToInt((float)pageFrameNum / NumColumns);
            // Same x as the frame rect, but it starts one border higher and is two borders taller,
            // so the highlight extends a border above and below the thumbnail.
            return new Rect(BorderSize + frameXInd * (frameSize.x + BorderSize),
                            frameYInd * (frameSize.y + BorderSize),
                            frameSize.x,
                            frameSize.y + BorderSize * 2);
        }

        protected override void StartResizing()
        {
            // Resizing goes through a command, with the corner that was hovered when resizing
            // began.
            Editor.CommandHandler.BeginCommand(new ResizeFramePanelCommand(_hoveredCorner));
        }

        public override void LoadSettings(EditorSettingsData settings)
        {
            // Clamps the saved scale so the window, sized as AspectRatio × Scale, fits on screen
            // in both directions.
            float maxScale = Mathf.Min(Screen.width / AspectRatio.x, Screen.height / AspectRatio.y);
            Scale = Mathf.Clamp(settings.PanelLayoutData.FrameScale, MinScale, maxScale);
            WindowRect = new Rect(settings.PanelLayoutData.FramePosX, settings.PanelLayoutData.FramePosY, AspectRatio.x * Scale, AspectRatio.y * Scale);

            NumRows = settings.PanelLayoutData.FrameNumRows;
            NumColumns = settings.PanelLayoutData.FrameNumColumns;

            CurrentFrameNum = settings.CurrentFrameNum;
        }

        public override void SaveSettings(EditorSettingsData settings)
        {
            // Scale and Pos
            settings.PanelLayoutData.FramePosX = WindowRect.x;
            settings.PanelLayoutData.FramePosY = WindowRect.y;
            settings.PanelLayoutData.FrameScale = Scale;
            settings.PanelLayoutData.FrameNumRows = NumRows;
            settings.PanelLayoutData.FrameNumColumns = NumColumns;
            settings.CurrentFrameNum = CurrentFrameNum;
        }

        public override void AssignDefaultSettings(EditorSettingsData settings)
        {
            settings.PanelLayoutData.FramePosX = 0;
            settings.PanelLayoutData.FramePosY = 0; // Top left
            settings.PanelLayoutData.FrameScale = 450;
            settings.PanelLayoutData.FrameNumRows = 1;
            settings.PanelLayoutData.FrameNumColumns = 5;

            settings.CurrentFrameNum = 0;
        }        

        public override Vector2 AspectRatio
        {
            get
            {
                // Aspect ratio is built from the thumbnail pixel dimensions only; borders are not
                // included.
                return new Vector2(Editor.Anim.Width * NumColumns, Editor.Anim.Height * NumRows).normalized; // Width, Height
            }
        }

        public override void Refresh()
        {
            // Old textures are destroyed before the list is cleared, so rebuilding does not leak
            // one texture per frame per refresh.
            foreach (GUIStyle oldStyle in _frameStyles) Destroy(oldStyle.normal.background);
            _frameStyles.Clear();
            for (int i = 0; i < Editor.Anim.NumFrames; i++)
            {
                GUIStyle frameStyle = new GUIStyle();
                Texture2D frameTexture = new Texture2D(Editor.Anim.Width, Editor.Anim.Height, TextureFormat.ARGB32, false) { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp };
                // Thumbnails show the flattened visible layers, so hiding a layer only shows up
                // after a refresh.
                frameTexture.SetPixels32(Editor.FramePanel.GetFlattenedPixels(i));
                frameTexture.Apply();
                frameStyle.normal.background = frameTexture;
                _frameStyles.Add(frameStyle);
            }

            base.Refresh();
        }
        
        public override void FrameContentsChanged(int frameNum)
        {
            // Reuses the existing texture in place; frameNum must be below _frameStyles.Count, so
            // the frame count must not have changed since the last Refresh.
            Texture2D frameTexture = _frameStyles[frameNum].normal.background;
            frameTexture.SetPixels32(Editor.FramePanel.GetFlattenedPixels(frameNum));
            frameTexture.Apply();
        }
    }
}
