/*
 * Moves the active selection by one pixel in response to the arrow keys, using the same buffering
 * scheme as the mirror input. If a second arrow adjacent to the first is pressed within
 * INPUT_DELAY, an axis-aligned step happens at once. A lone arrow is acted on after the delay as a
 * diagonal step. Every step goes through Nudge, which either extends the
 * NudgeSelectedPixelsCommand already in progress or begins a new one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

namespace ValbeVan {
    public class NudgingHandler : IHandler {
        #region Handler stuff
        public Editor Editor { get { return Editor.Instance; } }

        public CanvasPanel CanvasPanel { get { return Editor.Instance.CanvasPanel; } }

        public void Setup() {
            // nothing to see here, cool story bro
        }

        public void StartInit() {
            // nothing to see here, cool story bro
        }

        public void FinishInit() {
            // nothing to see here, cool story bro
        }

        /// <summary>
        /// Seconds since the last arrow was buffered or the last delayed nudge ran, compared
        /// against INPUT_DELAY.
        /// </summary>
        private float _inputTimer = 0f;
        const float INPUT_DELAY = 0.075f;
        /// <summary>
        /// Newest arrow sits at index 0 because arrows are inserted at the front. OnUpdate acts on
        /// the oldest arrow, at the end.
        /// </summary>
        private readonly List<KeyCode> _inputBuffer = new List<KeyCode>();

        public void OnUpdate(float dt) {
            HandleKeyboardInput();

            _inputTimer += dt;

            // A lone arrow moves diagonally: Left (-1,-1), Down (1,-1), Right (1,1), Up (-1,1).
            // Clearing drops any unpaired later arrows, so one delayed nudge results. At 60 fps
            // this happens on the fifth frame after the press.
            if (_inputTimer >= INPUT_DELAY && _inputBuffer.Count > 0) {
                var key = _inputBuffer[_inputBuffer.Count - 1];
                if (key == KeyCode.LeftArrow) {
                    Nudge(new IntVector2(-1, -1));

                    _inputBuffer.Clear();
                    _inputTimer = 0f;
                } else if (key == KeyCode.DownArrow) {
                    Nudge(new IntVector2(1, -1));
                    
                    _inputBuffer.Clear();
                    _inputTimer = 0f;
                } else if (key == KeyCode.RightArrow) {
                    Nudge(new IntVector2(1, 1));

                    _inputBuffer.Clear();
                    _inputTimer = 0f;
                } else if (key == KeyCode.UpArrow) {
                    Nudge(new IntVector2(-1, 1));
                
                    _inputBuffer.Clear();
                    _inputTimer = 0f;
                } else {
                    _inputBuffer.RemoveAt(_inputBuffer.Count - 1);
                    _inputTimer = 0f;
                }
            }
        }

        private void HandleKeyboardInput() {
            // No modifier is needed. Pairs are matched against the newest buffered arrow in either
            // order: Left with Up gives (-1,0), Left with Down gives (0,-1), Down with Right gives
            // (1,0), Right with Up gives (0,1).
            if (Input.GetKeyDown(KeyCode.LeftArrow)) {
                if (_inputBuffer.Count > 0) {
                    if (_inputBuffer[0] == KeyCode.UpArrow) {
                        Nudge(new IntVector2(-1, 0));
                        _inputBuffer.Clear();
                    } else if (_inputBuffer[0] == KeyCode.DownArrow) {
                        Nudge(new IntVector2(0, -1));
                        _inputBuffer.Clear();
                    } else {
                        // An arrow that does not pair, such as a repeat or the opposite arrow, is
                        // queued and restarts the pairing window.
                        _inputBuffer.Insert(0, KeyCode.LeftArrow);
                        _inputTimer = 0f;
                    }
                } else {
                    _inputBuffer.Insert(0, KeyCode.LeftArrow);
                    _inputTimer = 0f;
                }
            }

            // These are separate ifs, so two arrows going down in the same frame are paired here
            // in Left, Down, Right, Up order.
            if (Input.GetKeyDown(KeyCode.DownArrow)) {
                if (_inputBuffer.Count > 0) {
                    if (_inputBuffer[0] == KeyCode.RightArrow) {
                        Nudge(new IntVector2(1, 0));
                        _inputBuffer.Clear();
                    } else if (_inputBuffer[0] == KeyCode.LeftArrow) {
                        Nudge(new IntVector2(0, -1));
                        _inputBuffer.Clear();
                    } else {
                        _inputBuffer.Insert(0, KeyCode.DownArrow);
                        _inputTimer = 0f;
                    }
                } else {
                    _inputBuffer.Insert(0, KeyCode.DownArrow);
                    _inputTimer = 0f;
                }
            }

            if (Input.GetKeyDown(KeyCode.RightArrow)) {
                if (_inputBuffer.Count > 0) {
                    if (_inputBuffer[0] == KeyCode.DownArrow) {
                        Nudge(new IntVector2(1, 0));
                        _inputBuffer.Clear();
                    } else if (_inputBuffer[0] == KeyCode.UpArrow) {
                        Nudge(new IntVector2(0, 1));
                        _inputBuffer.Clear();
                    } else {
                        _inputBuffer.Insert(0, KeyCode.RightArrow);
                        _inputTimer = 0f;
                    }
                } else {
                    _inputBuffer.Insert(0, KeyCode.RightArrow);
                    _inputTimer = 0f;
                }
            }

            if (Input.GetKeyDown(KeyCode.UpArrow)) {
                if (_inputBuffer.Count > 0) {
                    if (_inputBuffer[0] == KeyCode.LeftArrow) {
                        Nudge(new IntVector2(-1, 0));
                        _inputBuffer.Clear();
                    } else if (_inputBuffer[0] == KeyCode.RightArrow) {
                        Nudge(new IntVector2(0, 1));
                        _inputBuffer.Clear();
                    } else {
                        _inputBuffer.Insert(0, KeyCode.UpArrow);
                        _inputTimer = 0f;
                    }
                } else {
                    _inputBuffer.Insert(0, KeyCode.UpArrow);
                    _inputTimer = 0f;
                }
            }
        }

        /// <summary>
        /// Nothing happens without an active selection. A nudge arriving while some other kind of
        /// command is in progress is dropped.
        /// </summary>
        private void Nudge(IntVector2 direction) {
            if (Editor.SelectionHandler.IsSelectionActive) {
                if (Editor.CommandHandler.CurrentCommandType == CommandType.NudgeSelectedPixels) {
                    // The CurrentCommandType check above is what makes this cast hold. Later steps
                    // add to the same command instead of starting new ones.
                    var command = (NudgeSelectedPixelsCommand)Editor.CommandHandler.CurrentCommand;
                    command.Nudge(direction);
                } else if (Editor.CommandHandler.CurrentCommandType == CommandType.None) {
                    // The continuous flag is read from HotkeyManager only when the command is
                    // created.
                    Editor.CommandHandler.BeginCommand(new NudgeSelectedPixelsCommand(direction, HotkeyManager.NudgePixelsContinuous));
                }
            }
        }

        public void LoadSettings(EditorSettingsData settings) {
            // nothing to see here, cool story bro
        }

        public void SaveSettings(EditorSettingsData settings) {
            // nothing to see here, cool story bro
        }

        public void AssignDefaultSettings(EditorSettingsData settings) {
            // nothing to see here, cool story bro
        }
        #endregion

        public void FrameContentsChanged(int frameNum) {
            // nothing to see here, cool story bro
        }

        public void FrameNumChanged(int newFrameNum) {
            // nothing to see here, cool story bro
        }

        public void LayerContentsChanged(int layerNum) {
            // nothing to see here, cool story bro
        }

        public void LayerNumChanged(int layerNum) {
            // nothing to see here, cool story bro
        }

        public void Refresh() {
            // nothing to see here, cool story bro
        }
    }
}
