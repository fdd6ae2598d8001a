using System;
using System.Windows;

namespace LinesMan
{
    /// <summary>
    /// ProcessingSplash.xaml の相互作用ロジック
    /// </summary>
    public partial class ProcessingSplash : Window
    {
        public bool complete = false;
        private Action work;

        public ProcessingSplash(string message, Action work)
        {
            InitializeComponent();
            this.message.Text = message;
            this.work = work;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The work uses the main window's controls and message boxes, so it runs here on the
            // UI thread, once the message is shown.
            work();
            complete = true;
            Close();
        }
    }
}
