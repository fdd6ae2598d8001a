/*
 * A modal picker for a level. The first four buttons store 0 to 3 in NewLEV and close with a true
 * result, while button4 closes with false and leaves NewLEV at -1. Setting DialogResult closes a
 * window shown with ShowDialog, so callers should read NewLEV only after ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Data.SQLite;
using System.Windows.Forms;

namespace LinesMan
{
    /// <summary>
    /// DiagEdit.xaml の相互作用ロジック
    /// </summary>
    public partial class DiagEdit : Window
    {
        public int NewLEV=-1;
        public DiagEdit()
        {
            InitializeComponent();
            NewLEV = -1;
        }

        private void button0_Click(object sender, RoutedEventArgs e)
        {
            NewLEV = 0;
            DialogResult = true;
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            NewLEV = 1;
            DialogResult = true;
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            NewLEV = 2;
            DialogResult = true;
        }

        private void button3_Click(object sender, RoutedEventArgs e)
        {
            NewLEV = 3;
            DialogResult = true;
        }

        private void button4_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
