/*
 * Runs the editor's pixel-assignment mode, where each canvas pixel in a layer can be mapped to an
 * integer data index, and draws the overlays that show those mappings. Each frame, OnUpdate reads
 * hotkeys and the mouse and turns them into commands for the command handler, or into changes to
 * the current data number. It also advances a batch counter that LabelPixelAssignments uses to
 * spread large label sets over time. OnGUI then draws the number at the cursor, the per-pixel
 * labels and onion-skin lines to the previous frame. The public lookup and assign methods read and
 * edit the per-layer PixelAssignments dictionaries, which are keyed by grid index.
 */
namespace ValbeVan {
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    public class PixelAssignmentHandler : MonoBehaviour, IHandler {
        #region CONSTANTS
        /// <summary>
        /// Camera background used outside assignment mode; SetAssignmentMode swaps between this and
        /// the assignment colour.
        /// </summary>
        private readonly Color32 _normalBackgroundColor = new Color32(64, 75, 59, 255);
        private readonly Color32 _assignmentBackgroundColor = new Color32(130, 75, 75, 255);
        /// <summary>
        /// Seconds after a digit key during which the next digit is appended to CurrentDataNum
        /// rather than replacing it.
        /// </summary>
        private float NUMERIC_SET_DELAY = 0.4f;
        #endregion

        /// <summary>
        /// Shared by both mouse labels; its text colour is overwritten before every draw to give a
        /// black shadow and a coloured foreground.
        /// </summary>
        public GUIStyle STYLE_MOUSE_LABEL;
        #region INTERFACE PROPERTIES
        public Editor Editor { get { return Editor.Instance; } }
        public CanvasPanel CanvasPanel { get { return Editor.Instance.CanvasPanel; } }
        public MenuPanel MenuPanel { get { return Editor.Instance.MenuPanel; } }
        #endregion
        #region PROPERTIES
        public bool IsAssignmentModeActive { get; set; }
        /// <summary>
        /// Data index the brush will assign; SetCurrentDataNum is the only writer and also
        /// refreshes IsCurrentDataNumDuplicate.
        /// </summary>
        public int CurrentDataNum { get; private set; }
        public bool IsCurrentDataNumDuplicate { get; private set; }
        /// <summary>
        /// True while the multi-digit entry window opened by the last digit key is still running.
        /// </summary>
        private bool IsSettingNumericValue { get { return _numericTimer > 0; } }
        public bool ShowSelectedAssignments { get; set; }
        #endregion

        #region MEMBER VARIABLES
        /// <summary>
        /// Counts down from NUMERIC_SET_DELAY in HandleNumericKeys; zero or below means the next
        /// digit starts a new number.
        /// </summary>
        private float _numericTimer;

        /// <summary>
        /// Most assignment labels drawn in one OnGUI pass, and also the total above which onion
        /// lines are skipped.
        /// </summary>
        private const int SHOW_ASSIGNMENT_LIMIT = 3000;
        /// <summary>
        /// Which slice of SHOW_ASSIGNMENT_LIMIT keys LabelPixelAssignments draws; cycles every
        /// BATCH_DELAY seconds.
        /// </summary>
        private int _batchNum;
        private float _batchTimer;
        private const float BATCH_DELAY = 0.25f;
        private const int SHOW_SELECTED_LIMIT = 1000;
        /// <summary>
        /// Reused buffer returned by GetGridIndexesForDataIndex; its contents are replaced on each
        /// call.
        /// </summary>
        private readonly List<int> _prevFrameGridIndexes = new List<int>();
        private const int MOUSE_LABEL_SELECTED_RANGES_LIMIT = 10;
        #endregion

        void Awake() {
            CreateGUIStyles();
        }

        #region IHANDLER METHODS
        public void Setup() {
        }

        public void StartInit() {
        }

        public void FinishInit() {
        }
        #endregion

        #region EVENT HANDLING
        /// <summary>
        /// Draws nothing while the file browser is open. Per-pixel labels for a selection are drawn
        /// only below SHOW_SELECTED_LIMIT selected pixels, but the range summary at the cursor is
        /// drawn at any size.
        /// </summary>
        void OnGUI() {
            if(Editor.JsonHandler.IsBrowsingFiles) {return;}

            if(IsAssignmentModeActive) {
                DrawOnionLines();
                LabelMousePixelNum();
                LabelPixelAssignments();
            } else if(ShowSelectedAssignments) {
                if(Editor.SelectionHandler.GetNumSelectedPixels() < SHOW_SELECTED_LIMIT) {
                    LabelSelectedPixelAssignments();
                }
                LabelMouseWithSelectedRanges();
            }
        }

        public void OnUpdate(float dt) {
            HandleKeyboardInput();
            HandleNumericKeys();
            HandleMouseInput();

            // Rotates the batch so layers with more than SHOW_ASSIGNMENT_LIMIT assignments show
            // every label over time. For example, 7000 assignments give ceil(7000/3000) = 3
            // batches, so _batchNum goes 0, 1, 2, 0 every 0.25 s. With no assignments numBatches
            // is 0 and _batchNum falls back to 0.
            _batchTimer += dt;
            if(_batchTimer >= BATCH_DELAY) {
                int numAssignments = Editor.CurrentFrameData.Layers[Editor.CurrentLayerNum].PixelAssignments.Count;
                int numBatches = Mathf.CeilToInt(numAssignments / (float)SHOW_ASSIGNMENT_LIMIT);
                _batchNum++;
                if(_batchNum >= numBatches) {
                    _batchNum = 0;
                }
                // Subtracting rather than zeroing keeps the leftover time, so the cycle does not
                // drift with frame length.
                _batchTimer -= BATCH_DELAY;
            }
        }

        private void HandleKeyboardInput() {
            // The toggle is read before the mode check so it works whether or not assignment mode
            // is on.
            if(HotkeyManager.PixelAssignmentModeToggle) {
                SetAssignmentMode(!IsAssignmentModeActive);
            }
            if(!IsAssignmentModeActive) {return;}

            // With a selection, only the selected assignments are deleted; otherwise every
            // assignment in the current frame and layer is cleared.
            if(HotkeyManager.CanvasPanelClearPixels) {
                if(Editor.SelectionHandler.IsSelectionActive) {
                    Editor.CommandHandler.BeginCommand(new DeleteSelectedAssignmentsCommand());
                } else {
                    Editor.CommandHandler.BeginCommand(new ClearPixelAssignmentsCommand(Editor.CurrentFrameNum, Editor.CurrentLayerNum));
                }
            } else if(HotkeyManager.PixelAssignmentResetCurrentNum) {
                SetCurrentDataNum(0);
            } else if(HotkeyManager.AssignAllPixels) {
                Editor.CommandHandler.BeginCommand(new AssignAllPixelsCommand());
            }
        }

        public void SetCurrentDataNum(int dataNum) {
            CurrentDataNum = dataNum;
            DetermineIfCurrentDataNumIsDuplicate();
        }

        /// <summary>
        /// Linear scan of the current layer; marks the number as a duplicate when any pixel already
        /// uses it, which turns the cursor label red.
        /// </summary>
        private void DetermineIfCurrentDataNumIsDuplicate() {
            IsCurrentDataNumDuplicate = false;
            foreach(KeyValuePair<int, PixelAssignmentData> pair in Editor.CurrentLayerData.PixelAssignments) {
                if(pair.Value.pixelDataIndex == CurrentDataNum) {
                    IsCurrentDataNumDuplicate = true;
                    break;
                }
            }
        }

        private void HandleNumericKeys() {
            if(!IsAssignmentModeActive) {
                return;
            }

            // Uses Time.deltaTime rather than the dt passed to OnUpdate.
            if(_numericTimer > 0) {
                _numericTimer -= Time.deltaTime;
            }

            // Stays -1 when no digit hotkey fired this frame; only the first matching digit in 0–9
            // order is taken.
            int pressedNum = -1;
            if(HotkeyManager.PixelAssign0) {
                pressedNum = 0;
            } else if(HotkeyManager.PixelAssign1) {
                pressedNum = 1;
            } else if(HotkeyManager.PixelAssign2) {
                pressedNum = 2;
            } else if(HotkeyManager.PixelAssign3) {
                pressedNum = 3;
            } else if(HotkeyManager.PixelAssign4) {
                pressedNum = 4;
            } else if(HotkeyManager.PixelAssign5) {
                pressedNum = 5;
            } else if(HotkeyManager.PixelAssign6) {
                pressedNum = 6;
            } else if(HotkeyManager.PixelAssign7) {
                pressedNum = 7;
            } else if(HotkeyManager.PixelAssign8) {
                pressedNum = 8;
            } else if(HotkeyManager.PixelAssign9) {
                pressedNum = 9;
            }

            if(pressedNum != -1) {
                // Inside the entry window digits are appended: pressing 1 then 2 within 0.4 s
                // gives 1*10 + 2 = 12. After the window has run out, 2 alone gives 2.
                if(IsSettingNumericValue) {
                    SetCurrentDataNum(CurrentDataNum * 10 + pressedNum);
                } else {
                    SetCurrentDataNum(pressedNum);
                }
                // Every digit restarts the window, so a long number can be typed as long as each
                // key follows within the delay.
                _numericTimer = NUMERIC_SET_DELAY;

                // Picking a number implies assigning, so the eraser is swapped for the brush.
                if(MenuPanel.CurrentToolMode == ToolMode.Eraser) {
                    MenuPanel.SetToolMode(ToolMode.Brush);
                }
            }
        }

        private void HandleMouseInput() {
            // Read before the mode check so the selected-assignment overlay can be toggled outside
            // assignment mode.
            if(HotkeyManager.ToggleShowSelectedAssignments) {
                ShowSelectedAssignments = !ShowSelectedAssignments;
            }

            if(!IsAssignmentModeActive || Editor.JsonHandler.IsBrowsingFiles) {return;}

            int mouseX, mouseY;
            // Everything below needs the cursor over a canvas pixel; the out values are pixel
            // coordinates.
            if(CanvasPanel.GetPixelPosForMousePos(CanvasPanel.MousePosAABB, out mouseX, out mouseY)) {
                IntVector2 pos = new IntVector2(mouseX, mouseY);
                bool pixelIsAssigned = Editor.CurrentLayerData.PixelAssignments.ContainsKey(CanvasPanel.GetGridIndexForPixelPos(pos));

                // A left click inside an active selection starts moving it; a click outside begins
                // deselecting.
                if(Input.GetMouseButtonDown((int)MouseButton.Left)) {
                    if(Editor.SelectionHandler.IsSelectionActive) {
                        if(Editor.SelectionHandler.DoesSelectionContainPos(pos)) {
                            Editor.CommandHandler.BeginCommand(new MoveSelectedPixelsCommand(pos));
                        } else {
                            Editor.CommandHandler.BeginCommand(new DeselectAllPixelsCommand());
                        }
                    }

                    // IsSelectionActive is read again after the command above has begun, so
                    // painting happens only if no selection remains at that point.
                    if(!Editor.SelectionHandler.IsSelectionActive) {
                        // Brush and fill act only on unassigned pixels and the eraser only on
                        // assigned ones; any other tool and state pair does nothing.
                        if(MenuPanel.CurrentToolMode == ToolMode.Brush && !pixelIsAssigned) {
                            Editor.CommandHandler.BeginCommand(new EditPixelAssignmentsCommand(false));
                        } else if(MenuPanel.CurrentToolMode == ToolMode.Eraser && pixelIsAssigned) {
                            Editor.CommandHandler.BeginCommand(new EditPixelAssignmentsCommand(true));
                        } else if(MenuPanel.CurrentToolMode == ToolMode.Fill && !pixelIsAssigned) {
                            Editor.CommandHandler.BeginCommand(new FillAssignmentsCommand(false));
                        }
                    }
                } else if(Input.GetMouseButtonDown((int)MouseButton.Right)) {
                    if(HotkeyManager.QuickFloodModifier) {
                        QuickFloodFill();
                    } else {
                        // When no selection exists the select command starts a fresh one;
                        // otherwise this flag is false. The add modifier is passed on as well.
                        bool isNormalSelect = !Editor.SelectionHandler.IsSelectionActive;
                        if(HotkeyManager.PixelAssignRect) {
                            Editor.CommandHandler.BeginCommand(new AssignPixelRectCommand(pos));
                        } else {
                            Editor.CommandHandler.BeginCommand(new SelectPixelsCommand(pos, isNormalSelect, true, 
                                HotkeyManager.SelectAddModifier));
                        }
                    }
                }
            }

            // Up and down are ignored while the zoom hotkey is held. Down is clamped at 0, so the
            // number never goes negative.
            if(!HotkeyManager.PanelZoom) {
                if(HotkeyManager.PixelAssignUp) {
                    SetCurrentDataNum(CurrentDataNum + 1);
                } else if(HotkeyManager.PixelAssignDown) {
                    SetCurrentDataNum(Mathf.Max(CurrentDataNum - 1, 0));
                }
            }
        }

        /// <summary>
        /// Brush and Fill both flood-assign and Eraser flood-unassigns; other tool modes do
        /// nothing.
        /// </summary>
        private void QuickFloodFill() {
            if(MenuPanel.CurrentToolMode == ToolMode.Brush || MenuPanel.CurrentToolMode == ToolMode.Fill) {
                Editor.CommandHandler.BeginCommand(new FillAssignmentsCommand(false));
            } else if(MenuPanel.CurrentToolMode == ToolMode.Eraser) {
                Editor.CommandHandler.BeginCommand(new FillAssignmentsCommand(true));
            }
        }
        #endregion

        #region DRAWING
        private void LabelMousePixelNum() {
            // Input.mousePosition has its origin at the bottom left and GUI at the top left, so y
            // is flipped; the label then sits 15,13 px from the cursor.
            Vector2 labelPos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y) + new Vector2(15, 13);

            STYLE_MOUSE_LABEL.normal.textColor = Color.black;
            int labelNum = CurrentDataNum;
            GUI.depth = -1;
            GUI.Label(new Rect(labelPos, new Vector2(100, 100)), labelNum.ToString(), STYLE_MOUSE_LABEL);

            // Foreground colour: light blue while digits are being typed, red when the number is
            // already used in the layer, white otherwise. It is drawn 1 px up-left of the black
            // copy so that copy shows as a shadow.
            if(IsSettingNumericValue) {
                STYLE_MOUSE_LABEL.normal.textColor = new Color(0.75f, 0.75f, 1f);
            } else if(IsCurrentDataNumDuplicate) {
                STYLE_MOUSE_LABEL.normal.textColor = Color.red;
            } else {
                STYLE_MOUSE_LABEL.normal.textColor = Color.white;
            }
            GUI.depth = -2;
            GUI.Label(new Rect(labelPos - new Vector2(1, 1), new Vector2(100, 100)), labelNum.ToString(), STYLE_MOUSE_LABEL);
        }

