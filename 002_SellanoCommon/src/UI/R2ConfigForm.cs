/*
 * A resizable configuration window holding one tab with a server connection control. Saving is
 * handed to that control: OnSaveClick asks it to save, and the form closes only when the control
 * raises OnEventSaveCompleted. The size right after InitializeComponent becomes a minimum that
 * OnResize enforces. ResizeFormBasedOnColumnData sets the form width to fit a grid's columns.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace Sellano.Common.UI
{
    public partial class R2ConfigForm : ResizableForm
    {
        protected TabControl TabControlMain;
        private TabPage tabPageAppServer;
        protected R2ServerConnectionControl ServerConnectionControl;

        private readonly int _minAppWidth;
        private readonly int _minAppHeight;

        public R2ConfigForm()
        {
            InitializeComponent();

            ServerConnectionControl.OnEventSaveCompleted += OnSaveCompleted;

            // The minimum is read after InitializeComponent, so it is the designer-set size and
            // not zero.
            _minAppWidth = Width;
            _minAppHeight = Height;

            //Apply anchoring logic as per requirement
            RegisterControlForResize(TabControlMain, ResizeBehaviorType.GrowRightAndDown);
            RegisterControlForResize(ServerConnectionControl, ResizeBehaviorType.GrowRightAndDown);
        }

        protected void OnSaveClick(object sender, EventArgs eventArgs)
        {
            ServerConnectionControl.SaveServerConfigFromUI();
        }

        protected void OnSaveCompleted(object sender, EventArgs eventArgs)
        {
            Close();
        }

        protected override void OnResize(EventArgs e)
        {
            if (Width < _minAppWidth)
            {
                Width = _minAppWidth;
            }

            if (Height < _minAppHeight)
            {
                Height = _minAppHeight;
            }

            base.OnResize(e);
        }

        protected void ResizeFormBasedOnColumnData(DataGridView dataGrid)
        {
            // Despite the names, every value here is a width. The method starts from the form
            // width not taken by the grid. Each column adds its width plus 1, the grid adds 2, and
            // a visible vertical scroll bar adds its width.
            var totalHeight = Width - dataGrid.Width;
            var gridHeight = dataGrid.Columns.Cast<DataGridViewColumn>().Sum(column => column.Width + 1);
            gridHeight += 2;

            var vScrollBar = dataGrid.Controls.OfType<VScrollBar>().First();
            totalHeight += vScrollBar.Visible ? vScrollBar.Width : 0;

            // For example, with a form 600 wide, a grid 500 wide and columns of 100 and 200: 101 +
            // 201 + 2 = 304, plus 100 outside the grid gives 404. That value is then raised to at
            // least the minimum width and capped at the room between the form's left edge and the
            // primary screen's right edge.
            var newHeight = gridHeight + totalHeight;
            newHeight = Math.Max(newHeight, _minAppWidth);
            newHeight = Math.Min(newHeight, Screen.PrimaryScreen.Bounds.Width - Location.X);

            Width = newHeight;
        }
    }
}
