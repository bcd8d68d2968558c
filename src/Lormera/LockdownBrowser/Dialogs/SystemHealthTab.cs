/*
 * A tab page holding one flow layout panel that fills it and stacks added controls; Clear and
 * Dispose dispose every added control before emptying the panel.
 */
using System.Linq;
using System.Windows.Forms;

namespace Lormera.LockdownBrowser.Dialogs
{
    public class SystemHealthTab : TabPage
    {
        private FlowLayoutPanel flowLayoutPanel;

        public SystemHealthTab()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            Clear();
            flowLayoutPanel.Dispose();
            base.Dispose(disposing);
        }

        public void Add(Control control)
        {
            flowLayoutPanel.Controls.Add(control);
            control.Disposed += ControlDisposed;
        }

        private static void ControlDisposed(object sender, System.EventArgs e)
        {
        }

        public void Clear()
        {
            // Copied to an array first because disposing a control removes it from its parent's
            // Controls, which would change the collection mid-loop.
            foreach (Control control in flowLayoutPanel.Controls.Cast<Control>().ToArray())
            {
                control.Dispose();
            }
            flowLayoutPanel.Controls.Clear();
        }

        private void InitializeComponent()
        {
            flowLayoutPanel = new FlowLayoutPanel();
            SuspendLayout();

            // 
            // flowLayoutPanel
            // 
            flowLayoutPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            flowLayoutPanel.Cursor = Cursors.Arrow;
            flowLayoutPanel.Location = new System.Drawing.Point(0, 0);
            flowLayoutPanel.Name = "flowLayoutPanel";
            flowLayoutPanel.Size = ClientSize;
            flowLayoutPanel.TabIndex = 0;
            Controls.Add(flowLayoutPanel);

            ResumeLayout(false);
        }
    }
}