        /// <summary>
        /// Draws only the current batch: with _batchNum 1 it labels keys 3000–5999 and stops early
        /// at the end of the key list. Dictionary key order decides which pixels fall in which
        /// batch.
        /// </summary>
        private void LabelPixelAssignments() {
            Dictionary<int, PixelAssignmentData> assignments = Editor.CurrentFrameData.Layers[Editor.CurrentLayerNum].PixelAssignments;
            List<int> keys = assignments.Keys.ToList();

            Color32[] colors = Editor.CurrentFrameData.Layers[Editor.CurrentLayerNum].Pixels;

            int checkStart = _batchNum * SHOW_ASSIGNMENT_LIMIT;
            for(int i = checkStart; i < _batchNum * SHOW_ASSIGNMENT_LIMIT + SHOW_ASSIGNMENT_LIMIT; i++) {
                if(i >= keys.Count) {break;}
                int gridIndex = keys[i];

                int pixelNum = assignments[gridIndex].pixelDataIndex;
                Vector2 guiPos = CanvasPanel.GetGUIPosForPixelPos(CanvasPanel.GetPixelPosForGridIndex(gridIndex));

                Color32 color32 = colors[gridIndex];
                // Fully transparent pixels have no colour to contrast with, so white is used.
                Color contrastColor = color32.a > 0 ? Utils.GetContrastingColor(colors[gridIndex]) : Color.white;
                Utils.DrawNumber(guiPos, pixelNum, contrastColor, CanvasPanel.PixelSize.x * 0.33f);
            }
            GUI.depth = -1;

            // Flushes lines queued by Utils.DrawNumber.
            LineManager.Instance.RenderLines();
        }

