/*
 * Lets the user pick layers, which are the distinct TITLE values of table SHOT in LM.DB, and hides
 * the layers already deleted. Titles reads the values and NameTable wraps the chosen ones in a
 * one-column DataTable that OK leaves in LayTab. The Delete button does not remove rows: it
 * renames the selected titles in one transaction. LayersUndel reuses Titles, NameTable and DEL, so
 * a deleted layer can only be found again while both dialogs use the same prefix.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Windows;

namespace LinesMan
{
    /// <summary>
    /// Layers.xaml の相互作用ロジック
    /// 登録済みのレイヤ（SHOT の TITLE）を選択する。削除したレイヤの TITLE には "_DEL_" が付く。
    /// </summary>
    public partial class Layers : Window
    {
        /// <summary>
        /// Any title that starts with this prefix is treated as deleted; for example "Trip" is
        /// stored as "_DEL_Trip" after deletion.
        /// </summary>
        public const string DEL = "_DEL_";

        // OK で選択したレイヤ（列 name）。キャンセルでは null のまま
        public DataTable LayTab = null;
        // 削除後に一覧を開き直す
        public bool recall = false;

        public Layers()
        {
            InitializeComponent();
            // Titles returns the titles already sorted by the query, so the list keeps that order.
            foreach (string title in Titles().Where(t => !t.StartsWith(DEL)))
            {
                listBox.Items.Add(title);
            }
        }

        // SHOT に登録されている TITLE の一覧
        public static List<string> Titles()
        {
            List<string> titles = new List<string>();
            // The path is joined by plain concatenation, so DataPath must end with a separator:
            // "C:\data\" gives "C:\data\LM.DB".
            string strConn = "Data Source=" + Properties.Settings.Default.DataPath + "LM.DB";
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(strConn))
                {
                    using (SQLiteDataAdapter adapter = new SQLiteDataAdapter("select distinct TITLE from SHOT order by TITLE", conn))
                    {
                        DataTable table = new DataTable();
                        // The connection is not opened here; Fill opens it for the query and
                        // closes it again.
                        adapter.Fill(table);
                        foreach (DataRow dr in table.Rows)
                        {
                            titles.Add(dr["TITLE"].ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is shown to the user and not thrown, so callers get an empty list in
                // that case.
                MessageBox.Show(ex.Message);
            }
            return titles;
        }

        // 列 name のテーブル
        public static DataTable NameTable(IEnumerable<string> names)
        {
            // The one column is named "name" and holds strings; an empty sequence gives the column
            // with no rows.
            DataTable table = new DataTable();
            table.Columns.Add("name");
            foreach (string name in names)
            {
                table.Rows.Add(name);
            }
            return table;
        }

        // 写真フォルダをファイルごと削除する
        public static void Delete(string path)
        {
            // The delete is recursive, so files and subfolders go too; a missing folder throws
            // DirectoryNotFoundException to the caller.
            Directory.Delete(path, true);
        }

        private void button_OK(object sender, RoutedEventArgs e)
        {
            // With nothing selected, LayTab is an empty table and the dialog still returns true.
            LayTab = NameTable(listBox.SelectedItems.Cast<string>());
            DialogResult = true;
        }

        private void button_Delete(object sender, RoutedEventArgs e)
        {
            // With no selection, the method returns and leaves the dialog open.
            if (0 == listBox.SelectedItems.Count)
            {
                return;
            }
            // 選択したレイヤの TITLE に "_DEL_" を付ける（復元で元に戻す）
            string strConn = "Data Source=" + Properties.Settings.Default.DataPath + "LM.DB";
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(strConn))
                {
                    conn.Open();
                    // All renames commit together; an exception before Commit disposes the
                    // transaction uncommitted, so no title changes.
                    using (SQLiteTransaction tr = conn.BeginTransaction())
                    {
                        foreach (string title in listBox.SelectedItems)
                        {
                            using (SQLiteCommand Com = conn.CreateCommand())
                            {
                                // The rename hits every SHOT row with that title, not just one.
                                Com.CommandText = "update SHOT set TITLE = @NEWTITLE where TITLE = @TITLE";
                                Com.Parameters.Add(new SQLiteParameter("@NEWTITLE", DEL + title));
                                Com.Parameters.Add(new SQLiteParameter("@TITLE", title));
                                Com.ExecuteNonQuery();
                            }
                        }
                        tr.Commit();
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message);
            }
            // This is set even when the update failed and its message was shown.
            recall = true;
            DialogResult = false;
        }
    }
}
