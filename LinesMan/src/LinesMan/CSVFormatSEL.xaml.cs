/*
 * A dialog whose OK button only closes it; DialogResult is never set, so ShowDialog returns false.
 */
using System.Windows;

namespace LinesMan
{
    /// <summary>
    /// CSVFormatSEL.xaml の相互作用ロジック
    /// </summary>
    public partial class CSVFormatSEL : Window
    {
        public CSVFormatSEL()
        {
            InitializeComponent();
        }

        private void button_OK(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