        /// <summary>
        /// For every selected pixel, labels the data index from the topmost visible layer that has
        /// an assignment there. Labels from layers other than the current one are drawn at a
        /// quarter of their alpha.
        /// </summary>
        private void LabelSelectedPixelAssignments() {
            List<int> gridIndexes = new List<int>();

            foreach(IntRect rect in Editor.SelectionHandler.SelectionRects) {
                for(int x = rect.xMin; x <= rect.xMax; x++) {
                    for(int y = rect.yMin; y <= rect.yMax; y++) {
                        int gridIndex = CanvasPanel.GetGridIndexForPixelPos(x, y);

                        // Overlapping selection rects would visit a pixel twice; the list makes
                        // each grid index handled once, at a linear lookup per check.
                        if(!gridIndexes.Contains(gridIndex)) {

                            bool hasAssignment = false;
                            // Searches from the top layer down, so an assignment on a higher
                            // visible layer hides those below.
                            int layerNum = Editor.Anim.NumLayers - 1;
                            for(; layerNum >= 0; layerNum--) {
                                if(Editor.CurrentFrameData.Layers[layerNum].PixelAssignments.ContainsKey(gridIndex) &&
                                        !Editor.LayerPanel.IsLayerHidden(layerNum)) {
                                    hasAssignment = true;
                                    break;
                                }
                            }

                            if(hasAssignment) {
                                int pixelNum = Editor.CurrentFrameData.Layers[layerNum].PixelAssignments[gridIndex].pixelDataIndex;
                                Vector2 guiPos = CanvasPanel.GetGUIPosForPixelPos(new IntVector2(x, y));

                                Color32 color32 = Editor.CurrentFrameData.Layers[layerNum].Pixels[gridIndex];
                                Color contrastColor = color32.a > 0 ? Utils.GetContrastingColor(Editor.CurrentFrameData.Layers[layerNum].Pixels[gridIndex])
                                        : Color.white;
                                if(layerNum != Editor.CurrentLayerNum) {
                                    contrastColor.a *= 0.25f;
                                }

                                Utils.DrawNumber(guiPos, pixelNum, contrastColor, CanvasPanel.PixelSize.x * 0.33f);
                            }
                            gridIndexes.Add(gridIndex);
                        }

                    }
                }
            }

            GUI.depth = -1;

            LineManager.Instance.RenderLines();
        }

