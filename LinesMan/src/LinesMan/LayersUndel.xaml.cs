/*
 * Lists only the deleted layers, with the DEL prefix removed, so "_DEL_Trip" is shown as "Trip".
 * OK returns the selected bare names through Layers.NameTable in LayTab, and the dialog result is
 * true.
 */
using System.Data;
using System.Linq;
using System.Windows;

namespace LinesMan
{
    /// <summary>
    /// LayersUndel.xaml の相互作用ロジック
    /// 削除したレイヤを、"_DEL_" を除いた TITLE で選択する。
    /// </summary>
    public partial class LayersUndel : Window
    {
        // OK で選択したレイヤ（列 name、"_DEL_" なし）。キャンセルでは null のまま
        public DataTable LayTab = null;
        public bool recall = false;

        public LayersUndel()
        {
            InitializeComponent();
            foreach (string title in Layers.Titles().Where(t => t.StartsWith(Layers.DEL)))
            {
                listBox.Items.Add(title.Substring(Layers.DEL.Length));
            }
        }

        private void button_OK(object sender, RoutedEventArgs e)
        {
            LayTab = Layers.NameTable(listBox.SelectedItems.Cast<string>());
            DialogResult = true;
        }
    }
}
