/*
 * Lets the user keep named map views in the BOOKMARK table of the SQLite file LM.DB, found under
 * the configured data path. When the window initializes it fills Books and lists each row's name,
 * so every list index points at the row with the same index in Books. Rename and delete first edit
 * rows in Books, then push them through a command-builder adapter, then reload the list. Saving
 * reads the position and zoom of the main window's MainMap and SubMap, and double-clicking a
 * bookmark writes the stored values back to both maps.
 */
using System;
using System.Data.SQLite;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LinesMan
{
    /// <summary>
    /// BookMark.xaml の相互作用ロジック
    /// </summary>
    public partial class BookMark : Window
    {
        /// <summary>
        /// The application's main window, kept so the handlers can read and move its two maps.
        /// </summary>
        MainWindow mainWindow;
        /// <summary>
        /// Holds every BOOKMARK row in the order shown in listBox; the rename, delete and jump
        /// handlers index it with listBox.SelectedIndex.
        /// </summary>
        DataTable Books = new DataTable();
        public BookMark()
        {
            Application application = Application.Current;
            // Application.MainWindow is cast to MainWindow here, so the bookmark window depends on
            // that window type being the application's main window.
            mainWindow = (MainWindow)application.MainWindow;

            InitializeComponent();
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {

                //-------名前重複チェック-------

                string strPath = Properties.Settings.Default.DataPath + "LM.DB";
                string strConn = "Data Source=" + strPath;

                try
                {

                    using (SQLiteConnection conn = new SQLiteConnection(strConn))
                    {
                        // The name is trimmed before the lookup, so "Home " is checked as "Home",
                        // matching the name that is inserted later.
                        using (SQLiteDataAdapter adapter = new SQLiteDataAdapter("select * from BOOKMARK where name = @name", conn))
                        {
                            adapter.SelectCommand.Parameters.Add(new SQLiteParameter("@name", textBox.Text.Trim()));

                            // コマンドビルダの生成
                            using (SQLiteCommandBuilder builder = new SQLiteCommandBuilder(adapter))
                            {
                                // データセットに反映   
                                DataTable table = new DataTable();
                                // Fill returns the number of rows it loaded, so any nonzero count
                                // means a bookmark with this trimmed name already exists.
                                if (0 != adapter.Fill(table))
                                {
                                    System.Windows.MessageBox.Show("同じ名前で既に登録済です。（名前を変更してください)", "BookMark", MessageBoxButton.OK);
                                    // Returning here leaves the window open so the user can type
                                    // another name.
                                    return;
                                }
                            }
                        }
                    }
                    
                    // Setting DialogResult marks the dialog as accepted, but the method keeps
                    // running, so the insert below still happens.
                    DialogResult = true;

                    using (SQLiteConnection cnct = new SQLiteConnection(strConn))
                    {
                        using (SQLiteCommand sqc = cnct.CreateCommand())
                        {
                            cnct.Open();

                            sqc.Connection = cnct;

                            // Longitude goes into the x columns, latitude into the y columns and
                            // zoom into the z columns, for both the main map and the sub map.
                            sqc.Parameters.Add(new SQLiteParameter("@MX", mainWindow.MainMap.Position.Lng));
                            sqc.Parameters.Add(new SQLiteParameter("@MY", mainWindow.MainMap.Position.Lat));
                            sqc.Parameters.Add(new SQLiteParameter("@MZ", mainWindow.MainMap.Zoom));
                            sqc.Parameters.Add(new SQLiteParameter("@SX", mainWindow.SubMap.Position.Lng));
                            sqc.Parameters.Add(new SQLiteParameter("@SY", mainWindow.SubMap.Position.Lat));
                            sqc.Parameters.Add(new SQLiteParameter("@SZ", mainWindow.SubMap.Zoom));
                            sqc.Parameters.Add(new SQLiteParameter("@name", textBox.Text.Trim()));

                            SQLiteDataAdapter adpt = new SQLiteDataAdapter();

                            sqc.CommandText = "INSERT INTO  BOOKMARK (name,main_x,main_y,main_z,sub_x,sub_y,sub_z) VALUES(@name,@MX,@MY,@MZ,@SX,@SY,@SZ)";

                            adpt.InsertCommand = sqc;
                            int rp;
                            // ExecuteNonQuery returns the number of affected rows, so a single-row
                            // insert succeeds only when it returns 1.
                            rp = adpt.InsertCommand.ExecuteNonQuery();

                            if (rp == 1)
                            {
                                System.Windows.MessageBox.Show("登録完了しました", "BookMark");

                                // The name is compared after trimming and upper-casing, so
                                // "startup" or " Startup " also updates the saved start position
                                // and zooms.
                                if (textBox.Text.Trim().ToUpper() == "STARTUP")
                                {
                                    Properties.Settings.Default.StartY = mainWindow.MainMap.Position.Lat;
                                    Properties.Settings.Default.StartX = mainWindow.MainMap.Position.Lng;
                                    Properties.Settings.Default.StartZMain = mainWindow.MainMap.Zoom;
                                    Properties.Settings.Default.StartY = mainWindow.MainMap.Position.Lat;
                                    Properties.Settings.Default.StartX = mainWindow.MainMap.Position.Lng;
                                    Properties.Settings.Default.StartZSub = mainWindow.SubMap.Zoom;
                                    Properties.Settings.Default.Save();
                                    System.Windows.MessageBox.Show("起動座標の変更を行いました", "BookMark");
                                }
 
                            }
                            else
                            {
                                System.Windows.MessageBox.Show("登録失敗しました", "BookMark");
                            }

                            cnct.Close();
                        }
                    }

                }

                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            Window parentWindow = Application.Current.MainWindow;


            // Places this window 150 units right of and 100 units below the main window's top-left
            // corner.
            Left = parentWindow.Left + 150;
            Top = parentWindow.Top + 100;

            // Both the list and Books are cleared before the refill, so repeated calls from the
            // rename and delete handlers rebuild matching lists at the same indexes.
            listBox.Items.Clear();
            Books.Clear();

            //データベース接続
            string strPath = Properties.Settings.Default.DataPath + "LM.DB";
            string strConn = "Data Source=" + strPath;

            try
            {

                using (SQLiteConnection conn = new SQLiteConnection(strConn))
                {
                    using (SQLiteDataAdapter adapter = new SQLiteDataAdapter("select * from BOOKMARK", conn))
                    {


                        using (SQLiteCommandBuilder builder = new SQLiteCommandBuilder(adapter))
                        {
                            // The command builder is not used in this method; Fill alone loads
                            // every BOOKMARK row into Books.
                            adapter.Fill(Books);

                            foreach (System.Data.DataRow row in Books.Rows)
                            {
                                listBox.Items.Add(row["name"]);
                            }


                        }
                    }
                }


            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }


        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Closes the window as cancelled.
            DialogResult = false;
        }

        private void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // A SelectedIndex of -1 means nothing is selected, so there is no row to act on.
            if (-1 == listBox.SelectedIndex)
            {
                return;
            }

            TextInput dialog = new TextInput();
            // The rename dialog opens pre-filled with the selected row's current name.
            dialog.textBox.Text = Books.Rows[listBox.SelectedIndex]["name"].ToString();
            dialog.Owner = this;

            string strPath = Properties.Settings.Default.DataPath + "LM.DB";
            string strConn = "Data Source=" + strPath;


            // ShowDialog returns a nullable bool; the rename happens only when it is true.
            if (dialog.ShowDialog().Value)
            {

                // Only the in-memory row is changed here; the Update call below writes it to the
                // file.
                Books.Rows[listBox.SelectedIndex]["name"] = dialog.textBox.Text;

                string strSql = "select * from BOOKMARK";

                try
                {
                    using (SQLiteConnection conn = new SQLiteConnection(strConn))
                    {
                        using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(strSql, conn))
                        {
                            using (SQLiteCommandBuilder builder = new SQLiteCommandBuilder(adapter))
                            {
                                // The builder creates an UPDATE statement from the "select * from
                                // BOOKMARK" query, and Update sends every modified row in Books
                                // through it.
                                adapter.Update(Books);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }

                // Reloads Books and the list from the database so they match what was saved; an
                // error caught above still leads to this reload.
                Window_Initialized(sender, e);
            }
        }

        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            if (-1 == listBox.SelectedIndex)
            {
                return;
            }

            // Delete only marks the row as deleted inside Books; the DELETE statement runs when
            // Update is called below.
            Books.Rows[listBox.SelectedIndex].Delete();

            string strSql = "select * from BOOKMARK";
            string strPath = Properties.Settings.Default.DataPath + "LM.DB";
            string strConn = "Data Source=" + strPath;

            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(strConn))
                {
                    using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(strSql, conn))
                    {
                        using (SQLiteCommandBuilder builder = new SQLiteCommandBuilder(adapter))
                        {
                            adapter.Update(Books);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            // Reloading rebuilds the list from the database, so the deleted name drops out and the
            // indexes line up with Books again.
            Window_Initialized(sender, e);

        }

        private void listBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (-1 != listBox.SelectedIndex)
            {
                // PointLatLng takes latitude first, so the y column comes before the x column;
                // each cast unboxes the stored value and needs it to load as a double.
                mainWindow.MainMap.Position = new GMap.NET.PointLatLng((double)Books.Rows[listBox.SelectedIndex]["main_y"], (double)Books.Rows[listBox.SelectedIndex]["main_x"]);
                mainWindow.MainMap.Zoom = (double)Books.Rows[listBox.SelectedIndex]["main_z"];
                mainWindow.SubMap.Position = new GMap.NET.PointLatLng((double)Books.Rows[listBox.SelectedIndex]["sub_y"], (double)Books.Rows[listBox.SelectedIndex]["sub_x"]);
                mainWindow.SubMap.Zoom = (double)Books.Rows[listBox.SelectedIndex]["sub_z"];

            }
            // The window closes as accepted even when nothing is selected and the maps stay
            // unchanged.
            DialogResult = true;
        }

        private void Grid_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            // Closes the window as accepted without changing the maps.
            DialogResult = true;
        }
    }
}
