/*
 * A dialog whose OK button sets DialogResult to true, which closes it and makes ShowDialog return
 * true.
 */
using System.Windows;

namespace LinesMan
{
    /// <summary>
    /// LicenseREG.xaml の相互作用ロジック
    /// </summary>
    public partial class LicenseREG : Window
    {
        public LicenseREG()
        {
            InitializeComponent();
        }

        private void button_OK(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
