using System;
using System.Windows.Forms;

namespace Sellano.Common.UI
{
    /// <summary>
    /// A form that moves and resizes its registered controls when it is resized
    /// </summary>
    public class ResizableForm : Form
    {
        /// <summary>
        /// Created on the first registration, so the form's size at that moment becomes the
        /// reference for every rule.
        /// </summary>
        private ResizeController _resizeController;

        /// <summary>
        /// Registers a control to be moved or resized by the given rule; the form's size at the first call is the reference size
        /// </summary>
        protected void RegisterControlForResize(Control control, ResizeBehaviorType type)
        {
            if (_resizeController == null)
            {
                _resizeController = new ResizeController(this);
            }
            _resizeController.RegisterControlForResize(control, type);
        }

        protected override void OnResize(EventArgs e)
        {
            // The base call comes first, so Resize subscribers run before the registered controls
            // are moved.
            base.OnResize(e);
            // Resizes before any registration leave controls untouched.
            if (_resizeController != null)
            {
                _resizeController.OnResize();
            }
        }
    }
}
