using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Cydevel.Wpf.Helpers.Controls
{
    /// <summary>
    /// A small Windows Forms window with a text and a marquee bar, for work done before or
    /// beside the WPF windows; it runs on its own thread.
    /// </summary>
    public class SimpleProgressBox : Form
    {
        private readonly System.Windows.Forms.Label _label;

        public SimpleProgressBox()
        {
            _label = new System.Windows.Forms.Label
            {
                Dock = DockStyle.Top,
                Height = 40,
                TextAlign = ContentAlignment.MiddleCenter
            };
            var bar = new System.Windows.Forms.ProgressBar
            {
                Dock = DockStyle.Top,
                Style = ProgressBarStyle.Marquee
            };

            Controls.Add(bar);
            Controls.Add(_label);
            ClientSize = new Size(360, 72);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Label
        {
            get => _label.Text;
            set => _label.Text = value;
        }
    }
}
