/*
 * A dialog whose OK sets DialogResult true, closing the window and making ShowDialog report true.
 */
using System.Windows;

namespace LinesMan
{
    /// <summary>
    /// Setting.xaml の相互作用ロジック
    /// </summary>
    public partial class Setting : Window
    {
        public Setting()
        {
            InitializeComponent();
        }

        private void button_OK(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
