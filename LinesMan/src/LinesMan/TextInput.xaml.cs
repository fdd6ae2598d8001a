/*
 * A dialog whose OK button sets DialogResult true, so the window closes and ShowDialog returns
 * true.
 */
using System.Windows;

namespace LinesMan
{
    /// <summary>
    /// TextInput.xaml の相互作用ロジック
    /// </summary>
    public partial class TextInput : Window
    {
        public TextInput()
        {
            InitializeComponent();
        }

        private void button_OK(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
