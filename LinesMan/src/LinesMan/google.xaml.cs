/*
 * A window whose code only loads its XAML layout.
 */
using System.Windows;

namespace LinesMan
{
    /// <summary>
    /// google.xaml の相互作用ロジック
    /// </summary>
    public partial class google : Window
    {
        public google()
        {
            InitializeComponent();
        }
    }
}
