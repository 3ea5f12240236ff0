/*
 * Keeps four mirror flags (straight X and Y, diamond X and Y) and turns WASD presses made while
 * Space is held, plus the mirror hotkeys, into SwitchMirrorModeCommand requests that carry the
 * full new flag set. OnUpdate first lets HandleKeyboardInput consume this frame's presses, where
 * two adjacent keys pressed close together toggle a mode at once. After INPUT_DELAY it acts on a
 * lone buffered key as a straight or diamond toggle, chosen by the animation's IsRotated setting.
 * The flags are copied to and from EditorSettingsData. The position and IntRect helpers map a
 * canvas pixel or rectangle to its mirrored counterparts, switching formulas on
 * MenuPanel.RotationMirroring, and return shared lists that the next call clears.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

namespace ValbeVan {
    public class MirroringHandler : IHandler {
        #region Handler stuff
        public Editor Editor { get { return Editor.Instance; } }

        public CanvasPanel CanvasPanel { get { return Editor.Instance.CanvasPanel; } }

        public bool MirrorX { get; set; }

        public bool MirrorY { get; set; }

        public bool MirrorDiamondX { get; set; }

        public bool MirrorDiamondY { get; set; }

        /// <summary>
        /// True only when all four flags are set at once; any single flag off makes it false.
        /// </summary>
        public bool AllMirror { get { return this.MirrorX && this.MirrorY && this.MirrorDiamondX && this.MirrorDiamondY; } }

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
        /// Seconds since the last key was buffered or the last delayed action ran. It keeps growing
        /// while the buffer is empty, which does no harm because every insert resets it to zero.
        /// </summary>
        private float _inputTimer = 0f;
        /// <summary>
        /// Window in seconds for a second key to pair with the first. At 60 fps (dt about 0.0167) a
        /// lone key fires on the fifth frame: 0.083 is at least 0.075, while 0.067 after four
        /// frames is not.
        /// </summary>
        const float INPUT_DELAY = 0.075f;
        /// <summary>
        /// Newest key sits at index 0 because keys are inserted at the front. OnUpdate reads the
        /// last element, which is the oldest key.
        /// </summary>
        private readonly List<KeyCode> _inputBuffer = new List<KeyCode>();

        public void OnUpdate(float dt) {
            // Input is read before dt is added, so a key buffered this frame starts at 0 and then
            // gets this frame's dt. If one frame's dt is already 0.075 or more, the key fires in
            // that same frame and no pair can form.
            HandleKeyboardInput();

            _inputTimer += dt;

            if (_inputTimer >= INPUT_DELAY && _inputBuffer.Count > 0) {
                // Acts on the oldest key. The Clear below also drops any later keys that did not
                // form a pair, so only one toggle results.
                var key = _inputBuffer[_inputBuffer.Count - 1];
                if (key == KeyCode.A || key == KeyCode.D) {
                    // With IsRotated, A or D toggles the diamond X flag instead of the straight X
                    // flag. W and S below swap the same way.
                    if (Editor.Anim.Settings.IsRotated) {
                        ToggleMirrorDiamondX();
                    } else {
                        ToggleMirrorX();
                    }

                    _inputBuffer.Clear();
                    _inputTimer = 0f;
                } else if (key == KeyCode.W || key == KeyCode.S) {
                    if (Editor.Anim.Settings.IsRotated) {
                        ToggleMirrorDiamondY();
                    } else {
                        ToggleMirrorY();
                    }

                    _inputBuffer.Clear();
                    _inputTimer = 0f;
                } else {
                    _inputBuffer.RemoveAt(_inputBuffer.Count - 1);
                    _inputTimer = 0f;
                }
            }
        }

        private void HandleKeyboardInput() {
            // Pair checks only run while Space is held, and they compare against index 0, the most
            // recently buffered key. W with A, or S with D, toggles X when rotated and DiamondY
            // otherwise. A with S, or D with W, toggles Y when rotated and DiamondX otherwise. The
            // order of the two keys makes no difference.
            if (Input.GetKey(KeyCode.Space)) {
                if (Input.GetKeyDown(KeyCode.A)) {
                    if (_inputBuffer.Count > 0) {
                        if (_inputBuffer[0] == KeyCode.W) {
                            if (Editor.Anim.Settings.IsRotated) {
                                ToggleMirrorX();
                            } else {
                                ToggleMirrorDiamondY();
                            }
                            
                            // Emptying the buffer keeps OnUpdate from also running its delayed
                            // single-key toggle for the first key of the pair. The timer needs no
                            // reset here because the next insert resets it.
                            _inputBuffer.Clear();
                        } else if (_inputBuffer[0] == KeyCode.S) {
                            if (Editor.Anim.Settings.IsRotated) {
                                ToggleMirrorY();
                            } else {
                                ToggleMirrorDiamondX();
                            }

                            _inputBuffer.Clear();
                        } else {
                            // A key that does not pair with the newest one is queued, for example
                            // A again or A after D. Resetting the timer restarts the pairing
                            // window from this key.
                            _inputBuffer.Insert(0, KeyCode.A);
                            _inputTimer = 0f;
                        }
                    } else {
                        _inputBuffer.Insert(0, KeyCode.A);
                        _inputTimer = 0f;
                    }
                }

                // These are separate ifs, not else-ifs, so several keys going down in one frame
                // are handled in A, S, D, W order. For example, A and W in the same frame buffer A
                // first, then W sees A at index 0 and toggles the pair.
                if (Input.GetKeyDown(KeyCode.S)) {
                    if (_inputBuffer.Count > 0) {
                        if (_inputBuffer[0] == KeyCode.D) {
                            if (Editor.Anim.Settings.IsRotated) {
                                ToggleMirrorX();
                            } else {
                                ToggleMirrorDiamondY();
                            }

                            _inputBuffer.Clear();
                        } else if (_inputBuffer[0] == KeyCode.A) {
                            if (Editor.Anim.Settings.IsRotated) {
                                ToggleMirrorY();
                            } else {
                                ToggleMirrorDiamondX();
                            }

                            _inputBuffer.Clear();
                        } else {
                            _inputBuffer.Insert(0, KeyCode.S);
                            _inputTimer = 0f;
                        }
                    } else {
                        _inputBuffer.Insert(0, KeyCode.S);
                        _inputTimer = 0f;
                    }
                }

                if (Input.GetKeyDown(KeyCode.D)) {
                    if (_inputBuffer.Count > 0) {
                        if (_inputBuffer[0] == KeyCode.S) {
                            if (Editor.Anim.Settings.IsRotated) {
                                ToggleMirrorX();
                            } else {
                                ToggleMirrorDiamondY();
                            }

                            _inputBuffer.Clear();
                        } else if (_inputBuffer[0] == KeyCode.W) {
                            if (Editor.Anim.Settings.IsRotated) {
                                ToggleMirrorY();
                            } else {
                                ToggleMirrorDiamondX();
                            }

                            _inputBuffer.Clear();
                        } else {
                            _inputBuffer.Insert(0, KeyCode.D);
                            _inputTimer = 0f;
                        }
                    } else {
                        _inputBuffer.Insert(0, KeyCode.D);
                        _inputTimer = 0f;
                    }
                }

                if (Input.GetKeyDown(KeyCode.W)) {
                    if (_inputBuffer.Count > 0) {
                        if (_inputBuffer[0] == KeyCode.A) {
                            if (Editor.Anim.Settings.IsRotated) {
                                ToggleMirrorX();
                            } else {
                                ToggleMirrorDiamondY();
                            }

                            _inputBuffer.Clear();
                        } else if (_inputBuffer[0] == KeyCode.D) {
                            if (Editor.Anim.Settings.IsRotated) {
                                ToggleMirrorY();
                            } else {
                                ToggleMirrorDiamondX();
                            }

                            _inputBuffer.Clear();
                        } else {
                            _inputBuffer.Insert(0, KeyCode.W);
                            _inputTimer = 0f;
                        }
                    } else {
                        _inputBuffer.Insert(0, KeyCode.W);
                        _inputTimer = 0f;
                    }
                }
            }

            // The hotkeys are checked whether or not Space is held. Repeated presses cycle through
            // none, then diamond only, then straight only, then all four, then none again. Any
            // other mix of flags goes straight to none.
            if (HotkeyManager.MirrorToggleModes) {
                if (MirrorDiamondX && MirrorDiamondY && !MirrorX && !MirrorY) {
                    Editor.CommandHandler.BeginCommand(new SwitchMirrorModeCommand(true, true, false, false));
                } else if (!MirrorDiamondX && !MirrorDiamondY && MirrorX && MirrorY) {
                    Editor.CommandHandler.BeginCommand(new SwitchMirrorModeCommand(true, true, true, true));
                } else if (!MirrorX && !MirrorY && !MirrorDiamondX && !MirrorDiamondY) {
                    Editor.CommandHandler.BeginCommand(new SwitchMirrorModeCommand(false, false, true, true));
                } else {
                    Editor.CommandHandler.BeginCommand(new SwitchMirrorModeCommand(false, false, false, false));
                }
            } else if (HotkeyManager.MirrorToggleAll) {
                // If any flag is on, everything is switched off; only when all four are off does
                // this switch everything on.
                if (MirrorX || MirrorY || MirrorDiamondX || MirrorDiamondY) {
                    Editor.CommandHandler.BeginCommand(new SwitchMirrorModeCommand(false, false, false, false));
                } else {
                    Editor.CommandHandler.BeginCommand(new SwitchMirrorModeCommand(true, true, true, true));
                }
            } else if (HotkeyManager.MirrorToggleHoriz) {
                ToggleMirrorX();
            } else if (HotkeyManager.MirrorToggleVert) {
                ToggleMirrorY();
            }
        }

        /// <summary>
        /// Assigns the properties directly, without going through CommandHandler as the toggles do.
        /// </summary>
        public void LoadSettings(EditorSettingsData settings) {
            MirrorX = settings.MirrorX;
            MirrorY = settings.MirrorY;
            MirrorDiamondX = settings.MirrorDiamondX;
            MirrorDiamondY = settings.MirrorDiamondY;
        }

        public void SaveSettings(EditorSettingsData settings) {
            settings.MirrorX = MirrorX;
            settings.MirrorY = MirrorY;
            settings.MirrorDiamondX = MirrorDiamondX;
            settings.MirrorDiamondY = MirrorDiamondY;
        }

        public void AssignDefaultSettings(EditorSettingsData settings) {
            settings.MirrorX = false;
            settings.MirrorY = false;
            settings.MirrorDiamondX = false;
            settings.MirrorDiamondY = false;
        }
        #endregion

        /// <summary>
        /// Leaves the properties unchanged here. It passes all four current values, in the order X,
        /// Y, DiamondX, DiamondY, with only X negated, to a command begun on CommandHandler. The
        /// other three toggles follow the same pattern.
        /// </summary>
        public void ToggleMirrorX() {
            var newMirrorX = !MirrorX;
            Editor.CommandHandler.BeginCommand(new SwitchMirrorModeCommand(newMirrorX, MirrorY, MirrorDiamondX, MirrorDiamondY));
        }

        public void ToggleMirrorY() {
            var newMirrorY = !MirrorY;
            Editor.CommandHandler.BeginCommand(new SwitchMirrorModeCommand(MirrorX, newMirrorY, MirrorDiamondX, MirrorDiamondY));
        }

        public void ToggleMirrorDiamondX() {
            var newMirrorDiamondX = !MirrorDiamondX;
            Editor.CommandHandler.BeginCommand(new SwitchMirrorModeCommand(MirrorX, MirrorY, newMirrorDiamondX, MirrorDiamondY));
        }

        public void ToggleMirrorDiamondY() {
            var newMirrorDiamondY = !MirrorDiamondY;
            Editor.CommandHandler.BeginCommand(new SwitchMirrorModeCommand(MirrorX, MirrorY, MirrorDiamondX, newMirrorDiamondY));
        }

        /// <summary>
        /// A single list is shared by every Get*Pos method. Each call clears it and returns the
        /// same instance, so a caller must read or copy the result before calling any of them
        /// again. A result outside the canvas is left out, so the list can be empty.
        /// </summary>
        private readonly List<IntVector2> _positions = new List<IntVector2>();
        public List<IntVector2> GetXMirroredPos(IntVector2 pp) {
            _positions.Clear();
            // Without rotation this reflects across the vertical centre line: with Width 16, x 3
            // becomes 12. With RotationMirroring it reflects through the centre point instead, for
            // example (3, 2) becomes (12, 7) when Height is 10.
            var mirrorPos = Editor.MenuPanel.RotationMirroring ? new IntVector2(Editor.Anim.Width - 1 - pp.x, Editor.Anim.Height - 1 - pp.y) : new IntVector2(Editor.Anim.Width - 1 - pp.x, pp.y);
            if (CanvasPanel.IsPixelPosInBounds(mirrorPos)) {
                _positions.Add(mirrorPos);
            }
            return _positions;
        }

        public List<IntVector2> GetYMirroredPos(IntVector2 pp) {
            _positions.Clear();
            // Without rotation this reflects across the horizontal centre line: with Height 10, y
            // 2 becomes 7. With rotation it gives the same centre-point reflection as
            // GetXMirroredPos.
            var mirrorPos = Editor.MenuPanel.RotationMirroring ? new IntVector2(Editor.Anim.Width - 1 - pp.x, Editor.Anim.Height - 1 - pp.y) : new IntVector2(pp.x, Editor.Anim.Height - 1 - pp.y);
            if (CanvasPanel.IsPixelPosInBounds(mirrorPos)) {
                _positions.Add(mirrorPos);
            }
            return _positions;
        }

        public List<IntVector2> GetBothMirroredPos(IntVector2 pp) {
            _positions.Clear();

            if (Editor.MenuPanel.RotationMirroring) {
                // With rotation, two quarter-turn images are produced. On an 8 by 8 canvas, (1, 2)
                // gives (5, 1) here.
                IntVector2 mirrorPos = new IntVector2(Editor.Anim.Height - 1 - pp.y, pp.x);
                if (CanvasPanel.IsPixelPosInBounds(mirrorPos)) {
                    _positions.Add(mirrorPos);
                }
            
                mirrorPos = new IntVector2(Editor.Anim.Width - 1 - pp.y, Editor.Anim.Height - 1 - pp.x);
                // The two steps reduce to (y, Height-1-x), the opposite quarter turn. On the 8 by
                // 8 canvas, (1, 2) gives (2, 6).
                mirrorPos = new IntVector2(Editor.Anim.Width - 1 - mirrorPos.x, mirrorPos.y);

                if (CanvasPanel.IsPixelPosInBounds(mirrorPos)) {
                    _positions.Add(mirrorPos);
                } 
            } else {
                // Without rotation, one centre-point reflection is produced: on an 8 by 8 canvas,
                // (1, 2) becomes (6, 5).
                IntVector2 mirrorPos = new IntVector2(Editor.Anim.Width - 1 - pp.x, Editor.Anim.Height - 1 - pp.y);
                if (CanvasPanel.IsPixelPosInBounds(mirrorPos)) {
                    _positions.Add(mirrorPos);
                }
            }

            return _positions;
        }

        public List<IntVector2> GetXMirroredPosDiamond(IntVector2 pp) {
            _positions.Clear();
            // Without rotation this reflects across the anti-diagonal, (Width-1-y, Height-1-x): on
            // an 8 by 8 canvas, (1, 2) becomes (5, 6). Width and Height trade places in the
            // rotated formula.
            var mirrorPos = Editor.MenuPanel.RotationMirroring ? new IntVector2(Editor.Anim.Height - 1 - pp.x, Editor.Anim.Width - 1 - pp.y) : new IntVector2(Editor.Anim.Width - 1 - pp.y, Editor.Anim.Height - 1 - pp.x);
            if (CanvasPanel.IsPixelPosInBounds(mirrorPos)) {
                _positions.Add(mirrorPos);
            }
            return _positions;
        }

        public List<IntVector2> GetYMirroredPosDiamond(IntVector2 pp) {
            _positions.Clear();
            // Without rotation this swaps the coordinates, reflecting across the main diagonal:
            // (1, 2) becomes (2, 1). With rotation it reflects through the centre point.
            var mirrorPos = Editor.MenuPanel.RotationMirroring ? new IntVector2(Editor.Anim.Width - 1 - pp.x, Editor.Anim.Height - 1 - pp.y) : new IntVector2(pp.y, pp.x);
            if (CanvasPanel.IsPixelPosInBounds(mirrorPos)) {
                _positions.Add(mirrorPos);
            }
            return _positions;
        }

        public List<IntVector2> GetBothMirroredPosDiamond(IntVector2 pp) {
            _positions.Clear();
            
            // With rotation, both quarter-turn images are produced, as in GetBothMirroredPos.
            // Without rotation, one centre-point reflection is produced.
            if (Editor.MenuPanel.RotationMirroring) {
                IntVector2 mirrorPos = new IntVector2(Editor.Anim.Height - 1 - pp.y, pp.x);
                if (CanvasPanel.IsPixelPosInBounds(mirrorPos)) {
                    _positions.Add(mirrorPos);
                }

                mirrorPos = new IntVector2(Editor.Anim.Width - 1 - pp.y, Editor.Anim.Height - 1 - pp.x);
                mirrorPos = new IntVector2(Editor.Anim.Width - 1 - mirrorPos.x, mirrorPos.y);
                if (CanvasPanel.IsPixelPosInBounds(mirrorPos)) {
                    _positions.Add(mirrorPos);
                }
            } else {
                IntVector2 mirrorPos = new IntVector2(Editor.Anim.Width - 1 - pp.x, Editor.Anim.Height - 1 - pp.y);
                if (CanvasPanel.IsPixelPosInBounds(mirrorPos)) {
                    _positions.Add(mirrorPos);
                }
            }

            return _positions;
        }

        /// <summary>
        /// Both branches compute the same pair, (y, Height-1-x) and (Height-1-y, x), so
        /// RotationMirroring does not change the result here. On an 8 by 8 canvas, (1, 2) gives (2,
        /// 6) and (5, 1).
        /// </summary>
        public List<IntVector2> GetAllMirroredPos(IntVector2 pp) {
            _positions.Clear();
            if (Editor.MenuPanel.RotationMirroring) {
                IntVector2 mirrorPos = new IntVector2(Editor.Anim.Width - 1 - pp.y, Editor.Anim.Height - 1 - pp.x);
                mirrorPos = new IntVector2(Editor.Anim.Width - 1 - mirrorPos.x, mirrorPos.y);
                if (CanvasPanel.IsPixelPosInBounds(mirrorPos)) {
                    _positions.Add(mirrorPos);
                }
            
                mirrorPos = new IntVector2(pp.x, Editor.Anim.Height - 1 - pp.y);
                mirrorPos = new IntVector2(mirrorPos.y, mirrorPos.x);
                if (CanvasPanel.IsPixelPosInBounds(mirrorPos)) {
                    _positions.Add(mirrorPos);
                } 
            } else {
                IntVector2 mirrorPos = new IntVector2(Editor.Anim.Width - 1 - pp.y, Editor.Anim.Height - 1 - pp.x);
                mirrorPos = new IntVector2(Editor.Anim.Width - 1 - mirrorPos.x, mirrorPos.y);
                if (CanvasPanel.IsPixelPosInBounds(mirrorPos)) {
                    _positions.Add(mirrorPos);
                }

                mirrorPos = new IntVector2(pp.x, Editor.Anim.Height - 1 - pp.y);
                mirrorPos = new IntVector2(mirrorPos.y, mirrorPos.x);
                if (CanvasPanel.IsPixelPosInBounds(mirrorPos)) {
                    _positions.Add(mirrorPos);
                }
            }

            return _positions;
        }

        /// <summary>
        /// This list is shared and cleared in the same way as _positions. The single-step rect
        /// helpers always add exactly one rect and do no bounds check.
        /// </summary>
        private readonly List<IntRect> _rects = new List<IntRect>();
        public List<IntRect> GetHorizontallyMirroredIntRect(IntRect rect) {
            _rects.Clear();
            // The new xMin is Width - xMin - width, so the span keeps its size on the opposite
            // side. With Width 16, a rect at xMin 2 and width 3 covers columns 2 to 4, and its
            // mirror starts at 11 and covers 11 to 13.
            _rects.Add(Editor.MenuPanel.RotationMirroring ? new IntRect(Editor.Anim.Width - rect.xMin - rect.width, Editor.Anim.Height - rect.yMin - rect.height, rect.width, rect.height) : new IntRect(Editor.Anim.Width - rect.xMin - rect.width, rect.yMin, rect.width, rect.height));
            
            return _rects;
        }

        public List<IntRect> GetVerticallyMirroredIntRect(IntRect rect) {
            _rects.Clear();
            // Same as the horizontal case on the y axis: with Height 10, yMin 1 and height 2 gives
            // yMin 7.
            _rects.Add(Editor.MenuPanel.RotationMirroring ? new IntRect(Editor.Anim.Width - rect.xMin - rect.width, Editor.Anim.Height - rect.yMin - rect.height, rect.width, rect.height) : new IntRect(rect.xMin, Editor.Anim.Height - rect.yMin - rect.height, rect.width, rect.height));
            
            return _rects;
        }

        public List<IntRect> GetBothMirroredIntRect(IntRect rect) {
            _rects.Clear();
            // Both branches add the same centre-point reflection, flipping the rect on both axes.
            if (Editor.MenuPanel.RotationMirroring) {
                _rects.Add(new IntRect(Editor.Anim.Width - rect.xMin - rect.width, Editor.Anim.Height - rect.yMin - rect.height, rect.width, rect.height));
            } else {
                _rects.Add(new IntRect(Editor.Anim.Width - rect.xMin - rect.width, Editor.Anim.Height - rect.yMin - rect.height, rect.width, rect.height));
            }
            return _rects;
        }

        public List<IntRect> GetHorizontallyMirroredIntRectDiamond(IntRect rect) {
            _rects.Clear();
            if (Editor.MenuPanel.RotationMirroring) {
                // Reflection turns the far corner into the near one, so the new position is built
                // from XMaxYMax. Without rotation the axes swap, so width and height trade places
                // too.
                _rects.Add(new IntRect(new IntVector2(Editor.Anim.Height - 1 - rect.XMaxYMax.x, Editor.Anim.Width - 1 - rect.XMaxYMax.y), new IntVector2(rect.width, rect.height)));
            } else {
                _rects.Add(new IntRect(new IntVector2(Editor.Anim.Width - 1 - rect.XMaxYMax.y, Editor.Anim.Height - 1 - rect.XMaxYMax.x), new IntVector2(rect.height, rect.width)));
            }
            return _rects;
        }

        public List<IntRect> GetVerticallyMirroredIntRectDiamond(IntRect rect) {
            _rects.Clear();
            if (Editor.MenuPanel.RotationMirroring) {
                _rects.Add(new IntRect(new IntVector2(Editor.Anim.Width - 1 - rect.XMaxYMax.x, Editor.Anim.Height - 1 - rect.XMaxYMax.y), new IntVector2(rect.width, rect.height)));
            } else {
                // Without rotation the rect is transposed: its min corner's coordinates are
                // swapped and so are its width and height.
                _rects.Add(new IntRect(new IntVector2(rect.XMinYMin.y, rect.XMinYMin.x), new IntVector2(rect.height, rect.width)));
            }
            
            return _rects;
        }

        public List<IntRect> GetBothMirroredIntRectDiamond(IntRect rect) {
            _rects.Clear();

            // The first result is copied because the next helper call clears and refills _rects.
            // Enumerating _rects directly while that happens would throw
            // InvalidOperationException.
            var firstMirroredRects = new List<IntRect>();
            firstMirroredRects.AddRange(GetVerticallyMirroredIntRectDiamond(rect));

            foreach (var r in firstMirroredRects) {
                var secondMirroredRects = new List<IntRect>();
                secondMirroredRects.AddRange(GetHorizontallyMirroredIntRectDiamond(r));
                _rects.Clear(); // the helper refilled the shared list with what secondMirroredRects holds

                foreach (var r2 in secondMirroredRects) {
                    _rects.Add(r2);                   
                }
            }
            
            return _rects;
        }

        /// <summary>
        /// Applies the horizontal diamond mirror first, then the straight vertical mirror to each
        /// result. It copies results to fresh lists for the same reason as above.
        /// </summary>
        public List<IntRect> GetAllMirroredIntRect1(IntRect rect) {
            _rects.Clear();

            var firstMirroredRects = new List<IntRect>();
            firstMirroredRects.AddRange(GetHorizontallyMirroredIntRectDiamond(rect));

            foreach (var r in firstMirroredRects) {
                var secondMirroredRects = new List<IntRect>();
                secondMirroredRects.AddRange(GetVerticallyMirroredIntRect(r));
                _rects.Clear(); // the helper refilled the shared list with what secondMirroredRects holds

                foreach (var r2 in secondMirroredRects) {
                    _rects.Add(r2);                   
                }
            }
            
            return _rects;
        }

        /// <summary>
        /// The reverse pairing: the straight horizontal mirror first, then the vertical diamond
        /// mirror.
        /// </summary>
        public List<IntRect> GetAllMirroredIntRect2(IntRect rect) {
            _rects.Clear();

            var firstMirroredRects = new List<IntRect>();
            firstMirroredRects.AddRange(GetHorizontallyMirroredIntRect(rect));

            foreach (var r in firstMirroredRects) {
                var secondMirroredRects = new List<IntRect>();
                secondMirroredRects.AddRange(GetVerticallyMirroredIntRectDiamond(r));
                _rects.Clear(); // the helper refilled the shared list with what secondMirroredRects holds

                foreach (var r2 in secondMirroredRects) {
                    _rects.Add(r2);                   
                }
            }
            
            return _rects;
        }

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
