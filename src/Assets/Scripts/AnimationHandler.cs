/*
 * Drives frame playback for the editor. On each update it first advances playback while playing,
 * then reads the play hotkey. Playback adds elapsed time against the current frame's duration and
 * steps frames through the frame panel according to the animation's loop mode. The play hotkey
 * toggles playback only on a short tap, so holding it together with a mirror hotkey neither starts
 * nor stops the animation. The loop mode lives on the animation's settings and is copied to and
 * from editor settings data.
 */
using UnityEngine;

namespace ValbeVan
{
    public class AnimationHandler : IHandler
    {
        /// <summary>
        /// Resolved from the singleton on every access, so the handler holds no editor reference of
        /// its own.
        /// </summary>
        public Editor Editor => Editor.Instance;

        /// <summary>
        /// Time spent in the current frame, in the same units as dt and the frame's Time;
        /// HandleTimer subtracts one frame duration each time that duration is reached.
        /// </summary>
        public float Timer { get; private set; }

        public bool IsPlaying { get; private set; }
    
        /// <summary>
        /// Defaults to false, so ping-pong started on a middle frame first runs backward; it flips
        /// at either end and StartPlaying does not reset it.
        /// </summary>
        private bool _pingPongForward;

        /// <summary>
        /// Counts down while the play hotkey is held; a value above zero at release means the press
        /// was short enough to count as a tap.
        /// </summary>
        private float _playButtonTimer = 0f;
        private const float PLAY_BUTTON_TIME = .2f; // how long to hold down space until the animation starts

        public void Setup() { }
    
        public void StartInit() { }

        public void FinishInit() { }

        /// <summary>
        /// Playback is advanced before input is read, so a frame step and a toggle can both happen
        /// in the same update.
        /// </summary>
        public void OnUpdate(float dt)
        {
            if (IsPlaying) HandleTimer(dt);
            HandleKeyboardInput(dt);
        }

        /// <summary>
        /// Increments animation timer and controls frame flow.
        /// </summary>
        private void HandleTimer(float dt)
        {
            // At most one frame is stepped per call, and surplus time carries into the next frame.
            // Example: frame Time 0.1, Timer 0.08 and dt 0.05 give 0.13, one step, and 0.03
            // carried over.
            Timer += dt;
            if (Timer >= Editor.CurrentFrameData.Time)
            {
                Timer -= Editor.CurrentFrameData.Time; // don't set to 0 because not perfectly accurate
                if (Editor.Anim.Settings.LoopMode == LoopMode.Loop)
                {
                    GoToNextFrame();
                }
                else if (Editor.Anim.Settings.LoopMode == LoopMode.PlayOnce)
                {
                    // PlayOnce stops only after the last frame's own duration has passed, leaving
                    // the last frame on screen.
                    if (Editor.CurrentFrameNum < Editor.Anim.NumFrames - 1)
                    {
                        GoToNextFrame();
                    }
                    else
                    {
                        IsPlaying = false; // stop the animation
                    }
                }
                else if (Editor.Anim.Settings.LoopMode == LoopMode.PingPong)
                {
                    // With frames 0..3 the sequence is 0,1,2,3,2,1,0,1 and so on. The turn-around
                    // step moves straight off an end frame, so each end frame is shown once per
                    // bounce.
                    if (_pingPongForward)
                    {
                        if (Editor.CurrentFrameNum < Editor.Anim.NumFrames - 1)
                        {
                            GoToNextFrame();
                        }
                        else
                        {
                            GoToPrevFrame();
                            _pingPongForward = false;
                        }
                    }
                    else
                    {
                        if (Editor.CurrentFrameNum > 0)
                        {
                            GoToPrevFrame();
                        }
                        else
                        {
                            GoToNextFrame();
                            _pingPongForward = true;
                        }
                    }
                }
            }
        }

