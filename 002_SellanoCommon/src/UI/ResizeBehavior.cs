/*
 * Keeps child controls laid out relative to a parent control as the parent resizes.
 * RegisterControlForResize records a rule per control, with the gap measured against the parent at
 * that moment, and splits combined types into one rule per axis. OnResize walks the rules in
 * registration order and recomputes each control's size or position from the parent's current
 * size. ScaleUp rules instead scale from the parent size captured when the ResizeController was
 * built, so the controller must be created while the parent still has its initial size.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Sellano.Common.UI
{
    /// <summary>
    /// Holds one rule: the control, how it responds, and the gap it keeps from the parent.
    /// </summary>
    class ResizeBehavior
    {
        public Control Control { get; private set; }
        public ResizeBehaviorType Type { get; private set; }
        public int Delta { get; private set; }

        /// <summary>
        /// Snapshot of the control's bounds at registration, built as a new Control whose text is
        /// the original's name. ScaleControl reads its location and size as the unscaled baseline.
        /// </summary>
        public Control originalControlSize { get; set; }
            
        internal ResizeBehavior(Control control, ResizeBehaviorType type, int delta)
        {
            Control = control;

            originalControlSize = new Control(control.Name,control.Left,control.Top,control.Width,control.Height);
            Type = type;
            // Only the magnitude of the gap is kept.
            Delta = Math.Abs(delta);
        }
    }
    public class ResizeController
    {
        private readonly Control _parentControl;
        private readonly List<ResizeBehavior> _resizeRules;

        /// <summary>
        /// Parent size at construction, used as the baseline for the ScaleUp ratios.
        /// </summary>
        private Size _originalParentSize;
        public ResizeController(Control parentControl)
        {
            _parentControl = parentControl;

            _originalParentSize = new Size(
                _parentControl.Size.Width,
                _parentControl.Size.Height);

            _resizeRules = new List<ResizeBehavior>();
        }

        /// <summary>
        /// Each rule stores a gap measured now, so register controls after the control and the
        /// parent have their initial layout. For GrowRight with a parent width of 800 and a control
        /// width of 600, the gap is 200. Move rules measure from the control's left or top edge
        /// instead, so X 700 in an 800-wide parent gives 100.
        /// </summary>
        public void RegisterControlForResize(Control control, ResizeBehaviorType type)
        {

            switch (type)
            {
                case ResizeBehaviorType.GrowRight:
                    _resizeRules.Add(new ResizeBehavior(control, type,
                        _parentControl.Width - control.Width));
                    break;
                case ResizeBehaviorType.GrowDown:
                    _resizeRules.Add(new ResizeBehavior(control, type,
                        _parentControl.Height - control.Height));
                    break;
                // Combined types become two single-axis rules, so OnResize handles width and
                // height independently.
                case ResizeBehaviorType.GrowRightAndDown:
                    _resizeRules.Add(new ResizeBehavior(control,
                        ResizeBehaviorType.GrowRight, _parentControl.Width - control.Width));
                    _resizeRules.Add(new ResizeBehavior(control,
                        ResizeBehaviorType.GrowDown, _parentControl.Height - control.Height));
                    break;
                case ResizeBehaviorType.MoveRight:
                    _resizeRules.Add(new ResizeBehavior(control, type,
                        _parentControl.Width - control.Location.X));
                    break;
                case ResizeBehaviorType.MoveDown:
                    _resizeRules.Add(new ResizeBehavior(control, type,
                        _parentControl.Height - control.Location.Y));
                    break;
                case ResizeBehaviorType.MoveRightAndDown:
                    _resizeRules.Add(new ResizeBehavior(control,
                        ResizeBehaviorType.MoveRight, _parentControl.Width - control.Location.X));
                    _resizeRules.Add(new ResizeBehavior(control,
                        ResizeBehaviorType.MoveDown, _parentControl.Height - control.Location.Y));
                    break;
                case ResizeBehaviorType.MoveCenterJustifiedHorizontal:
                    // Centering needs no gap, so 0 is stored.
                    _resizeRules.Add(new ResizeBehavior(control, ResizeBehaviorType.MoveCenterJustifiedHorizontal, 0));
                    break;
                case ResizeBehaviorType.MoveCenterJustifiedHorizontalAndDown:
                    _resizeRules.Add(new ResizeBehavior(control, ResizeBehaviorType.MoveCenterJustifiedHorizontal, 0));
                    _resizeRules.Add(new ResizeBehavior(control, ResizeBehaviorType.MoveDown, (_parentControl.Height - control.Location.Y)));
                    break;
                case ResizeBehaviorType.ScaleUp:
                    // ScaleControl computes the result from the saved original bounds and the
                    // parent's original size.
                    _resizeRules.Add(new ResizeBehavior(control, ResizeBehaviorType.ScaleUp, _parentControl.Width - control.Width));
                    break;
                default:
                    // Unrecognised types throw before any rule is added.
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        /// <summary>
        /// Rules apply in registration order, and a control with two rules gets both, one per axis.
        /// </summary>
        public void OnResize()
        {
            if (_resizeRules == null)
                return;

            foreach (var rule in _resizeRules)
            {
                var control = rule.Control;
                switch (rule.Type)
                {
                    case ResizeBehaviorType.GrowRight:
                        // Keeps the width gap: with a gap of 200, a parent grown to 1000 gives a
                        // width of 800.
                        control.Width = _parentControl.Width - rule.Delta;
                        break;
                    case ResizeBehaviorType.GrowDown:
                        control.Height = _parentControl.Height - rule.Delta;
                        break;
                    case ResizeBehaviorType.GrowRightAndDown:
                        control.Width = _parentControl.Width - rule.Delta;
                        control.Height = _parentControl.Height - rule.Delta;
                        break;
                    case ResizeBehaviorType.MoveRight:
                        // Keeps the distance from the parent's right edge to the control's left
                        // edge: a gap of 100 in a 1000-wide parent puts X at 900.
                        control.Location = new Point(
                            _parentControl.Width - rule.Delta,
                            control.Location.Y
                            );
                        break;
                    case ResizeBehaviorType.MoveDown:
                        control.Location = new Point(
                            control.Location.X,
                            _parentControl.Height - rule.Delta
                            );
                        break;

                    case ResizeBehaviorType.MoveRightAndDown:
                        control.Location = new Point(
                            control.Location.X,
                            control.Location.Y
                            );
                        break;

                    case ResizeBehaviorType.MoveCenterJustifiedHorizontal:

                        // Integer division centres the control, rounding down: a parent of 801 and
                        // a control of 200 give X 300.
                        control.Location = new Point(
                            (_parentControl.Width-control.Width)/2,
                            control.Location.Y
                            );
                        break;
                    case ResizeBehaviorType.MoveCenterJustifiedHorizontalAndDown:
                        control.Location = new Point(
                            (_parentControl.Width - control.Width) / 2,
                            control.Location.Y
                            );
                        control.Location = new Point(
                            control.Location.X,
                            _parentControl.Height - rule.Delta
                            );
                        break;
                    case ResizeBehaviorType.ScaleUp:
                        ScaleControl(rule);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Scales position and size by how much the parent has grown since the controller was
        /// created. With an original parent of 800x600 that is now 1000x750, both factors are 1.25.
        /// A control originally at (100, 80) sized 200x50 then moves to (125, 100) and becomes
        /// 250x62, because Math.Round rounds 62.5 to the even 62.
        /// </summary>
        void ScaleControl(ResizeBehavior rule)
        {
            int currentFormWidth, currentFormHeight;

            currentFormWidth = _parentControl.Size.Width;
            currentFormHeight = _parentControl.Size.Height;

            double widthScale = (double)currentFormWidth / (double)_originalParentSize.Width;
            double heightScale = (double)currentFormHeight / (double)_originalParentSize.Height;

            var originalControl = rule.originalControlSize;
            var ratio = (double)originalControl.Size.Width / (double)originalControl.Size.Height;
            var controlToScale = rule.Control;

            int newXLocation, newY, newWidth, newHeight;
            newXLocation = (int)Math.Round(originalControl.Location.X * widthScale);
            newY = (int)Math.Round(originalControl.Location.Y * heightScale);

            // Controls whose type name contains "iButton" keep their original width-to-height
            // ratio, with the height following the scaled width. A 200x50 control with a width
            // factor of 1.25 becomes 250 wide and 62 high, whatever the height factor is.
            if (controlToScale.GetType().ToString().Contains("iButton"))
            {
                newWidth = (int)Math.Round(originalControl.Size.Width * widthScale);
                newHeight = (int)Math.Round(newWidth / ratio);
            }
            else
            {
                newWidth = (int)Math.Round(originalControl.Size.Width * widthScale);
                newHeight = (int)Math.Round(originalControl.Size.Height * heightScale);
            }
            controlToScale.Location = new Point(newXLocation, newY);
            controlToScale.Size = new Size(newWidth, newHeight);
        }
    }

}