        /// <summary>
        /// Summarises the current-layer data indexes inside the selection as sorted runs, shows
        /// them at the cursor and copies them to Editor.Clipboard. It stops with "DUPES!" as soon
        /// as one index appears twice. The bounds cover every selected pixel, whether assigned or
        /// not.
        /// </summary>
        private void LabelMouseWithSelectedRanges() {
            List<int> gridIndexes = new List<int>();
            List<int> assignmentNums = new List<int>();
            int minX = int.MaxValue;
            int maxX = int.MinValue;
            int minY = int.MaxValue;
            int maxY = int.MinValue;

            foreach(IntRect rect in Editor.SelectionHandler.SelectionRects) {
                for(int x = rect.xMin; x <= rect.xMax; x++) {
                    for(int y = rect.yMin; y <= rect.yMax; y++) {
                        int gridIndex = CanvasPanel.GetGridIndexForPixelPos(x, y);

                        if(!gridIndexes.Contains(gridIndex)) {
                            if(Editor.CurrentLayerData.PixelAssignments.ContainsKey(gridIndex)) {
                                int assignmentNum = Editor.CurrentLayerData.PixelAssignments[gridIndex].pixelDataIndex;
                                if(assignmentNums.Contains(assignmentNum)) {
                                    LabelMouseRange("DUPES!");
                                    return;
                                }
                                assignmentNums.Add(assignmentNum);
                            }

                            gridIndexes.Add(gridIndex);

                            if(x < minX) {minX = x;}
                            if(x > maxX) {maxX = x;}
                            if(y < minY) {minY = y;}
                            if(y > maxY) {maxY = y;}
                        }

                    }
                }
            }

            // Nothing is shown or copied when no selected pixel is assigned.
            if(assignmentNums.Count == 0) {return;}

            assignmentNums.Sort();
            List<IntRange> ranges = new List<IntRange>();
            int min = assignmentNums[0];
            int max = assignmentNums[0];

            // Builds runs of consecutive values. Sorted [1,2,3,7] gives: 2 and 3 extend max; 7 is
            // neither max nor max+1, so [1,3] is closed and 7 starts a run; as the last item it
            // adds [7,7]. Output is "1 - 3" then "7".
            for(int i = 0; i < assignmentNums.Count; i++) {
                int assignmentNum = assignmentNums[i];
                if(assignmentNum != max && assignmentNum != max + 1) {
                    ranges.Add(new IntRange(min, max));
                    // Stops collecting once MOUSE_LABEL_SELECTED_RANGES_LIMIT runs exist.
                    if(ranges.Count >= MOUSE_LABEL_SELECTED_RANGES_LIMIT) {break;}
                    // New range
                    min = assignmentNum;
                }
                if(i == assignmentNums.Count - 1) {
                    ranges.Add(new IntRange(min, assignmentNum));
                    if(ranges.Count >= MOUSE_LABEL_SELECTED_RANGES_LIMIT) {break;}
                }
                max = assignmentNum;
            }

            if(ranges.Count > 0) {
                string str = string.Empty;
                int j = 0;
                foreach(IntRange range in ranges) {
                    if(range.min == range.max) {
                        str += range.min + "\n";
                    } else {
                        str += range.min + " - " + range.max + "\n";
                    }

                    j++;
                    // After the tenth range "..." is appended and the rest are dropped.
                    if(j >= MOUSE_LABEL_SELECTED_RANGES_LIMIT) {
                        str += "...";
                        break;
                    }
                }
                // The clipboard gets the text with " - " turned into ", " and edges trimmed, so "1
                // - 3\n7\n" becomes "1, 3\n7".
                string clipboardStr = str.Replace(" - ", ", ");
                clipboardStr = clipboardStr.Trim();
                Editor.Clipboard = clipboardStr;
                // The size line appears only when the selection's bounding box is square: x and y
                // both spanning 0..3 gives "size: 4".
                if(maxX - minX == maxY - minY) {
                    str += "\nsize: " + (maxX - minX + 1);
                }
                LabelMouseRange(str);
            }
        }