        private void HandleKeyboardInput(float dt)
        {
            // don't do anything if we're browsing files
            if (Editor.JsonHandler.IsBrowsingFiles || Editor.IsEditingPixels)
            {
                return; // return instead of continue because we want the timer to behave properly
            }
            
            // toggle the animation (timer crap is so that it doesn't toggle when pressing mirror X/Y)
            if (HotkeyManager.TogglePlayAnimationUp)
            {
                // Example: pressing sets the countdown to 0.2. Holding for 0.15 leaves 0.05, and
                // the release toggles. Holding for 0.3 leaves -0.1, and the release does nothing.
                if (_playButtonTimer > 0) // still more time to wait
                {
                    if (IsPlaying)
                    {
                        Pause();
                    }
                    else
                    {
                        StartPlaying();
                    }
                }
            }
            else if (HotkeyManager.TogglePlayAnimationDown)
            {
                // start the timer
                _playButtonTimer = PLAY_BUTTON_TIME;
            }
            else if (HotkeyManager.TogglePlayAnimation)
            {
                // Zeroing the countdown, rather than decrementing it, makes sure this release
                // cannot toggle, however briefly the key was held.
                if (HotkeyManager.ToggleMirrorX || HotkeyManager.ToggleMirrorY) // user is trying to mirror
                {
                    _playButtonTimer = 0f;
                }
                else
                {
                    _playButtonTimer -= dt;
                }
            }
        }

        public void StartPlaying()
        {
            IsPlaying = true;
            
            // if current frame is last frame and loop mode is play once, reset the current frame
            if (Editor.Anim.Settings.LoopMode == LoopMode.PlayOnce
                && Editor.Anim.NumFrames > 1 && Editor.CurrentFrameNum == Editor.Anim.NumFrames - 1)
            {
                // Going through the command handler puts the jump to frame 0 on the undo stack,
                // and it also interrupts any command that is running.
                Editor.CommandHandler.BeginCommand(
                    new SetCurrentFrameNumCommand(0)); // we want the animation to be undoable in this case
            }
            
            // Reset after the possible jump, so the starting frame is shown for its full Time.
            Timer = 0f;
        }

        public void SetLoopMode(LoopMode loopMode)
        {
            Editor.Anim.Settings.LoopMode = loopMode;
        }

        public void ToggleLoopMode()
        {
            // Cycles Loop, PlayOnce, PingPong, then back to Loop; any other value is left as it
            // is.
            if (Editor.Anim.Settings.LoopMode == LoopMode.Loop) SetLoopMode(LoopMode.PlayOnce);
            else if (Editor.Anim.Settings.LoopMode == LoopMode.PlayOnce) SetLoopMode(LoopMode.PingPong);
            else if (Editor.Anim.Settings.LoopMode == LoopMode.PingPong) SetLoopMode(LoopMode.Loop);
        }

        /// <summary>
        /// CommandHandler calls this after every undo or redo step.
        /// </summary>
        public void Pause()
        {
            IsPlaying = false;
        }

        private void GoToPrevFrame()
        {
            Editor.FramePanel.GoToPrevFrame();
        }
        
        private void GoToNextFrame()
        {
            Editor.FramePanel.GoToNextFrame();
        }

        /// <summary>
        /// The loop mode is stored on the animation but persisted through editor settings: load
        /// copies it in, and save copies it out.
        /// </summary>
        public void LoadSettings(EditorSettingsData settings)
        {
            Editor.Anim.Settings.LoopMode = settings.LoopMode;
        }

        public void SaveSettings(EditorSettingsData settings)
        {
            settings.LoopMode = Editor.Anim.Settings.LoopMode;
        }

        public void AssignDefaultSettings(EditorSettingsData settings)
        {
            // The settings argument is not read; the default is written straight to the animation.
            Editor.Anim.Settings.LoopMode = LoopMode.Loop;
        }

        /// <summary>
        /// The change notifications and Refresh need no work here, because HandleTimer reads the
        /// current frame from the editor on every update.
        /// </summary>
        public void FrameContentsChanged(int frameNum) { }

        public void FrameNumChanged(int newFrameNum) { }

        public void LayerContentsChanged(int layerNum) { }

        public void LayerNumChanged(int layerNum) { }

        public void Refresh() { }
    }
}
