/*
 * Resizes the frame panel by whole rows and columns while the user drags one of its corners,
 * ending when the right mouse button is released. The panel's rows, columns, position and scale
 * are saved at construction. Each Update adds the mouse movement to a running delta; once the
 * delta reaches a frame's width or height, one column or row is added or removed and that amount
 * is taken back off the delta. On release the command finishes if the grid changed, storing the
 * new values for Redo, and otherwise cancels back to the saved values.
 */
using UnityEngine;

namespace ValbeVan
{
    public class ResizeFramePanelCommand : Command
    {
        private readonly PanelCorner _corner;

        private Vector2 _lastMousePos;

        /// <summary>
        /// Mouse movement not yet turned into a row or column change; AdjustColumns and AdjustRows
        /// pull it back toward zero after each step.
        /// </summary>
        private Vector2 _currDelta;

        private readonly int _oldNumRows;

        private readonly int _oldNumColumns;

        private readonly float _oldWindowRectPosX;

        private readonly float _oldWindowRectPosY;

        private readonly float _oldScale;

        private int _newNumRows;

        private int _newNumColumns;

        private float _newWindowRectPosX;

        private float _newWindowRectPosY;

        private float _newScale;

        public ResizeFramePanelCommand(PanelCorner corner)
        {
            CommandType = CommandType.ResizeFramePanel;
            _corner = corner;
            _lastMousePos = Editor.MousePosGUI;
            _oldNumRows = FramePanel.NumRows;
            _oldNumColumns = FramePanel.NumColumns;
            _oldWindowRectPosX = FramePanel.WindowRect.x;
            _oldWindowRectPosY = FramePanel.WindowRect.y;
            _oldScale = FramePanel.Scale;
        }

        public FramePanel FramePanel
        {
            get { return Editor.FramePanel; }
        }

        public override void Begin()
        {
            FramePanel.IsBeingResized = true;
        }

        public override void Update(float dt)
        {
            if (Input.GetMouseButtonUp((int)MouseButton.Right))
            {
                // A release with the row and column counts unchanged cancels, restoring every
                // saved value.
                if (FramePanel.NumRows == _oldNumRows && FramePanel.NumColumns == _oldNumColumns)
                {
                    Cancel();
                }
                else
                {
                    Finish();
                }
            }
            else
            {
                _currDelta += Editor.MousePosGUI - _lastMousePos;
                var frameWidth = FramePanel.GetFrameSize().x;
                var frameHeight = FramePanel.GetFrameSize().y;
                if (Mathf.Abs(_currDelta.x) >= frameWidth)
                {
                    // Grows when the dragged corner moves outward (rightward for a right corner,
                    // leftward for a left corner) and shrinks otherwise. At most one column
                    // changes per Update, so a fast drag catches up over later frames.
                    AdjustColumns((FramePanel.IsRightCorner(_corner) && _currDelta.x > 0)||(FramePanel.IsLeftCorner(_corner) && _currDelta.x < 0) ? 1 : -1, FramePanel.IsLeftCorner(_corner), frameWidth);
                }

                if (Mathf.Abs(_currDelta.y) >= frameHeight)
                {
                    AdjustRows((FramePanel.IsBottomCorner(_corner) && _currDelta.y > 0 || FramePanel.IsTopCorner(_corner) && _currDelta.y < 0) ? 1 : -1, FramePanel.IsTopCorner(_corner), frameHeight); 
                }

                // Updated every frame so that only new movement is added to the delta next time.
                _lastMousePos = Editor.MousePosGUI;
            }
        }

        private void AdjustColumns(int amount, bool fromLeft, float reqDelta)
        {
            // At the minimum, a shrink is ignored and the delta is not reduced, so it keeps
            // building while the user drags inward.
            if (FramePanel.NumColumns == FramePanel.MIN_COLUMNS && amount < 0)
            {
                return;
            }

            FramePanel.NumColumns += amount;
            FramePanel.Scale = FramePanel.WindowRect.height / FramePanel.AspectRatio.y;
            FramePanel.Refresh();
            if (fromLeft)
            {
                FramePanel.WindowRect.x += (FramePanel.GetFrameSize().x + FramePanel.BorderSize) * (amount > 0 ? -1 : 1);
            }
            // Takes one frame width off the delta toward zero. With frames 40 wide, a right-corner
            // drag of 45 adds a column and leaves 5; a left-corner drag of -45 also adds one and
            // leaves -5.
            _currDelta = new Vector2(_currDelta.x + reqDelta * (amount > 0 ? -1 : 1) * (fromLeft ? -1 : 1), _currDelta.y);
        }

        private void AdjustRows(int amount, bool fromTop, float reqDelta)
        {
            if (FramePanel.NumRows == FramePanel.MIN_ROWS && amount < 0)
            {
                return;
            }

            FramePanel.NumRows += amount;
            FramePanel.Scale = FramePanel.WindowRect.width / FramePanel.AspectRatio.x;
            FramePanel.Refresh();
            if (fromTop)
            {
                // Same rule as for columns: a step from a top corner also shifts the window
                // vertically by one frame height plus border.
                FramePanel.WindowRect.y += (FramePanel.GetFrameSize().y + FramePanel.BorderSize) * (amount > 0 ? -1 : 1);
            }
            _currDelta = new Vector2(_currDelta.x, _currDelta.y + reqDelta * (amount > 0 ? -1 : 1) * (fromTop ? -1 : 1));
        }

        public override void Undo()
        {
            FramePanel.NumRows = _oldNumRows;
            FramePanel.NumColumns = _oldNumColumns;
            FramePanel.WindowRect.x = _oldWindowRectPosX;
            FramePanel.WindowRect.y = _oldWindowRectPosY;
            FramePanel.Scale = _oldScale;
            FramePanel.Refresh();
        }

        public override void Redo()
        {
            FramePanel.NumRows = _newNumRows;
            FramePanel.NumColumns = _newNumColumns;
            FramePanel.WindowRect.x = _newWindowRectPosX;
            FramePanel.WindowRect.y = _newWindowRectPosY;
            FramePanel.Scale = _newScale;
            FramePanel.Refresh();
        }

        /// <summary>
        /// Restores the saved values directly and clears the resizing flag before the base cancel.
        /// </summary>
        public override void Cancel()
        {
            FramePanel.IsBeingResized = false;
            FramePanel.NumRows = _oldNumRows;
            FramePanel.NumColumns = _oldNumColumns;
            FramePanel.WindowRect.x = _oldWindowRectPosX;
            FramePanel.WindowRect.y = _oldWindowRectPosY;
            FramePanel.Scale = _oldScale;
            FramePanel.Refresh();
            base.Cancel();
        }

        /// <summary>
        /// Records the panel as it ends up, for Redo.
        /// </summary>
        public override void Finish()
        {
            FramePanel.IsBeingResized = false;
            _newNumRows = FramePanel.NumRows;
            _newNumColumns = FramePanel.NumColumns;
            _newWindowRectPosX = FramePanel.WindowRect.x;
            _newWindowRectPosY = FramePanel.WindowRect.y;
            _newScale = FramePanel.Scale;
            FramePanel.Refresh();
            base.Finish();
        }

        public override string ToString()
        {
            return "ResizeFramePanelCommand";
        }
    }
}