        /// <summary>
        /// Same black-shadow-then-white drawing as the cursor number, for any text.
        /// </summary>
        private void LabelMouseRange(string str) {
            Vector2 labelPos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y) + new Vector2(15, 13);

            STYLE_MOUSE_LABEL.normal.textColor = Color.black;
            GUI.depth = -1;
            GUI.Label(new Rect(labelPos, new Vector2(100, 100)), str, STYLE_MOUSE_LABEL);

            STYLE_MOUSE_LABEL.normal.textColor = Color.white;
            GUI.depth = -2;
            GUI.Label(new Rect(labelPos - new Vector2(1, 1), new Vector2(100, 100)), str, STYLE_MOUSE_LABEL);
        }

        /// <summary>
        /// For each pixel with a visible assignment, draws a line from where the same data index
        /// sits in the previous frame to where it sits now. Frame 0 wraps to the last frame. Work
        /// is done only on Repaint events, and it is skipped when fewer than two frames exist or
        /// when all layers together hold more than SHOW_ASSIGNMENT_LIMIT assignments.
        /// </summary>
        private void DrawOnionLines() {
            if(Event.current.type != EventType.Repaint) {return;}
            if(Editor.Anim.NumFrames < 2) {return;}

            int numAssignments = 0;
            for(int i = Editor.Anim.NumLayers - 1; i >= 0; i--) {
                numAssignments += Editor.CurrentFrameData.Layers[i].PixelAssignments.Count;
            }
            if(numAssignments > SHOW_ASSIGNMENT_LIMIT) {return;}

            int prevFrameNum = Editor.CurrentFrameNum > 0 ? Editor.CurrentFrameNum - 1 : Editor.Anim.NumFrames - 1;
            for(int x = 0; x < Editor.Anim.Width; x++) {
                for(int y = 0; y < Editor.Anim.Height; y++) {
                    int curFrameGridIndex = CanvasPanel.GetGridIndexForPixelPos(x, y);

                    bool hasAssignment = false;
                    int layerNum = Editor.Anim.NumLayers - 1;
                    for(; layerNum >= 0; layerNum--) {
                        if(Editor.CurrentFrameData.Layers[layerNum].PixelAssignments.ContainsKey(curFrameGridIndex) &&
                                !Editor.LayerPanel.IsLayerHidden(layerNum)) {
                            hasAssignment = true;
                            break;
                        }
                    }

                    if(hasAssignment) {
                        // The data index is looked up in the current layer, even when the visible
                        // assignment found above is on another layer; a missing entry gives -1.
                        int dataIndex = GetAssignedDataIndex(Editor.CurrentFrameNum, Editor.CurrentLayerNum, curFrameGridIndex);
                        // The returned list is the shared buffer; it is used up in the loop below
                        // before the next call replaces it.
                        List<int> prevGridIndexes = GetGridIndexesForDataIndex(prevFrameNum, Editor.CurrentLayerNum, dataIndex);

                        foreach(int prevGridIndex in prevGridIndexes) {
                            // A pixel that stays put draws no line.
                            if(curFrameGridIndex != prevGridIndex) {

                                Vector2 prevOrigin = CanvasPanel.GetGUIPosForPixelPos(CanvasPanel.GetPixelPosForGridIndex(prevGridIndex));
                                Vector2 curOrigin = CanvasPanel.GetGUIPosForPixelPos(CanvasPanel.GetPixelPosForGridIndex(curFrameGridIndex));

                                Color32 prevColor32 = Editor.CurrentFrameData.Layers[layerNum].Pixels[prevGridIndex];
                                Color32 curColor32 = Editor.CurrentFrameData.Layers[layerNum].Pixels[curFrameGridIndex];
                                Color prevContrastColor = prevColor32.a > 0 ? Utils.GetContrastingColor(prevColor32)
                                        : Color.white;
                                Color curContrastColor = curColor32.a > 0 ? Utils.GetContrastingColor(curColor32) : Color.white;

                                // pull origins towards each other a tad so that arrows are visible even if startColor=endColor
                                prevOrigin += (curOrigin - prevOrigin).normalized * CanvasPanel.PixelSize.x * 0.25f;
                                // The current end uses prevOrigin after it has already moved, so
                                // the two ends close in by 0.25 and then about 0.33 of a pixel
                                // width.
                                curOrigin += (prevOrigin - curOrigin).normalized * CanvasPanel.PixelSize.x * 0.33f;

                                // Alpha fades from 0.05 at the old position to 0.66 at the new
                                // one, so the line shows which way the pixel moved.
                                prevContrastColor.a = 0.05f;
                                curContrastColor.a = 0.66f;

                                LineManager.Instance.DrawDebugLine(prevOrigin, curOrigin, prevContrastColor, curContrastColor);
                            }
                        }
                    }
                }
            }

            LineManager.Instance.RenderLines();
        }
        #endregion

        #region INTERACTION
        /// <summary>
        /// Returns every data index used by more than one grid index in the given layer of the
        /// current frame.
        /// </summary>
        private List<int> GetDuplicateSourceNums(int layerNum) {
            List<int> ret = new List<int>();
            List<IGrouping<int, KeyValuePair<int, PixelAssignmentData>>> duplicateGroups = Editor.CurrentFrameData.Layers[layerNum].PixelAssignments
                    .GroupBy(x => x.Value.pixelDataIndex)
                    .Where(x => x.Count() > 1)
                    .ToList();
            foreach(IGrouping<int, KeyValuePair<int, PixelAssignmentData>> group in duplicateGroups) {
                ret.Add(group.Key);
            }
            return ret;
        }

        /// <summary>
        /// Entering or leaving the mode always switches HP-weight mode off, picks the lowest free
        /// data number and hides the selected-assignment overlay.
        /// </summary>
        public void SetAssignmentMode(bool active) {
            IsAssignmentModeActive = active;
            Editor.HpWeightHandler.IsHpWeightModeActive = false;

            DetermineCurrentDataNum();

            ShowSelectedAssignments = false;

            Camera.main.backgroundColor = IsAssignmentModeActive ? _assignmentBackgroundColor : _normalBackgroundColor;
        }

        /// <summary>
        /// Picks the smallest index from 0 to Width*Height-1 that the current layer does not use.
        /// On a 4×4 canvas with 0, 1 and 2 used this gives 3. If every index is used, the result is
        /// Width*Height (16).
        /// </summary>
        public void DetermineCurrentDataNum() {
            int firstUnassigned = Editor.Anim.Width * Editor.Anim.Height;
            for(int i = 0; i < Editor.Anim.Width * Editor.Anim.Height; i++) {
                if(!DoesAssignedDataIndexExist(i)) {
                    firstUnassigned = i;
                    break;
                }
            }
            SetCurrentDataNum(firstUnassigned);
        }

        #region GENERIC METHODS
        public void LoadSettings(EditorSettingsData settings) {
        }

        public void SaveSettings(EditorSettingsData settings) {
        }

        public void AssignDefaultSettings(EditorSettingsData settings) {

        }

        /// <summary>
        /// On a miss, assignmentData is a default-constructed PixelAssignmentData and the result is
        /// false.
        /// </summary>
        public bool GetAssignmentData(int frameNum, int layerNum, int gridIndex, out PixelAssignmentData assignmentData) {
            if(Editor.Anim.Frames[frameNum].Layers[layerNum].PixelAssignments.ContainsKey(gridIndex)) {
                assignmentData = Editor.Anim.Frames[frameNum].Layers[layerNum].PixelAssignments[gridIndex];
                return true;
            } else {
                assignmentData = new PixelAssignmentData();
                return false;
            }
        }

        /// <summary>
        /// Returns -1 when the pixel has no assignment.
        /// </summary>
        public int GetAssignedDataIndex(int frameNum, int layerNum, int gridIndex) {
            return Editor.Anim.Frames[frameNum].Layers[layerNum].PixelAssignments.ContainsKey(gridIndex) ? Editor.Anim.Frames[frameNum]
                    .Layers[layerNum].PixelAssignments[gridIndex].pixelDataIndex : -1;
        }

        /// <summary>
        /// The list is this handler's shared buffer; callers must finish with it before calling
        /// again, or copy it.
        /// </summary>
        public List<int> GetGridIndexesForDataIndex(int frameNum, int layerNum, int dataIndex) {
            _prevFrameGridIndexes.Clear();
            _prevFrameGridIndexes.AddRange(Editor.Anim.Frames[frameNum].Layers[layerNum].PixelAssignments.Where(pair =>
                    pair.Value.pixelDataIndex == dataIndex)
                    .Select(pair => pair.Key));
            return _prevFrameGridIndexes;
        }

        /// <summary>
        /// Returns the first grid index found in dictionary order, or -1. Duplicates after it are
        /// not reported.
        /// </summary>
        public int GetGridIndexForDataIndex(int frameNum, int layerNum, int dataIndex) {
            foreach(KeyValuePair<int, PixelAssignmentData> pair in Editor.Anim.Frames[frameNum].Layers[layerNum].PixelAssignments) {
                if(pair.Value.pixelDataIndex == dataIndex) {return pair.Key;}
            }
            return -1;
        }

        public bool DoesAssignmentExist(int frameNum, int layerNum, int gridIndex) {
            return Editor.Anim.Frames[frameNum].Layers[layerNum].PixelAssignments.ContainsKey(gridIndex);
        }

        public bool DoesAssignmentExist(int gridIndex) {
            return Editor.CurrentLayerData.PixelAssignments.ContainsKey(gridIndex);
        }

        /// <summary>
        /// A linear scan over the current layer only, whatever frame or layer a caller is working
        /// on.
        /// </summary>
        public bool DoesAssignedDataIndexExist(int dataIndex) {
            foreach(KeyValuePair<int, PixelAssignmentData> pair in Editor.CurrentLayerData.PixelAssignments) {
                if(pair.Value.pixelDataIndex == dataIndex) {return true;}
            }
            return false;
        }

        public void AssignPixel(int frameNum, int layerNum, int gridIndex, int dataIndex) {
            // The uniqueness check reads the current layer, not the frameNum and layerNum passed
            // in; an index already used there leaves the target pixel unchanged.
            if(DoesAssignedDataIndexExist(dataIndex)) {return;}

            if(Editor.Anim.Frames[frameNum].Layers[layerNum].PixelAssignments.ContainsKey(gridIndex)) {
                Editor.Anim.Frames[frameNum].Layers[layerNum].PixelAssignments[gridIndex] = new PixelAssignmentData(dataIndex);
            } else {
                Editor.Anim.Frames[frameNum].Layers[layerNum].PixelAssignments.Add(gridIndex, new PixelAssignmentData(dataIndex));
            }
        }

        /// <summary>
        /// Unassigning a pixel that has no assignment does nothing.
        /// </summary>
        public void UnassignPixel(int frameNum, int layerNum, int gridIndex) {
            if(Editor.Anim.Frames[frameNum].Layers[layerNum].PixelAssignments.ContainsKey(gridIndex)) {
                Editor.Anim.Frames[frameNum].Layers[layerNum].PixelAssignments.Remove(gridIndex);
            }
        }

        #region callbacks from Editor object
        public void FrameContentsChanged(int frameNum) {
        }

        public void FrameNumChanged(int newFrameNum) {
        }

        public void LayerContentsChanged(int layerNum) {
        }

        public void LayerNumChanged(int layerNum) {
        }
        #endregion

        public void Refresh() {
        }
        #endregion
        #endregion

        #region GUI
        /// <summary>
        /// Loads the font from Resources at "Fonts/Monaco"; every label style change elsewhere
        /// mutates this one object.
        /// </summary>
        public virtual void CreateGUIStyles() {
            STYLE_MOUSE_LABEL = new GUIStyle() {
                normal = {
                    textColor = new Color(1, 1, 1, 0.9f)
                },
                font = Resources.Load<Font>("Fonts/Monaco"),
                fontSize = 10,
            };
        }
        #endregion
    }
}
