using System.Windows.Forms;

namespace Nameless.Libraries.HoukagoTeaTime.Yui.Dialogs
{
    /// <summary>
    /// A window with a progress bar, shown while a long command works.
    /// </summary>
    public class WorkingDialog : Form
    {
        #region Private Fields
        private readonly ProgressBar bar;
        #endregion

        #region Constructor
        public WorkingDialog()
        {
            Text = "Procesando...";
            Width = 320;
            Height = 80;
            bar = new ProgressBar { Dock = DockStyle.Fill, Minimum = 0, Maximum = 100 };
            Controls.Add(bar);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Shows how much of the work is done.
        /// </summary>
        /// <param name="percent">The percentage done, from 0 to 100.</param>
        public void SetBar(int percent)
        {
            bar.Value = System.Math.Max(0, System.Math.Min(100, percent));
            Application.DoEvents();
        }
        #endregion
    }
}
