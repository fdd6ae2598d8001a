/*
 * Runs the main ribbon window of a viewer for geotagged photo series. It keeps groups of JPEG
 * photos in a SQLite database (LM.DB, table SHOT) under the data folder and draws each group on a
 * GMap map as coloured lines offset left and right of the travelled path, plus icon markers. The
 * selected photo shows in a zoomable viewer that can step or play through the group with a
 * cross-fade. Construction runs in a fixed order: an optional wait for the previous process,
 * data-folder defaults, database creation and licence check in RibbonWindow_Activated, map setup,
 * pin-icon loading, then CSV format definitions. Registering a folder (RegNewData) fills SHOT from
 * EXIF data and ends in DB_Click, which redraws the chosen groups and records their titles in
 * RegLay. Clicking a line or icon, or loading a group, fills the parallel lists nameList,
 * timeList, rankList and posList that CurID indexes and that the playback handlers and CarDraw
 * read.
 */
namespace LinesMan
{
    using Microsoft.VisualBasic.FileIO;
    using ExifLib;
    using Microsoft.Win32;
    using GMap.NET.MapProviders;
    using GMap.NET.WindowsPresentation;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Net;
    using System.Windows.Controls;
    using System.Text;
    using System.Windows.Threading;
    using System.Reflection;
    using System.Windows.Forms;
    using System.Diagnostics;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Controls.Ribbon.RibbonWindow
    {
        /// <summary>
        /// Flag values for the dwFlags argument of the mouse_event import below: left button down,
        /// left button up, right button down and right button up.
        /// </summary>
        private const int MOUSEEVENTF_LEFTDOWN = 0x02;
        private const int MOUSEEVENTF_LEFTUP = 0x04;
        private const int MOUSEEVENTF_RIGHTDOWN = 0x08;
        private const int MOUSEEVENTF_RIGHTUP = 0x10;
        private const int WIDTH = 794;
        private const int HEIGHT = 1123;

        /// <summary>
        /// Imports the user32 mouse_event function, which synthesizes mouse button input from the
        /// MOUSEEVENTF flag values above.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll",
           CharSet = System.Runtime.InteropServices.CharSet.Auto,
           CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern void mouse_event(long dwFlags, long dx, long dy, long cButtons, long dwExtraInfo);

        /// <summary>
        /// Imports user32 SendMessage under its own name; MakeLParam further down packs two 16-bit
        /// values into the lParam form such messages take.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The route helper is used through three calls: InOut when grouping photos inside the
        /// clicked polygon, ParaLine when building the offset side lines in DB_Click, and getAngle
        /// when CarDraw turns the current-position arrow.
        /// </summary>
        private RouteLib RB = new RouteLib();
        /// <summary>
        /// Its calcDistHubeny result is summed for the ruler, for the per-level side totals and for
        /// the nearest-photo search; the ruler and totals display it with an m suffix.
        /// </summary>
        private coords CM = new coords();
        /// <summary>
        /// Marker for the current photo position. CarDraw removes the previous instance before
        /// adding a new one, and DB_Click also drops it from the map together with every other
        /// marker not tagged CSV:.
        /// </summary>
        GMap.NET.WindowsPresentation.GMapMarker Car = null;
        /// <summary>
        /// True when the program was started with /up. It keeps the update branch of
        /// RibbonWindow_Activated from launching the updater again in this run.
        /// </summary>
        private bool updated = false;

        /// <summary>
        /// Latitude and longitude under the mouse, refreshed by MainMap_MouseMove. It is the
        /// reference point for the nearest-photo search in RT_MouseLBDown and RT_MouseRBDown, and
        /// DistanceDisplay uses it as the moving end of the ruler line.
        /// </summary>
        private GMap.NET.PointLatLng CurPos;
        /// <summary>
        /// Pin images loaded in the constructor from the settings pinA, pinB, pinC, pinD and pinM;
        /// each stays null when its setting is empty. AppendSym picks one by a photo name's first
        /// letter: A uses BimA, B uses BimB, X uses BimC, Y uses BimD and M uses BimM.
        /// </summary>
        private BitmapImage BimA;
        private BitmapImage BimB;
        private BitmapImage BimC;
        private BitmapImage BimD;
        private BitmapImage BimM;
        /// <summary>
        /// Title of the group being registered. RegNewData sets it before handing its work to
        /// ProcessingSplash, and the delegate reads it from there.
        /// </summary>
        private string DistDir;

        /// <summary>
        /// Titles of the groups DB_Click last drew, rebuilt on each call. The polygon grouping and
        /// the viewer export both stop with a message while this list is empty.
        /// </summary>
        private List<string> RegLay = new List<string>();
        /// <summary>
        /// Clicked vertices for ruler mode (RULER) and polygon mode (PACKAGE). DistanceDisplay
        /// appends CurPos while either mode is on and removes the last element before it returns.
        /// </summary>
        private List<GMap.NET.PointLatLng> Distance = new List<GMap.NET.PointLatLng>();
        /// <summary>
        /// Lets MainMap_MouseMove ask for a data folder; it is cleared only after a folder has been
        /// chosen, so cancelling the dialog means it is asked again on the next mouse move.
        /// </summary>
        private bool dpcheck = true;

        /// <summary>
        /// Parallel per-photo lists for the selected group, in TM order, all indexed by CurID. A
        /// name gets an MM prefix when the row's LANE_NO is M, and callers strip MM again before
        /// building a file path.
        /// </summary>
        private List<string> nameList;
        private List<string> timeList;
        private List<string> rankList;
        private List<GMap.NET.PointLatLng> posList;
        /// <summary>
        /// Index of the photo now shown. Handlers that change it also refresh the photo labels from
        /// the same position in the lists.
        /// </summary>
        private int CurID;

        /// <summary>
        /// Images swapped into the play and reverse-play buttons. PLAY and PLAYBACK are the XAML
        /// images' first sources; the -ING versions are loaded from files and show that the timer
        /// is running in that direction.
        /// </summary>
        private ImageSource PLAY;
        private ImageSource PLAYBACK;
        private ImageSource PLAYING;
        private ImageSource BLEND_ON;
        private ImageSource BLEND_OFF;
        /// <summary>
        /// Cross-fade switch toggled by the V_BLEND button; while on, miniPitch is 0.1, so a photo
        /// change fades over ten steps instead of one.
        /// </summary>
        private bool BLEND;
        private ImageSource ToMain;
        private ImageSource PLAYBACKING;

        /// <summary>
        /// The line currently drawn for the ruler or polygon. DistanceDisplay removes and rebuilds
        /// it on each call, so only one exists at a time.
        /// </summary>
        private GMap.NET.WindowsPresentation.GMapRoute MeasureRT;

        /// <summary>
        /// Photo viewport state for PhotoDisp. CenterX and CenterY are the shown centre in image
        /// units, and Zoom is the visible fraction of the image, kept between 0.1 and 1.0 by the
        /// wheel handler.
        /// </summary>
        private double CenterX = 500d;
        private double CenterY = 500d;
        private double Zoom = 1d;
        /// <summary>
        /// Image units per pixel of the photo area, set by PhotoDisp; panning scales mouse movement
        /// by it.
        /// </summary>
        private double delta = 1d;

        /// <summary>
        /// The first timer advances one photo per tick during playback. The second steps the
        /// opacity of the front photo to produce the fade.
        /// </summary>
        private DispatcherTimer dispatcherTimer = new DispatcherTimer(DispatcherPriority.Normal);
        private DispatcherTimer dispatcherTimerMini = new DispatcherTimer(DispatcherPriority.Normal);
        /// <summary>
        /// Opacity of the front photo layer, from 0 to 1, and the amount added to it on each fade
        /// tick; the sign of deltaOpacity picks fade-in or fade-out.
        /// </summary>
        private double FrontOpacity = 1d;
        private double deltaOpacity = 1d;

        public MainWindow()
        {
            // The whole command line is searched, ignoring case, so /up anywhere counts. Argument
            // 2 is then read as the ID of a process to wait for before the old program file is
            // deleted.
            if (-1 != Environment.CommandLine.IndexOf("/up", StringComparison.CurrentCultureIgnoreCase))
            {
                updated = true;
                // Any failure here, such as a missing argument or a process that has already
                // exited, is ignored so that startup continues.
                try
                {
                    Process process = Process.GetProcessById(Convert.ToInt32(Environment.GetCommandLineArgs()[2]));
                    process.WaitForExit();
                }
                catch (Exception /* ex */ )
                {
                }
                // Runs after the wait, so the previous process has ended before its leftover file
                // is removed.
                File.Delete("Application.old");
            }

            this.InitializeComponent();
            // This version string is shown in the settings dialog and forms part of the update
            // address in RibbonWindow_Activated.
            Properties.Settings.Default.sysVersion = "V1.6";
            // An empty data path falls back to a RoadViewer folder under the roaming
            // application-data folder.
            if ("" == Properties.Settings.Default.DataPath)
            {
                Properties.Settings.Default.DataPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\RoadViewer\\";
            }
            // Every data file path is built by plain concatenation, such as DataPath + "LM.DB", so
            // the path must end in a backslash.
            if (!Properties.Settings.Default.DataPath.EndsWith("\\"))
            {
                Properties.Settings.Default.DataPath += "\\";
            }
            Properties.Settings.Default.Save();

            // Called directly so that the database and licence check run before the maps are set
            // up. Later Activated events return at once because isFirstActive is then false.
            RibbonWindow_Activated(null, null);

            //メインのMAPを定義
            MainMap.MapProvider = OpenCycleLandscapeMapProvider.Instance;
            // PointLatLng takes latitude first, so StartY holds the start latitude and StartX the
            // start longitude.
            MainMap.Position = new GMap.NET.PointLatLng(Properties.Settings.Default.StartY, Properties.Settings.Default.StartX);
            // Both maps cap zoom at 17, fetch tiles from the server and keep them in the local
            // cache.
            MainMap.MaxZoom = 17;
            MainMap.Zoom = Properties.Settings.Default.StartZMain;
            MainMap.Manager.Mode = GMap.NET.AccessMode.ServerAndCache;
            // The right button pans the map, which leaves the left button for ruler vertices and
            // for clicks on route lines and photo icons.
            MainMap.DragButton = MouseButton.Right;

            //サブのMAPを定義
            SubMap.MapProvider = OpenCycleMapProvider.Instance;
            SubMap.Position = new GMap.NET.PointLatLng(Properties.Settings.Default.StartY, Properties.Settings.Default.StartX);
            SubMap.MaxZoom = 17;
            SubMap.Zoom = Properties.Settings.Default.StartZSub;
            SubMap.Manager.Mode = GMap.NET.AccessMode.ServerAndCache;
            SubMap.DragButton = MouseButton.Right;

            // Only the main map gets mouse and position handlers here; the tile-load handlers
            // attached to both maps have empty bodies.
            MainMap.OnPositionChanged += new PositionChanged(MainMap_OnCurrentPositionChanged);
            MainMap.OnMapTypeChanged += new MapTypeChanged(MainMap_OnMapTypeChanged);
            MainMap.MouseMove += new System.Windows.Input.MouseEventHandler(MainMap_MouseMove);
            MainMap.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(MainMap_MouseLeftButtonDown);
            MainMap.MouseEnter += new System.Windows.Input.MouseEventHandler(MainMap_MouseEnter);
            MainMap.OnTileLoadComplete += new TileLoadComplete(MainMap_OnTileLoadComplete);
            MainMap.OnTileLoadStart += new TileLoadStart(MainMap_OnTileLoadStart);

            SubMap.OnTileLoadComplete += new TileLoadComplete(SubMap_OnTileLoadComplete);
            SubMap.OnTileLoadStart += new TileLoadStart(SubMap_OnTileLoadStart);

            //マップタイプをコンボボックスへセット
            comboBoxMapType.ItemsSource = GMapProviders.List;
            // Both combo boxes list every GMap provider by Name and start on the provider each map
            // was just given.
            comboBoxMapType.DisplayMemberPath = "Name";
            comboBoxMapType.SelectedItem = MainMap.MapProvider;

            comboBoxMapTypeS.ItemsSource = GMapProviders.List;
            comboBoxMapTypeS.DisplayMemberPath = "Name";
            comboBoxMapTypeS.SelectedItem = SubMap.MapProvider;

            // The zoom sliders take their range from the maps, which MainMap_OnMapTypeChanged
            // renews when the provider changes.
            sliderZoom.Maximum = MainMap.MaxZoom;
            sliderZoom.Minimum = MainMap.MinZoom;

            sliderZoomS.Maximum = SubMap.MaxZoom;
            sliderZoomS.Minimum = SubMap.MinZoom;

            // アイコンイメージ作成
            try
            {
                // All icon loads share one try block, so the first failure skips every image after
                // it and only the message box reports it.
                BitmapImage BIM;

                // The stopped-state icons are taken from the XAML images themselves, so the -ING
                // icons can later be swapped back.
                PLAY = V_PLAY.Source;
                PLAYBACK = V_PLAYBACK.Source;

                BIM = new BitmapImage();
                BIM.BeginInit();
                BIM.UriSource = new Uri("image/v_playing.png", UriKind.RelativeOrAbsolute);
                BIM.EndInit();
                PLAYING = BIM;

                BIM = new BitmapImage();
                BIM.BeginInit();
                BIM.UriSource = new Uri("image/v_playbacking.png", UriKind.RelativeOrAbsolute);
                BIM.EndInit();
                PLAYBACKING = BIM;

                BIM = new BitmapImage();
                BIM.BeginInit();
                BIM.UriSource = new Uri("image/v_playbacking.png", UriKind.RelativeOrAbsolute);
                BIM.EndInit();

                BIM = new BitmapImage();
                BIM.BeginInit();
                BIM.UriSource = new Uri("image/blendY.png", UriKind.RelativeOrAbsolute);
                BIM.EndInit();
                BLEND_ON = BIM;

                BIM = new BitmapImage();
                BIM.BeginInit();
                BIM.UriSource = new Uri("image/blendN.png", UriKind.RelativeOrAbsolute);
                BIM.EndInit();
                BLEND_OFF = BIM;

                // Each pin path that does not start with image/ is resolved to a full path against
                // the current directory; image/ paths stay relative.
                if ("" != Properties.Settings.Default.pinA)
                {
                    string fpath = Properties.Settings.Default.pinA;
                    if (!fpath.StartsWith("image/")) fpath = Path.GetFullPath(fpath);
                    BimA = new BitmapImage();
                    BimA.BeginInit();
                    BimA.UriSource = new Uri(fpath, UriKind.RelativeOrAbsolute);
                    BimA.EndInit();
                }

                if ("" != Properties.Settings.Default.pinB)
                {
                    string fpath = Properties.Settings.Default.pinB;
                    if (!fpath.StartsWith("image/")) fpath = Path.GetFullPath(fpath);
                    BimB = new BitmapImage();
                    BimB.BeginInit();
                    BimB.UriSource = new Uri(fpath, UriKind.RelativeOrAbsolute);
                    BimB.EndInit();
                }

                if ("" != Properties.Settings.Default.pinC)
                {
                    string fpath = Properties.Settings.Default.pinC;
                    if (!fpath.StartsWith("image/")) fpath = Path.GetFullPath(fpath);
                    BimC = new BitmapImage();
                    BimC.BeginInit();
                    BimC.UriSource = new Uri(fpath, UriKind.RelativeOrAbsolute);
                    BimC.EndInit();
                }

                if ("" != Properties.Settings.Default.pinD)
                {
                    string fpath = Properties.Settings.Default.pinD;
                    if (!fpath.StartsWith("image/")) fpath = Path.GetFullPath(fpath);
                    BimD = new BitmapImage();
                    BimD.BeginInit();
                    BimD.UriSource = new Uri(fpath, UriKind.RelativeOrAbsolute);
                    BimD.EndInit();
                }

                if ("" != Properties.Settings.Default.pinM)
                {
                    string fpath = Properties.Settings.Default.pinM;
                    if (!fpath.StartsWith("image/")) fpath = Path.GetFullPath(fpath);
                    BimM = new BitmapImage();
                    BimM.BeginInit();
                    BimM.UriSource = new Uri(fpath, UriKind.RelativeOrAbsolute);
                    BimM.EndInit();
                }
            }
            catch (Exception /* ex */ )
            {
                // Only the message is shown; pins not yet loaded stay null, and AppendSym then
                // falls back to the V_PIYO image.
                System.Windows.MessageBox.Show(this, "ImageFileReadError!");
            }

            //CSVフォーマット情報の読み込み
            KPFormatLoad();

            //タイマー処理の定義
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            // Both tick handlers are attached once here; V_STOP_MouseDown and V_SetNewPhoto start
            // and stop the timers.
            dispatcherTimerMini.Tick += new EventHandler(dispatcherTimerMini_Tick);

        }

        /// <summary>
        /// True until RibbonWindow_Activated has run to the end. Settings changes and a new data
        /// folder set it again to force another run.
        /// </summary>
        private bool isFirstActive = true;

        /// <summary>
        /// Ensures LM.DB exists, writes the lic registry value and runs the licence and update
        /// check; some paths end the process with Environment.Exit(-1).
        /// </summary>
        private void RibbonWindow_Activated(object sender, EventArgs e)
        {
            // Window activation calls this method repeatedly, so the early return limits the work
            // to the first call after each reset.
            if (isFirstActive == false)
            {
                return;
            }

            // The database always lives at DataPath + "LM.DB", the same path every other database
            // method in this window builds.
            string DBPath = Properties.Settings.Default.DataPath + "LM.DB";
            string ConStr = "Data Source=" + DBPath;

            //データベースが存在しない場合、または1000バイト未満の場合、データベースファイルを新規作成。
            bool qCreate = false;
            // A missing file or one smaller than 1000 bytes leads to table creation. If creation
            // throws, for example because a table already exists, only the exception message is
            // shown and startup continues.
            if (File.Exists(DBPath) == true)
            {
                FileInfo fi = new FileInfo(DBPath);
                if (1000 > fi.Length) qCreate = true;
            }
            else
            {
                qCreate = true;
            }

            if (true == qCreate)
            {

                try
                {
                    // The data folder may not exist yet, so it is created first; CreateDirectory
                    // does nothing for an existing folder.
                    Directory.CreateDirectory(Properties.Settings.Default.DataPath);
                    using (SQLiteConnection Con = new SQLiteConnection(ConStr))
                    {
                        Con.Open();
                        using (SQLiteCommand Com = Con.CreateCommand())
                        {
                            // Apart from ID, the columns have no declared type, which SQLite
                            // accepts.
                            Com.CommandText = "CREATE TABLE BOOKMARK(ID INTEGER PRIMARY KEY AUTOINCREMENT,NAME,main_x,main_y,main_z,sub_x,sub_y,sub_z)";
                            Com.ExecuteNonQuery();

                            // Here the column order is RV1, RV2, LV1, LV2, while the export copy
                            // creates LV before RV. Every INSERT names its columns, so the order
                            // makes no difference to the stored data.
                            Com.CommandText = "CREATE TABLE SHOT(ID INTEGER PRIMARY KEY AUTOINCREMENT,TITLE,TM,LANE_NO,LANE_NUM,PHOTO_NAME,LABEL,RV1,RV2,LV1,LV2,X,Y)";
                            Com.ExecuteNonQuery();
                        }
                        Con.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Failure is reported but not fatal; later queries against a missing SHOT
                    // table fail where they run.
                    System.Windows.MessageBox.Show(this, ex.Message);
                }
            }

            // レジストリ更新
            RegWrite(0);

            // 起動前の登録状態の確認
            AuthModule am = new AuthModule();
            // The licence result decides the path: a print error exits, the three unregistered
            // states open the code-entry loop, an available update may hand over to the updater,
            // and AUTH continues.
            switch (am.startCheck())
            {
                // Exits with code -1 and leaves the lic value at 0, since RegWrite(1) is never
                // reached.
                case AuthModule.ERR_PRINT:
                    Environment.Exit(-1);
                    break;
                // The loop runs until Regist accepts a code with 0. Cancelling the dialog ends the
                // process, so nothing past this block runs without a registration.
                case AuthModule.REG_NOLIC:  // 初回起動ライセンス未登録
                case AuthModule.REG_HWNG:   // ライセンス登録済みだが端末違い
                case AuthModule.REG_NODATA: // ライセンス登録済みだが当年度使用不可
                    {
                        // ライセンス登録ページの表示
                        for (; ; )
                        {
                            // A new dialog is built each time round, and startCheck is called
                            // again to choose its title text.
                            LicenseREG lr = new LicenseREG();
                            if (am.startCheck() == AuthModule.REG_NOLIC)
                                lr.Title.Content = "初回起動です（ライセンスコードを入力してください）";
                            if (am.startCheck() == AuthModule.REG_HWNG)
                                lr.Title.Content = "登録環境が異なります（ライセンスコードを入力してください）";

                            if (lr.ShowDialog() == true)
                            {
                                // The four entry boxes are joined with hyphens, e.g. AB, CD, EF
                                // and GH give AB-CD-EF-GH.
                                string LIC = lr.R1.Text + "-" + lr.R2.Text + "-" + lr.R3.Text + "-" + lr.R4.Text;
                                // 正しいライセンスだったら登録処理後「OK」で抜ける
                                if (am.Regist(LIC) == 0) break;
                                // 間違っていたらもう1度
                                System.Windows.MessageBox.Show(this, "正しいライセンスコードを入力してください", "登録エラー", MessageBoxButton.OK, MessageBoxImage.Warning);
                            }
                            else
                            {
                                // A cancelled or closed code dialog ends the program with exit
                                // code -1.
                                System.Windows.MessageBox.Show(this, "起動を中断します", "登録エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                                Environment.Exit(-1);
                            }
                        }
                    }
                    break;
                // Skipped when this run is itself the restart after an update (updated is true),
                // so the updater is not launched in a loop.
                case AuthModule.UPD_AVAL://有効なアップデイトファイルの存在
                    if (false == updated)
                    {
                        try
                        {
                            // The downloaded update.txt text is discarded; the call acts as a
                            // check that the version's update folder is reachable, and an
                            // exception skips the update.
                            WebClient client1 = new WebClient();
                            string URL = "http://updates.example/RV/update/";
                            client1.DownloadString(URL + Properties.Settings.Default.sysVersion + "/update.txt");
                            // Starts LinesmanUPD.exe from this assembly's folder with the quoted
                            // base address and version as its two arguments, then exits this
                            // process.
                            Process.Start(
                                  System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "/" + "LinesmanUPD.exe",
                                 "\"" + URL + "\" \"" + Properties.Settings.Default.sysVersion + "\"");
                            Environment.Exit(-1);
                        }
                        catch (Exception /* er */ )
                        {
                        }
                    }
                    break;
                case AuthModule.AUTH:
                    break;
            }
            // Marks completion in the registry: lic is 0 while the check runs and 1 once it has
            // passed.
            RegWrite(1);
            // Cleared only here, so an exit path leaves it set; the settings and data-folder paths
            // set it to true again before calling this method.
            isFirstActive = false;
            return;
        }

        /// <summary>
        /// Writes integer D as value lic under HKCU\Software\RoadViewer. CreateSubKey opens the key
        /// if it exists and creates it otherwise.
        /// </summary>
        private void RegWrite(int D)
        {
            Microsoft.Win32.RegistryKey aKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\RoadViewer");
            aKey.SetValue("lic", D);
            aKey.Close();
        }

        #region -- Event Procs --

        /// <summary>
        ///メインマップへカーソルが入ったとき：FOCUS　セット
        /// </summary>
        private void MainMap_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Focus matters because Window_KeyUp only pans or zooms while MainMap.IsFocused.
            MainMap.Focus();
        }

        /// <summary>
        ///マップのタイプチェンジ：ズームレンジを設定し直し
        /// </summary>
        private void MainMap_OnMapTypeChanged(GMapProvider type)
        {
            // Providers differ in their zoom range, so the slider bounds are copied again after a
            // switch.
            sliderZoom.Minimum = MainMap.MinZoom;
            sliderZoom.Maximum = MainMap.MaxZoom;
        }

        /// <summary>
        ///マップ上でのマウス制御
        /// </summary>
        private void MainMap_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(MainMap);
        }

        private void button13_Click(object sender, RoutedEventArgs e)
        {
            MainMap.ZoomAndCenterMarkers(null);
        }

        private void MainMap_OnTileLoadStart()
        {
        }

        private void MainMap_OnTileLoadComplete(long ElapsedMilliseconds)
        {

        }

        private void SubMap_OnTileLoadStart()
        {
        }

        private void SubMap_OnTileLoadComplete(long ElapsedMilliseconds)
        {
        }

        /// <summary>
        ///カーソル位置がチェンジしたときの処理
        /// </summary>
        private void MainMap_OnCurrentPositionChanged(GMap.NET.PointLatLng point)
        {
            // Shows the new map centre in the group header.
            mapgroup.Header = "gmap: " + point.ToString();
        }

        /// <summary>
        ///リロード処理
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            MainMap.ReloadMap();
        }

        /// <summary>
        ///ドラッグ処理の有効化
        /// </summary>
        private void checkBoxDragMap_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                MainMap.CanDragMap = true;
            }
            catch (Exception /* ex */ )
            {

            }
        }

        /// <summary>
        ///ドラッグ処理の無効化
        /// </summary>
        private void checkBoxDragMap_Unchecked(object sender, RoutedEventArgs e)
        {
            MainMap.CanDragMap = false;
        }


        private void button2_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        ///メインマップのズームレベルアップ
        /// </summary>
        private void czuZoomUp_Click(object sender, RoutedEventArgs e)
        {
            // The cast truncates before adding, so zoom 12.4 becomes 13 and 12 becomes 13: this
            // always lands on the next whole level.
            MainMap.Zoom = (int)(MainMap.Zoom) + 1;
        }

        /// <summary>
        ///メインマップのズームレベルダウン
        /// </summary>
        private void czuZoomDown_Click(object sender, RoutedEventArgs e)
        {
            // Adding 0.99 before truncating moves fractional zooms down to their floor: 12.4 gives
            // (int)13.39 - 1 = 12, while 12.0 gives (int)12.99 - 1 = 11.
            MainMap.Zoom = (int)(MainMap.Zoom + 0.99) - 1;
        }

        /// <summary>
        ///サブマップのズームレベルアップ
        /// </summary>
        private void czuZoomUp_ClickSub(object sender, RoutedEventArgs e)
        {
            // Same whole-level step as the main map: 9.7 becomes 10.
            SubMap.Zoom = (int)(SubMap.Zoom) + 1;
        }

        /// <summary>
        ///サブマップのズームレベルダウン
        /// </summary>
        private void czuZoomDown_ClickSub(object sender, RoutedEventArgs e)
        {
            // Same rule as the main map: 9.7 gives (int)10.69 - 1 = 9, and 9.0 gives 8.
            SubMap.Zoom = (int)(SubMap.Zoom + 0.99) - 1;
        }


        /// <summary>
        ///選択範囲のタイル先読み
        /// </summary>
        private void button3_Click(object sender, RoutedEventArgs e)
        {
            // The area comes from the map's own selection, which the warning below says is made
            // while holding ALT.
            GMap.NET.RectLatLng area = MainMap.SelectedArea;
            if (!area.IsEmpty)
            {
                // One prompt per level from the truncated current zoom to MaxZoom; at zoom 15.6
                // with MaxZoom 17 that is levels 15, 16 and 17. Yes fetches, No skips the level
                // and Cancel ends the loop.
                for (int i = (int)MainMap.Zoom; i <= MainMap.MaxZoom; i++)
                {
                    MessageBoxResult res = System.Windows.MessageBox.Show("Ready ripp at Zoom = " + i + " ?", "GMap.NET", MessageBoxButton.YesNoCancel);
                    if (res == MessageBoxResult.Yes)
                    {
                        TilePrefetcher obj = new TilePrefetcher();
                        obj.Owner = this;
                        obj.ShowCompleteMessage = true;
                        // Fetches the selected area's tiles at level i from the current provider;
                        // the last argument is passed through as 100.
                        obj.Start(area, i, MainMap.MapProvider, 100);
                    }
                    else if (res == MessageBoxResult.No)
                    {
                        continue;
                    }
                    else if (res == MessageBoxResult.Cancel)
                    {
                        break;
                    }
                }
            }
            else
            {
                // An empty selection only produces this warning; nothing is fetched.
                System.Windows.MessageBox.Show("Select map area holding ALT", "GMap.NET", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        ///使用するマッププロパイダの変更
        /// </summary>
        private void comboBoxMode_DropDownClosed(object sender, EventArgs e)
        {
            // Reloads tiles after the provider choice closes, so the map redraws with the new
            // source.
            MainMap.ReloadMap();
        }

        private void button4_Click(object sender, RoutedEventArgs e)
        {
            // Cache clearing needs an explicit OK; any other answer leaves the cache alone.
            if (System.Windows.MessageBox.Show("Are You sure?", "Clear GMap.NET cache?", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == System.Windows.MessageBoxResult.OK)
            {

                try
                {
                    // Uses the current time as the cutoff, so every stored tile is older and is
                    // removed; the second argument is passed as null.
                    MainMap.Manager.PrimaryCache.DeleteOlderThan(DateTime.Now, null);
                    System.Windows.MessageBox.Show("Done. Cache is clear.");
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }
        }


        private void button6_Click(object sender, RoutedEventArgs e)
        {
            MainMap.ShowExportDialog();
        }

        private void button5_Click(object sender, RoutedEventArgs e)
        {
            MainMap.ShowImportDialog();
        }

        private void checkBoxCacheRoute_Checked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        ///地名のロードチェンジ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkBoxGeoCache_Checked(object sender, RoutedEventArgs e)
        {
            // Copies the geocoder cache flag onto the placemark cache flag, so both follow the
            // same switch.
            MainMap.Manager.UsePlacemarkCache = MainMap.Manager.UseGeocoderCache;
        }

        /// <summary>
        ///ファイル出力
        /// </summary>
        private void button7_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The snapshot is taken before the save dialog opens, so the file holds the map as
                // it looked when the button was clicked.
                ImageSource img = MainMap.ToImageSource();
                PngBitmapEncoder pngBitmapEncoder1 = new PngBitmapEncoder();

                // The map image is expected to be a BitmapSource; the as cast gives null
                // otherwise, and the exception from that lands in the catch below.
                pngBitmapEncoder1.Frames.Add(BitmapFrame.Create(img as BitmapSource));

                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.FileName = "GMap.NET Image";
                dlg.DefaultExt = ".png";
                dlg.Filter = "Image (.png)|*.png";
                dlg.AddExtension = true;
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);

                if (dlg.ShowDialog() == true)
                {
                    using (Stream stream = File.Create(dlg.FileName))
                    {
                        pngBitmapEncoder1.Save(stream);
                    }

                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void checkBox1_Checked(object sender, RoutedEventArgs e)
        {
            MainMap.ShowTileGridLines = true;
        }

        private void checkBox1_Unchecked(object sender, RoutedEventArgs e)
        {
            MainMap.ShowTileGridLines = false;
        }


        /// <summary>
        ///キーボード処理
        /// </summary>
        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Arrow keys shift the map 22 pixels per key release; the plus and minus keypad keys
            // reuse the zoom handlers, passing null arguments they do not read.
            int offset = 22;
            // Key handling applies only while the main map holds focus, which MainMap_MouseEnter
            // and MainMap_MouseMove set.
            if (MainMap.IsFocused)
            {
                if (e.Key == Key.Left)
                {
                    MainMap.Offset(-1 * offset, 0);
                }
                if (e.Key == Key.Right)
                {
                    MainMap.Offset(1 * offset, 0);
                }
                if (e.Key == Key.Up)
                {
                    MainMap.Offset(0, -1 * offset);
                }
                if (e.Key == Key.Down)
                {
                    MainMap.Offset(0, 1 * offset);
                }
                if (e.Key == Key.Add)
                {
                    czuZoomUp_Click(null, null);
                }
                if (e.Key == Key.Subtract)
                {
                    czuZoomDown_Click(null, null);
                }
            }

        }

        /// <summary>
        /// Press point in window coordinates, recorded so that a left drag anywhere on the window
        /// moves the window itself.
        /// </summary>
        private Point mousePoint;
        private void RibbonWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                mousePoint = e.GetPosition(this);
            }
        }

        private void RibbonWindow_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point po = e.GetPosition(this);

                // Both positions are in window coordinates, which move with the window, so moving
                // by their difference keeps the press point under the cursor.
                this.Left += po.X - mousePoint.X;
                this.Top += po.Y - mousePoint.Y;
            }
        }


        private void Photo_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        ///サブマップ側で位置が変ったとき(前回位置の共有）
        /// </summary>
        private void SubMap_OnPositionChanged(GMap.NET.PointLatLng point)
        {
            // Only the map with focus pushes its position to the other; without this check the two
            // position handlers would keep setting each other.
            if (SubMap.IsFocused) MainMap.Position = point;
        }

        /// <summary>
        ///メインマップ側で位置が変ったとき(前回位置の共有）
        /// </summary>
        private void MainMap_OnPositionChanged(GMap.NET.PointLatLng point)
        {
            // Mirror of the handler above: a main-map move reaches the sub map only while the main
            // map has focus.
            if (MainMap.IsFocused) SubMap.Position = point;
        }

        /// <summary>
        ///カーソルが入ったときにMap操作フォーカス
        /// </summary>
        private void SubMap_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            SubMap.Focus();
        }

        /// <summary>
        /// True once the mouse has moved since the last button press. MainMap_MouseUp uses it to
        /// tell a right-button drag, which pans, from a right click, which removes the last ruler
        /// vertex.
        /// </summary>
        bool qDrag;

        private void MainMap_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only a right-button release without movement takes back a vertex; qDrag is then set
            // so that a second release cannot remove another one.
            if (MouseButton.Right == e.ChangedButton)
            {
                if (qDrag) return;

                if (RULER.IsChecked.Value == true || PACKAGE.IsChecked.Value == true)
                {
                    if (0 != Distance.Count)
                    {
                        // Removes the newest clicked vertex and redraws, so repeated right clicks
                        // undo the path one point at a time.
                        Distance.RemoveAt(Distance.Count - 1);
                        DistanceDisplay();
                    }
                }
                qDrag = true;
            }
        }

        /// <summary>
        /// Set by the route-line and photo-icon click handlers so that the map's mouse-down for the
        /// same click does not add a ruler vertex; every MainMap_MouseDown clears it at the end.
        /// </summary>
        bool qLineClick;
        private void MainMap_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Reset on every press, so a later move marks the gesture as a drag.
            qDrag = false;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (false == qLineClick)
                {
                    if (RULER.IsChecked.Value == true || PACKAGE.IsChecked.Value == true)
                    {
                        Point point = e.GetPosition(MainMap);
                        // Converts the click from map pixels to latitude and longitude; the
                        // position is truncated to whole pixels first.
                        GMap.NET.PointLatLng latlng = MainMap.FromLocalToLatLng((int)point.X, (int)point.Y);
                        Distance.Add(latlng);
                        DistanceDisplay();
                    }
                }
            }

            // Cleared whatever happened above, so the suppression covers one click only.
            qLineClick = false;
        }

        private void MainMap_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Any movement marks a drag, which keeps the following right-button release from being
            // treated as a click.
            qDrag = true;

            // Runs while dpcheck is set and the data path is shorter than two characters. The
            // constructor and the settings dialog add a trailing backslash, so in practice the
            // path is just a backslash here.
            if (dpcheck == true &&
                2 > Properties.Settings.Default.DataPath.Length)
            {
                System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                dialog.Description = "データフォルダを選択してください";
                dialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
                dialog.SelectedPath = Properties.Settings.Default.ReadPath;
                dialog.ShowNewFolderButton = true;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    Properties.Settings.Default.DataPath = dialog.SelectedPath;
                }
                else
                {
                    // Cancelling keeps dpcheck true, so the prompt appears again on the next mouse
                    // move.
                    return;
                }

                if (!Properties.Settings.Default.DataPath.EndsWith("\\"))
                {
                    Properties.Settings.Default.DataPath += "\\";
                }
                Properties.Settings.Default.Save();

                // The database and licence routine runs again for the new folder, so LM.DB is
                // created there before it is used.
                dpcheck = false;
                isFirstActive = true;
                RibbonWindow_Activated(null, null);
            }

            System.Windows.Point mousePosition = e.GetPosition(MainMap);
            // Stores the cursor position for the ruler line and for the nearest-photo searches in
            // the click handlers.
            CurPos = MainMap.FromLocalToLatLng((int)mousePosition.X, (int)mousePosition.Y);
            // Shown with ten decimals; longitude goes to DispX and latitude to DispY.
            DispX.Text = CurPos.Lng.ToString("###.0000000000");
            DispY.Text = CurPos.Lat.ToString("###.0000000000");

            // Redrawn on every move so the line follows the cursor as a rubber band from the last
            // clicked vertex.
            if (RULER.IsChecked.Value == true || PACKAGE.IsChecked.Value == true)
            {
                DistanceDisplay();
            }

            // Takes focus on each move so the arrow and zoom keys in Window_KeyUp act on the map.
            MainMap.Focus();
        }

        // マウスのダブルクリックで囲んだ範囲内の写真をグループ化フォルダへ複写する
        private void MainMap_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A double-click ends ruler mode in any case; only polygon mode goes on to copy
            // photos.
            RULER.IsChecked = false;
            if (PACKAGE.IsChecked == true)
            {
                // Repeats the first vertex so the closing edge back to it is part of the outline
                // passed to InOut below.
                Distance.Add(Distance[0]);
                try
                {
                    List<GMap.NET.PointLatLng> newList = new List<GMap.NET.PointLatLng>();
                    System.Windows.Forms.FolderBrowserDialog dialog1 = new System.Windows.Forms.FolderBrowserDialog();
                    dialog1.Description = "グループ化フォルダを選択してください";
                    dialog1.RootFolder = System.Environment.SpecialFolder.MyComputer;
                    dialog1.SelectedPath = Properties.Settings.Default.ReadPath;
                    dialog1.ShowNewFolderButton = true;

                    if (dialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        DirectoryInfo dInfo = new DirectoryInfo(dialog1.SelectedPath);
                        DirectoryInfo[] dirRoot = dInfo.GetDirectories();
                        FileInfo[] fileRoot = dInfo.GetFiles();
                        // The target folder must be empty; any file or subfolder stops the
                        // grouping with a message.
                        if (dirRoot.GetLength(0) != 0 || fileRoot.GetLength(0) != 0)
                        {
                            System.Windows.MessageBox.Show(this, "指定されたパスが空ではありません");
                            return;
                        }
                        // Photos come from the folders of the groups DB_Click last drew, so
                        // nothing can be grouped before a group is shown.
                        if (0 == RegLay.Count)
                        {
                            System.Windows.MessageBox.Show(this, "データが選択されていません");
                            return;
                        }
                        // The delegate runs under a progress dialog; OperationFailed picks between
                        // the failure and completion messages.
                        if (true == Selsalor.Windows.ProgressDialog.Execute(this, "Loading data", () =>
                        {
                            foreach (string Lay in RegLay)
                            {
                                // Each shown group's photos come from its folder DataPath + title,
                                // and all matches are copied flat into the chosen folder.
                                string src = Properties.Settings.Default.DataPath + Lay;
                                string dst = dialog1.SelectedPath + "\\";
                                DirectoryInfo dInfo2 = new DirectoryInfo(src);

                                int pp = 0;
                                foreach (FileInfo fileInfo in dInfo2.GetFiles())
                                {
                                    // Only files whose extension is .JPG in any letter case are
                                    // tested; other files are ignored.
                                    if (".JPG" == fileInfo.Extension.ToUpper())
                                    {
                                        // Shows the group title and a running count over the
                                        // folder's total file count, which is read again on every
                                        // report.
                                        Selsalor.Windows.ProgressDialog.Current.Report("グループ化中 {0} {1}/{2}... ", Lay, ++pp, dInfo2.GetFiles().GetLength(0));
                                        double currLat = 0d;
                                        double currLng = 0d;

                                        using (ExifReader reader = new ExifReader(fileInfo.FullName))
                                        {
                                            double[] dms;
                                            // Degrees, minutes and seconds become decimal degrees:
                                            // 35, 30 and 36 give 35 + 30/60 + 36/3600 = 35.51.
                                            if (reader.GetTagValue<double[]>(ExifTags.GPSLatitude, out dms))
                                            {
                                                currLat = dms[0] + dms[1] / 60 + dms[2] / 3600;
                                            }
                                            if (reader.GetTagValue<double[]>(ExifTags.GPSLongitude, out dms))
                                            {
                                                currLng = dms[0] + dms[1] / 60 + dms[2] / 3600;
                                            }
                                        }

                                        GMap.NET.PointLatLng ll = new GMap.NET.PointLatLng();
                                        ll.Lng = currLng;
                                        ll.Lat = currLat;

                                        // A result of 1 selects the photo for copying; any other
                                        // result leaves it out.
                                        if (1 == RB.InOut(Distance, ll))
                                        {
                                            // File.Copy is called without the overwrite flag, so a
                                            // name already present in the target folder throws.
                                            File.Copy(fileInfo.FullName, dst + fileInfo.Name);
                                        }
                                    }
                                }
                            }
                        }, Selsalor.Windows.ProgressDialogSettings.WithSubLabel).OperationFailed)
                        {

                            System.Windows.MessageBox.Show(this, "処理に失敗しました.");
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(this, "終了しました");
                        }
                    }
                    // Releases the folder dialog only on this path; an exception or an early
                    // return skips it.
                    dialog1.Dispose();
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(this, "グループ化に問題が発生しました" + ex.Message);
                }
                // Polygon mode is switched off after every double-click in that mode, whether the
                // copy succeeded or not.
                PACKAGE.IsChecked = false;
            }

        }

        #endregion

        #region -- Photo viewer --

        /// <summary>
        ///ドラック可能なデータかどうかの判定
        /// </summary>
        private void RibbonWindow_DragEnter(object sender, System.Windows.DragEventArgs e)
        {
            //ファイルのドラッグの時のみ受付
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                //ドラッグ時のカーソルを変更する
                e.Effects = System.Windows.DragDropEffects.All;
            }
            else
            {
                // Anything that is not a file drop shows the no-drop cursor, and RibbonWindow_Drop
                // only registers an existing folder.
                e.Effects = System.Windows.DragDropEffects.None;
            }
        }

        /// <summary>
        ///新規ディレクトリの登録（写真データ）
        /// </summary>
        private void RibbonButton_Click_2(object sender, RoutedEventArgs e)
        {
            // The dialog opens at the last folder that was read, and the new choice replaces it
            // afterwards.
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = "登録したい画像の入ったフォルダを選択してください";
            dialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
            dialog.SelectedPath = Properties.Settings.Default.ReadPath;
            dialog.ShowNewFolderButton = false;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Registration can still be cancelled inside RegNewData; the read path is saved
                // either way.
                RegNewData(dialog.SelectedPath);
                Properties.Settings.Default.ReadPath = dialog.SelectedPath;
                Properties.Settings.Default.Save();
            }
            dialog.Dispose();
        }

        /// <summary>
        ///ビューワアの配付処理
        /// </summary>
        private void RibbonButton_Click_4(object sender, RoutedEventArgs e)
        {
            // Builds a standalone viewer in an empty folder: it copies the LT program folder,
            // copies custom pin images, writes a configuration for the viewer and fills a new
            // LM.DB with the shown groups' rows and photo folders.
            try
            {
                System.Windows.Forms.FolderBrowserDialog dialog =
                    new System.Windows.Forms.FolderBrowserDialog();
                dialog.Description = "出力フォルダを選択してください";
                dialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
                dialog.SelectedPath = Properties.Settings.Default.ReadPath;
                dialog.ShowNewFolderButton = true;

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    DirectoryInfo dInfo = new DirectoryInfo(dialog.SelectedPath);
                    DirectoryInfo[] dirRoot = dInfo.GetDirectories();
                    FileInfo[] fileRoot = dInfo.GetFiles();

                    // Refuses a folder that already holds anything, so the viewer files never mix
                    // with existing content.
                    if (dirRoot.GetLength(0) != 0 || fileRoot.GetLength(0) != 0)
                    {
                        System.Windows.MessageBox.Show(this, "指定されたパスが空ではありません");
                        return;
                    }
                    // The export covers only the groups in RegLay, so at least one group must be
                    // shown first.
                    if (0 == RegLay.Count)
                    {
                        System.Windows.MessageBox.Show(this, "データが選択されていません");
                        return;
                    }

                    {
                        // The viewer program files are read from the LT folder next to this
                        // assembly.
                        string DirSrc = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\LT";

                        if (File.Exists(DirSrc + "\\LinesManLT.exe"))
                        {
                            try
                            {
                                // When LinesManLT.exe is present, Clean12.exe beside this assembly
                                // is started with LT/LinesManLT.exe as its argument. It is not
                                // waited for, and failures to start it are ignored.
                                Process.Start(
                                   System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "/" + "Clean12.exe", "LT/" + "LinesManLT.exe");
                            }
                            catch (Exception /* ex */)
                            {
                            }
                        }
                        // Copies the LT folder contents into the target with shell progress and
                        // conflict dialogs; a cancel there does nothing.
                        FileSystem.CopyDirectory(DirSrc, dialog.SelectedPath, UIOption.AllDialogs, UICancelOption.DoNothing);

                        // Joins the group titles with commas, e.g. A, B and C give A,B,C, for the
                        // LAYS setting below.
                        string Layers = "";
                        string Comma = "";
                        foreach (string Lay in RegLay)
                        {
                            Layers = Layers + Comma + Lay;
                            Comma = ",";
                        }

                        string P1 = Properties.Settings.Default.pinA;
                        string P2 = Properties.Settings.Default.pinB;
                        string P3 = Properties.Settings.Default.pinC;
                        string P4 = Properties.Settings.Default.pinD;
                        string P5 = Properties.Settings.Default.pinM;

                        // Pins outside image/ are files of their own: each is copied beside the
                        // viewer and its setting becomes .\name so the viewer finds its copy. A
                        // pin of icons\a.png is written as .\a.png.
                        if (false == P1.StartsWith("image/"))
                        {
                            P1 = Path.GetFullPath(P1);
                            File.Copy(P1, dialog.SelectedPath + "\\" + System.IO.Path.GetFileName(P1), true);
                            P1 = ".\\" + System.IO.Path.GetFileName(P1);
                        }

                        if (false == P2.StartsWith("image/"))
                        {
                            P2 = Path.GetFullPath(P2);
                            File.Copy(P2, dialog.SelectedPath + "\\" + System.IO.Path.GetFileName(P2), true);
                            P2 = ".\\" + System.IO.Path.GetFileName(P2);
                        }

                        if (false == P3.StartsWith("image/"))
                        {
                            P3 = Path.GetFullPath(P3);
                            File.Copy(P3, dialog.SelectedPath + "\\" + System.IO.Path.GetFileName(P3), true);
                            P3 = ".\\" + System.IO.Path.GetFileName(P3);
                        }

                        if (false == P4.StartsWith("image/"))
                        {
                            P4 = Path.GetFullPath(P4);
                            File.Copy(P4, dialog.SelectedPath + "\\" + System.IO.Path.GetFileName(P4), true);
                            P4 = ".\\" + System.IO.Path.GetFileName(P4);
                        }

                        if (false == P5.StartsWith("image/"))
                        {
                            P5 = Path.GetFullPath(P5);
                            File.Copy(P5, dialog.SelectedPath + "\\" + System.IO.Path.GetFileName(P5), true);
                            P5 = ".\\" + System.IO.Path.GetFileName(P5);
                        }
                        // パス置き換え
                        {
                            // Writes the viewer's configuration by hand with a UTF-8 byte order
                            // mark and overwrites any existing file. Setting values are inserted
                            // as plain text into the XML.
                            StreamWriter outStream = new StreamWriter(dialog.SelectedPath + "\\RoadViewerLT.exe.config", false, new System.Text.UTF8Encoding(true));
                            outStream.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                            outStream.WriteLine("<configuration>");
                            outStream.WriteLine("  <configSections>");
                            outStream.WriteLine("    <sectionGroup name=\"userSettings\" type=\"System.Configuration.UserSettingsGroup, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089\">");
                            outStream.WriteLine("      <section name=\"LinesManLT.Properties.Settings\" type=\"System.Configuration.ClientSettingsSection, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089\" allowExeDefinition=\"MachineToLocalUser\" requirePermission=\"false\" />");
                            outStream.WriteLine("      <section name=\"LinesMan.Properties.Settings\" type=\"System.Configuration.ClientSettingsSection, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089\" allowExeDefinition=\"MachineToLocalUser\" requirePermission=\"false\" />");
                            outStream.WriteLine("    </sectionGroup>");
                            outStream.WriteLine("  </configSections>");
                            outStream.WriteLine("  <startup>");
                            outStream.WriteLine("    <supportedRuntime version=\"v4.0\" sku=\".NETFramework,Version=v4.5\"/>");
                            outStream.WriteLine("  </startup>");
                            outStream.WriteLine("  <userSettings>");
                            outStream.WriteLine("    <LinesManLT.Properties.Settings>");
                            outStream.WriteLine("      <setting name=\"pinA\" serializeAs=\"String\">");
                            outStream.WriteLine("        <value>" + P1 + "</value>");
                            outStream.WriteLine("      </setting>");
                            outStream.WriteLine("      <setting name=\"pinB\" serializeAs=\"String\">");
                            outStream.WriteLine("        <value>" + P2 + "</value>");
                            outStream.WriteLine("      </setting>");
                            outStream.WriteLine("      <setting name=\"pinC\" serializeAs=\"String\">");
                            outStream.WriteLine("        <value>" + P3 + "</value>");
                            outStream.WriteLine("      </setting>");
                            outStream.WriteLine("      <setting name=\"pinD\" serializeAs=\"String\">");
                            outStream.WriteLine("        <value>" + P4 + "</value>");
                            outStream.WriteLine("      </setting>");
                            outStream.WriteLine("      <setting name=\"pinM\" serializeAs=\"String\">");
                            outStream.WriteLine("        <value>" + P5 + "</value>");
                            outStream.WriteLine("      </setting>");
                            outStream.WriteLine("      <setting name=\"StartX\" serializeAs=\"String\">");
                            // The start position, zooms and side offsets are copied from this
                            // program's settings, so the viewer opens on the same view.
                            outStream.WriteLine("        <value>" + Properties.Settings.Default.StartX + "</value>");
                            outStream.WriteLine("      </setting>");
                            outStream.WriteLine("      <setting name=\"StartY\" serializeAs=\"String\">");
                            outStream.WriteLine("        <value>" + Properties.Settings.Default.StartY + "</value>");
                            outStream.WriteLine("      </setting>");
                            outStream.WriteLine("      <setting name=\"StartZMain\" serializeAs=\"String\">");
                            outStream.WriteLine("        <value> " + Properties.Settings.Default.StartZMain + "</value>");
                            outStream.WriteLine("      </setting>");
                            outStream.WriteLine("      <setting name=\"StartZSub\" serializeAs=\"String\">");
                            outStream.WriteLine("        <value>" + Properties.Settings.Default.StartZSub + "</value>");
                            outStream.WriteLine("      </setting>");
                            outStream.WriteLine("      <setting name=\"LOFS\" serializeAs=\"String\">");
                            outStream.WriteLine("        <value>" + Properties.Settings.Default.LOFS + "</value>");
                            outStream.WriteLine("      </setting>");
                            outStream.WriteLine("      <setting name=\"ROFS\" serializeAs=\"String\">");
                            outStream.WriteLine("        <value>" + Properties.Settings.Default.ROFS + "</value>");
                            outStream.WriteLine("      </setting>");
                            outStream.WriteLine("      <setting name=\"LAYS\" serializeAs=\"String\">");
                            // The comma-joined titles tell the viewer which groups are in its
                            // database.
                            outStream.WriteLine("        <value>" + Layers + "</value>");
                            outStream.WriteLine("      </setting>");
                            outStream.WriteLine("    </LinesManLT.Properties.Settings>");
                            outStream.WriteLine("  </userSettings>");
                            outStream.WriteLine("  <runtime>");
                            outStream.WriteLine("    <assemblyBinding xmlns = \"urn:schemas-microsoft-com:asm.v1\">");
                            outStream.WriteLine("      <dependentAssembly>");
                            outStream.WriteLine("        <assemblyIdentity name=\"System.Data.SQLite\" publicKeyToken=\"db937bc2d44ff139\" culture=\"neutral\"/>");
                            outStream.WriteLine("        <bindingRedirect oldVersion=\"0.0.0.0-1.0.106.0\" newVersion = \"1.0.106.0\"/>");
                            outStream.WriteLine("      </dependentAssembly>");
                            outStream.WriteLine("    </assemblyBinding>");
                            outStream.WriteLine("  </runtime>");
                            outStream.WriteLine("</configuration>");
                            outStream.Close();
                        }

                        // DB複写
                        string DBPath = Properties.Settings.Default.DataPath + "LM.DB";
                        // Source database under the data folder and the new database inside the
                        // export folder; SQLite creates the new file when it is opened.
                        string ConStr = "Data Source=" + DBPath;

                        string enewDBPath = dialog.SelectedPath + "\\LM.DB";
                        string enewConStr = "Data Source=" + enewDBPath;

                        try
                        {
                            using (SQLiteConnection Con = new SQLiteConnection(ConStr))
                            {
                                Con.Open();

                                using (SQLiteConnection Conw = new SQLiteConnection(enewConStr))
                                {
                                    Conw.Open();
                                    using (SQLiteCommand Com = Conw.CreateCommand())
                                    {
                                        // The exported database gets only the SHOT table, and its
                                        // columns list LV before RV.
                                        Com.CommandText = "CREATE TABLE SHOT(ID INTEGER PRIMARY KEY AUTOINCREMENT,TITLE,TM,LANE_NO,LANE_NUM,PHOTO_NAME,LABEL,LV1,LV2,RV1,RV2,X,Y)";
                                        Com.ExecuteNonQuery();
                                    }

                                    // The inserts run in one transaction on the new database,
                                    // while each group's photo folder is copied as the loop
                                    // reaches it.
                                    using (SQLiteTransaction tr = Conw.BeginTransaction())
                                    {
                                        foreach (string Lay in RegLay)
                                        {
                                            //写真フォルダの複写
                                            FileSystem.CopyDirectory(
                                                Properties.Settings.Default.DataPath + Lay, dialog.SelectedPath + "\\" + Lay, UIOption.AllDialogs, UICancelOption.DoNothing);

                                            // Reads the group's rows from the source database by
                                            // title.
                                            using (SQLiteDataAdapter da = new SQLiteDataAdapter("select * from SHOT where TITLE = @title", Con))
                                            {
                                                da.SelectCommand.Parameters.Add(new SQLiteParameter("@title", Lay));

                                                using (SQLiteCommandBuilder cb = new SQLiteCommandBuilder(da))
                                                {
                                                    DataTable dt = new DataTable();
                                                    // Rows are copied field by field without ID, so the
                                                    // new database assigns fresh IDs.
                                                    if (0 != da.Fill(dt))
                                                    {
                                                        //MASTERデータの登録
                                                        foreach (DataRow dr in dt.Rows)
                                                        {
                                                            using (SQLiteCommand Com = Conw.CreateCommand())
                                                            {
                                                                Com.CommandText = "INSERT INTO SHOT (TITLE,TM,LANE_NO,LANE_NUM,PHOTO_NAME,LABEL,LV1,LV2,RV1,RV2,X,Y) VALUES (@TITLE,@TM,@LANE_NO,@LANE_NUM,@PHOTO_NAME,@LABEL,@LV1,@LV2,@RV1,@RV2,@X,@Y)";
                                                                Com.Parameters.Add(new SQLiteParameter("@TITLE", dr["TITLE"]));
                                                                Com.Parameters.Add(new SQLiteParameter("@TM", dr["TM"]));
                                                                Com.Parameters.Add(new SQLiteParameter("@LANE_NO", dr["LANE_NO"]));
                                                                Com.Parameters.Add(new SQLiteParameter("@LANE_NUM", dr["LANE_NUM"]));
                                                                Com.Parameters.Add(new SQLiteParameter("@PHOTO_NAME", dr["PHOTO_NAME"]));
                                                                Com.Parameters.Add(new SQLiteParameter("@LABEL", dr["LABEL"]));
                                                                Com.Parameters.Add(new SQLiteParameter("@LV1", dr["LV1"]));
                                                                Com.Parameters.Add(new SQLiteParameter("@LV2", dr["LV2"]));
                                                                Com.Parameters.Add(new SQLiteParameter("@RV1", dr["RV1"]));
                                                                Com.Parameters.Add(new SQLiteParameter("@RV2", dr["RV2"]));
                                                                Com.Parameters.Add(new SQLiteParameter("@X", dr["X"]));
                                                                Com.Parameters.Add(new SQLiteParameter("@Y", dr["Y"]));
                                                                Com.ExecuteNonQuery();
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // Commits every copied row at once after all groups are
                                        // done.
                                        tr.Commit();
                                    }
                                    Conw.Close();
                                }
                                Con.Close();
                            }

                            System.Windows.MessageBox.Show(this, "ビューアーを作成しました");
                        }
                        catch (Exception ex)
                        {
                            System.Windows.MessageBox.Show(this, "システム作成時に問題が発生しました" + ex.Message);
                        }
                    }
                }
                dialog.Dispose();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(this, "システム作成時に問題が発生しました" + ex.Message);
            }
        }

        /// <summary>
        /// 写真フォルダのドロップ
        /// </summary>
        private void RibbonWindow_Drop(object sender, System.Windows.DragEventArgs e)
        {
            //ドロップされたディレクトリの取得
            string[] s1 = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop, false);
            // 写真フォルダ以外（ファイルや文字列）は登録しない
            if (null == s1 || false == Directory.Exists(s1[0]))
            {
                // Only the first dropped item counts, and only when it is an existing folder;
                // files and text are ignored.
                return;
            }
            // Once the drop passes the check it is registered like a folder picked with the
            // button, and its path is saved as the last read path.
            RegNewData(s1[0]);
            // 取り込んだファイル名の記録
            Properties.Settings.Default.ReadPath = s1[0];
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Turns an EXIF tag value into text. Byte arrays longer than 20 become one hex string with
        /// 0x in front, other arrays join their items with ", ", and scalars use ToString; a short
        /// value of 3 gives "3".
        /// </summary>
        private static string RenderTag(object tagValue)
        {
            Array array = tagValue as Array;
            if (array != null)
            {
                // A byte array of 21 or more items, such as 01 02 …, becomes 0x0102… with two hex
                // digits per byte.
                if (array.Length > 20 && array.GetType().GetElementType() == typeof(byte))
                    return "0x" + String.Join("", array.Cast<byte>().Select(x => x.ToString("X2")).ToArray());

                return String.Join(", ", array.Cast<object>().Select(x => x.ToString()).ToArray());
            }

            return tagValue.ToString();
        }

        /// <summary>
        ///レイヤを登録する
        /// </summary>
        private void RegNewData(string FullPath)
        {
            // Copies a photo folder into the data folder under a title the user confirms, then
            // loads one SHOT row per usable photo and finishes by reopening the group dialog
            // through DB_Click.
            string title = "";
            OnDropWindow od;
            // Repeats the title dialog until the name has no forbidden characters and no folder of
            // that name exists; cancelling returns before anything is copied.
            for (; ; )
            {
                // The dialog is offered the dropped folder's own name as the default title.
                od = new OnDropWindow(Path.GetFileNameWithoutExtension(FullPath));
                if (false == od.ShowDialog().Value)
                {
                    return;
                }
                // 禁則文字列の検査
                if (false == isCleanString(od.title.Text))
                {
                    System.Windows.MessageBox.Show("グループ名に禁則文字が存在しています（名前を変更してください)", "DROP", MessageBoxButton.OK);
                    continue;
                }
                // データフォルダの名前チェック
                if (true == Directory.Exists(Properties.Settings.Default.DataPath + od.title.Text))
                {
                    // An existing folder under the data path blocks the title, so two groups never
                    // share a folder.
                    System.Windows.MessageBox.Show("指定されたタイトルは既に登録されています。（名前を変更してください)", "DROP", MessageBoxButton.OK);
                    continue;
                }

                break;
            }

            // The title becomes both the group folder name and the TITLE value of every inserted
            // row.
            title = od.title.Text;
            if ("" == title)
            {
                System.Windows.MessageBox.Show("タイトルが入力されていません", "DROP", MessageBoxButton.OK);
                return;
            }

            // The whole source folder is copied, including files that are later skipped as too
            // small or not JPEG.
            Directory.CreateDirectory(Properties.Settings.Default.DataPath + title);
            FileSystem.CopyDirectory(FullPath, Properties.Settings.Default.DataPath + title, UIOption.AllDialogs, UICancelOption.DoNothing);

            // Stored in a field before the delegate is created, and the delegate reads the field.
            DistDir = title;
            // ProcessingSplash runs the delegate while its modal dialog is open; everything below
            // waits in ShowDialog until it returns.
            ProcessingSplash ms = new ProcessingSplash("データ登録中です・・・", () =>
            {
                DirectoryInfo dInfo = new DirectoryInfo(Properties.Settings.Default.DataPath + DistDir);
                string DBPath = Properties.Settings.Default.DataPath + "LM.DB";
                string ConStr = "Data Source=" + DBPath;
                using (SQLiteConnection Con = new SQLiteConnection(ConStr))
                {
                    Con.Open();
                    // 同名のタイトルが読込まれていたら終了
                    using (SQLiteDataAdapter da = new SQLiteDataAdapter("select * from SHOT where TITLE = @title", Con))
                    {
                        // An existing row with this title ends the registration with a message;
                        // the copied folder is kept.
                        da.SelectCommand.Parameters.Add(new SQLiteParameter("@title", DistDir));

                        using (SQLiteCommandBuilder cb = new SQLiteCommandBuilder(da))
                        {
                            DataTable dt = new DataTable();
                            if (0 != da.Fill(dt))
                            {
                                // Hides the progress bar and lets the dispatcher redraw before the
                                // message box appears.
                                prog.Visibility = System.Windows.Visibility.Hidden;
                                DoEvents();
                                System.Windows.MessageBox.Show("指定されたタイトルは既に登録されています。（名前を変更してください)", "DROP", MessageBoxButton.OK);
                                Con.Close();
                                return;
                            }
                        }
                    }

                    // Each holds the left or right level of the photo before this one in file
                    // order; a photo whose level is 0 takes the earlier value.
                    int LaneFWD = 0;
                    int LaneREV = 0;
                    // All inserts for the folder run in one transaction, so a return before Commit
                    // leaves none of them stored.
                    using (SQLiteTransaction tr = Con.BeginTransaction())
                    {

                        foreach (FileInfo fileInfo in dInfo.GetFiles())
                        {
                            // Both levels start at -1, meaning no value, and are replaced only by
                            // the Rating or XPComment tags.
                            int LV1 = -1;
                            int LV2 = -1;
                            // Lets the dispatcher process pending work between files.
                            DoEvents();
                            // Files of 204800 bytes (200 KiB) or less are skipped without a row.
                            if (204800 >= fileInfo.Length)
                            {
                                continue;
                            }

                            int RV1 = -1, RV2 = -1;
                            double currLat = 0d;
                            double currLng = 0d;
                            double currAlt = 0d;

                            string newTM = "";

                            // The lowercased full path is tested for .jpg or .jpeg anywhere in it,
                            // so the test ignores case.
                            string upp = fileInfo.FullName.ToLower();
                            if (-1 != upp.IndexOf(".jpg") ||
                                    -1 != upp.IndexOf(".jpeg"))
                            {
                                // 画像ファイルからジオデータを取得

                                try
                                {
                                    // Every error from this point on for the file, including a
                                    // failed date parse or a non-numeric name, reaches the catch
                                    // at the end, and the file is skipped.
                                    using (ExifReader reader = new ExifReader(upp))
                                    {
                                        double[] dms;
                                        // EXIF position as degrees, minutes and seconds, converted
                                        // as in the grouping code: 135, 45 and 0 give 135.75.
                                        if (reader.GetTagValue<double[]>(ExifTags.GPSLatitude, out dms))
                                        {
                                            currLat = dms[0] + dms[1] / 60 + dms[2] / 3600;
                                        }
                                        if (reader.GetTagValue<double[]>(ExifTags.GPSLongitude, out dms))
                                        {
                                            currLng = dms[0] + dms[1] / 60 + dms[2] / 3600;
                                        }
                                        double altitude;
                                        reader.GetTagValue<double>(ExifTags.GPSAltitude, out altitude);

                                        string targetDT = "";
                                        reader.GetTagValue<string>(ExifTags.UserComment, out targetDT);

                                        object xP;
                                        // A Rating tag sets both levels; RenderTag turns the value
                                        // to text, which is then read as an integer.
                                        if (reader.GetTagValue<object>(ExifTags.Rating, out xP))
                                        {
                                            LV1 = LV2 = System.Convert.ToInt32(MainWindow.RenderTag(xP));
                                        }

                                        string rng;
                                        // A two-part XPComment "left,right" overrides Rating:
                                        // "2,3" gives left 2 and right 3, ",1" gives left -1 and
                                        // right 1, and "2," gives left 2 and right -1. Other part
                                        // counts are ignored.
                                        if (reader.GetTagValue<string>(ExifTags.XPComment, out rng))
                                        {
                                            string[] rngs = rng.Split(',');
                                            if (2 == rngs.Length)
                                            {
                                                if ("" == rngs[0])
                                                {
                                                    LV1 = LV2 = -1;
                                                }
                                                else
                                                {
                                                    LV1 = LV2 = System.Convert.ToInt32(rngs[0]);
                                                }

                                                if ("" == rngs[1])
                                                {
                                                    RV1 = RV2 = -1;
                                                }
                                                else
                                                {
                                                    RV1 = RV2 = System.Convert.ToInt32(rngs[1]);
                                                }
                                            }
                                        }

                                        // With neither side given, left becomes 0 so that the
                                        // carry-over below gives it the previous photo's left
                                        // level.
                                        if (-1 == RV2 && -1 == LV1)
                                        {
                                            LV1 = LV2 = 0;
                                        }

                                        // Only the LV1 and RV1 copies inherit the carried value;
                                        // LV2 and RV2 keep what the tags gave. Left levels of 2,
                                        // 0, 0 and 3 store LV1 as 2, 2, 2 and 3 with LV2 as 2, 0,
                                        // 0 and 3.
                                        if (LV1 == 0)
                                        {
                                            LV1 = LaneFWD;
                                        }
                                        LaneFWD = LV1;

                                        if (RV1 == 0)
                                        {
                                            RV1 = LaneREV;
                                        }
                                        LaneREV = RV1;

                                        string PDT;
                                        // The DateTime tag is tried first: text such as "GMT+09:00
                                        // " is removed, and the rest is parsed in "ddd MMM d
                                        // HH:mm:ss yyyy" form or as RFC 1123. On failure the EXIF
                                        // "yyyy:MM:dd HH:mm:ss" form is tried. Both give the same
                                        // yyyy-MM-dd HH:mm:ss form.
                                        if (reader.GetTagValue<string>(ExifTags.DateTime, out PDT))
                                        {
                                            string tmp = PDT.Replace("GMT+09:00 ", "");
                                            try
                                            {
                                                string[] formats = { "ddd MMM d HH':'mm':'ss yyyy", "r" };
                                                DateTime dt = DateTime.ParseExact(tmp, formats, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
                                                PDT = dt.ToString("yyyy-MM-dd HH:mm:ss");
                                            }
                                            catch (Exception /* ex */)
                                            {
                                                string[] formats = { "yyyy:MM:dd HH:mm:ss", "r" };
                                                DateTime dt = DateTime.ParseExact(tmp, formats, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
                                                PDT = dt.ToString("yyyy-MM-dd HH:mm:ss");
                                            }
                                        }

                                        // When DateTime is missing, the DateTimeDigitized tag is
                                        // tried with the EXIF colon format only.
                                        if ("" == PDT || null == PDT)
                                        {
                                            if (reader.GetTagValue<string>(ExifTags.DateTimeDigitized, out PDT))
                                            {
                                                string tmp = PDT.Replace("GMT+09:00 ", "");
                                                string[] formats = { "yyyy:MM:dd HH:mm:ss", "r" };
                                                DateTime dt = DateTime.ParseExact(tmp, formats, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
                                                PDT = dt.ToString("yyyy-MM-dd HH:mm:ss");
                                            }
                                        }

                                        targetDT = PDT;

                                        // Without any EXIF time, the lowercased name minus .jpg
                                        // and the prefixes a_, b_, x_, y_, m_ and g_ is read as
                                        // milliseconds since the Unix epoch. TimeSpan counts
                                        // 100-ns ticks, hence the factor 10000, and nine hours are
                                        // added; a_60000.jpg gives 60 seconds after the epoch plus
                                        // nine hours.
                                        if ("" == targetDT || null == targetDT)
                                        {
                                            string ffname = fileInfo.Name;
                                            ffname = ffname.ToLower();
                                            ffname = ffname.Replace(".jpg", "");
                                            ffname = ffname.Replace("a_", "");
                                            ffname = ffname.Replace("b_", "");
                                            ffname = ffname.Replace("x_", "");
                                            ffname = ffname.Replace("y_", "");
                                            ffname = ffname.Replace("m_", "");
                                            ffname = ffname.Replace("g_", "");

                                            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                                            dt = dt.Add(new TimeSpan(System.Convert.ToInt64(ffname) * 10000));
                                            dt = dt.Add(new TimeSpan(9, 0, 0));
                                            targetDT = dt.ToString("yyyy-MM-dd HH:mm:ss");
                                        }

                                        // A photo with a zero coordinate or no time ends the whole
                                        // registration. The group's rows are deleted, its folder
                                        // is removed through Layers.Delete, and the uncommitted
                                        // transaction rolls back when its using block ends.
                                        if (0 == currLat || 0 == currLng ||
                                            "" == targetDT || null == targetDT)
                                        {
                                            System.Windows.MessageBox.Show("不正なデータです", "DROP", MessageBoxButton.OK);
                                            // 登録途中の行はこの接続のトランザクションの中にある
                                            using (SQLiteCommand Com = Con.CreateCommand())
                                            {
                                                try
                                                {
                                                    Com.CommandText = "delete from SHOT where TITLE = @title";
                                                    Com.Parameters.Add(new SQLiteParameter("@title", DistDir));
                                                    Com.ExecuteNonQuery();
                                                    Layers.Delete(Properties.Settings.Default.DataPath + DistDir);
                                                }
                                                catch (Exception ex)
                                                {
                                                    System.Windows.MessageBox.Show(ex.Message, "DROP", MessageBoxButton.OK);
                                                }
                                            }

                                            prog.Visibility = System.Windows.Visibility.Hidden;
                                            DoEvents();
                                            Con.Close();
                                            return;
                                        }
                                        // Splits the lowercased file name on '-': a_123-north.jpg
                                        // gives the label north, and a name with no hyphen or with
                                        // several hyphens gets an empty label.
                                        string[] nks = Path.GetFileName(upp).Split('-');
                                        {
                                            using (SQLiteCommand Com = Con.CreateCommand())
                                            {
                                                Com.CommandText = "INSERT INTO SHOT (TITLE,TM,LANE_NO,LANE_NUM,PHOTO_NAME,LABEL,LV1,LV2,RV1,RV2,X,Y) VALUES (@TITLE,@TM,@LANE_NO,@LANE_NUM,@PHOTO_NAME,@LABEL,@LV1,@LV2,@RV1,@RV2,@X,@Y)";
                                                Com.Parameters.Add(new SQLiteParameter("@TITLE", DistDir));
                                                Com.Parameters.Add(new SQLiteParameter("@TM", targetDT));
                                                // LANE_NO and LANE_NUM are given a type but no
                                                // value, so rows start with those columns unset; the
                                                // icon and M-marker logic reads them later.
                                                Com.Parameters.Add(new SQLiteParameter("@LANE_NO", DbType.AnsiString));
                                                Com.Parameters.Add(new SQLiteParameter("@LANE_NUM", DbType.AnsiString));
                                                Com.Parameters.Add(new SQLiteParameter("@PHOTO_NAME", fileInfo.Name));
                                                Com.Parameters.Add(new SQLiteParameter("@LABEL", nks.Length == 2 ? nks[1].Replace(".jpg", "").Replace(".jpeg","") : ""));
                                                Com.Parameters.Add(new SQLiteParameter("@LV1", LV1));
                                                Com.Parameters.Add(new SQLiteParameter("@LV2", LV2));
                                                Com.Parameters.Add(new SQLiteParameter("@RV1", RV1));
                                                Com.Parameters.Add(new SQLiteParameter("@RV2", RV2));
                                                // X stores longitude and Y latitude, the pairing
                                                // every reader of SHOT uses when it builds a
                                                // PointLatLng.
                                                Com.Parameters.Add(new SQLiteParameter("@X", currLng));
                                                Com.Parameters.Add(new SQLiteParameter("@Y", currLat));

                                                Com.ExecuteNonQuery();
                                            }
                                        }
                                    }
                                }
                                catch (Exception /* ex */)
                                {
                                    // Any exception for one photo skips just that photo and moves
                                    // on to the next file.
                                    continue;
                                }
                            }
                        }

                        // Inserted rows become permanent only here, after every file has been read
                        // without an early return.
                        tr.Commit();

                        // A second pass smooths the levels in time order. A middle row whose two
                        // neighbours agree takes their value: left levels of 2, 3 and 2 become 2,
                        // 2 and 2, while 2, 3, 3, 2 stay as they are.
                        using (SQLiteTransaction tr2 = Con.BeginTransaction())
                        {
                            using (SQLiteDataAdapter da = new SQLiteDataAdapter("select * from SHOT where TITLE = @title ORDER by TM", Con))
                            {
                                da.SelectCommand.Parameters.Add(new SQLiteParameter("@title", title));

                                using (SQLiteCommandBuilder cb = new SQLiteCommandBuilder(da))
                                {
                                    DataTable dt = new DataTable();
                                    if (0 != da.Fill(dt))
                                    {
                                        // Sorting by TM again in the DataTable keeps neighbours in
                                        // time order for the comparisons.
                                        DataRow[] drs = dt.Select("", "TM");
                                        int rnums = drs.Count();

                                        // The first and last rows are never changed, and each
                                        // change feeds the next comparison because the loop walks
                                        // forward in place.
                                        for (int n = 1; n < rnums - 1; n++)
                                        {
                                            DataRow dr1 = drs[n - 1];
                                            DataRow dr2 = drs[n];
                                            DataRow dr3 = drs[n + 1];
                                            if (dr1["LV1"].ToString() == dr3["LV1"].ToString())
                                            {
                                                drs[n]["LV1"] = dr3["LV1"];
                                            }
                                        }

                                        // The same smoothing is applied to the right level RV1;
                                        // LV2 and RV2 stay as read.
                                        for (int n = 1; n < rnums - 1; n++)
                                        {
                                            DataRow dr1 = drs[n - 1];
                                            DataRow dr2 = drs[n];
                                            DataRow dr3 = drs[n + 1];
                                            if (dr1["RV1"].ToString() == dr3["RV1"].ToString())
                                            {
                                                drs[n]["RV1"] = dr3["RV1"];
                                            }
                                        }
                                    }

                                    // The command builder writes the changed rows back by primary
                                    // key ID inside the second transaction.
                                    da.Update(dt);
                                }
                            }
                            tr2.Commit();
                        }
                    }
                    Con.Close();
                }
            }
            );
            // Blocks until the registration work has finished or returned early.
            ms.ShowDialog();
            bool qSuccess = ms.complete;

            // The progress bar is hidden on every exit from the work, including the early returns
            // that already hid it.
            prog.Visibility = System.Windows.Visibility.Hidden;
            DoEvents();

            // Reopens the group dialog and redraws, so the new group can be selected at once.
            DB_Click(null, null);
        }

        #endregion

        #region -- Mouse click handle --

        /// <summary>
        ///大きい地図表示がクリックされたらシングルモードスタート
        /// </summary>
        private void RibbonMenuItem_ClickS(object sender, RoutedEventArgs e)
        {
            // Setting the first grid column to width 0 hides the sub map, and disabling it stops
            // it from taking input.
            GRD.ColumnDefinitions[0].Width = new GridLength(0);
            SubMap.IsEnabled = false;
        }

        /// <summary>
        ///デュアルモードへ遷移
        /// </summary>
        private void RibbonMenuItem_ClickM(object sender, RoutedEventArgs e)
        {
            // Restores the sub map column at 300 pixels and enables the control again.
            GRD.ColumnDefinitions[0].Width = new GridLength(300);
            SubMap.IsEnabled = true;
        }

        /// <summary>
        ///イメージ印刷
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // The printed page is a snapshot of the main map, stretched to the printable area the
            // printer dialog reports.
            System.Windows.Controls.Image img = new System.Windows.Controls.Image();
            img.Source = MainMap.ToImageSource();

            System.Windows.Controls.PrintDialog printDlg = new System.Windows.Controls.PrintDialog();
            if (printDlg.ShowDialog() == true)
            {
                FixedDocument fixedDoc = new FixedDocument();

                FixedPage page = new FixedPage();
                page.UpdateLayout();
                // Sizes are set before and after adding the image, each time followed by a layout
                // pass, so page and image both match the printable area.
                page.Width = img.Width = printDlg.PrintableAreaWidth;
                page.Height = img.Height = printDlg.PrintableAreaHeight;
                page.Children.Add(img);
                page.UpdateLayout();
                page.Width = img.Width = printDlg.PrintableAreaWidth;
                page.Height = img.Height = printDlg.PrintableAreaHeight;

                PageContent pageContent = new PageContent();
                ((System.Windows.Markup.IAddChild)pageContent).AddChild(page);
                fixedDoc.Pages.Add(pageContent);

                try
                {
                    // An ArgumentException from printing is caught and ignored; other exceptions
                    // are not caught here.
                    printDlg.PrintDocument(fixedDoc.DocumentPaginator, "MapPrint");
                }
                catch (System.ArgumentException)
                {
                }
            }
        }

        /// <summary>
        ///ブックマーク処理
        /// </summary>
        private void RibbonButton_Click(object sender, RoutedEventArgs e)
        {
            // The bookmark dialog is modal and handles its own storage; this handler only opens
            // it.
            BookMark bm = new BookMark();
            bm.ShowDialog();
        }

        #endregion

        #region -- Route memory --
        /// <summary>
        ///色データ生成（内部データ生成用）
        /// </summary>
        private System.Windows.Media.Color GetColor(int 剥離率)
        {
            // Maps a level to the line colour: 0 is opaque cyan, 1 red, 2 yellow and 3 blue, all
            // three at alpha 200, and any other value, -1 included, is opaque magenta.
            switch (剥離率)
            {
                case 0:
                    return System.Windows.Media.Color.FromArgb(255, 0, 255, 255);
                case 1:
                    return System.Windows.Media.Color.FromArgb(200, 255, 0, 0);
                case 2:
                    return System.Windows.Media.Color.FromArgb(200, 255, 255, 0);
                case 3:
                    return System.Windows.Media.Color.FromArgb(200, 0, 0, 255);
                default:
                    return System.Windows.Media.Color.FromArgb(255, 255, 0, 255);
            }
        }

        /// <summary>
        ///経路からデータを作成する。
        /// </summary>
        private void DB_Click(object sender, RoutedEventArgs e)
        {
            // Lets the user choose groups, draws each one's left and right level lines and photo
            // icons, sums the distance per level and side, zooms to all drawn points and selects
            // the last group's first photo.
            string DBPath = Properties.Settings.Default.DataPath + "LM.DB";
            string ConStr = "Data Source=" + DBPath;

            // Walks backwards so removals do not shift markers not yet visited. Every marker
            // except those tagged CSV: goes, including route lines, icons, the position arrow and
            // the measure line.
            for (int n = MainMap.Markers.Count - 1; 0 <= n; n--)
            {
                try
                {
                    if (null == MainMap.Markers[n].Tag
                        || false == MainMap.Markers[n].Tag.ToString().StartsWith("CSV:"))
                    {
                        MainMap.Markers.Remove(MainMap.Markers[n]);
                    }
                }
                catch (Exception ex)
                {
                    string str = ex.Message;
                }
            }

            // Clears the measured-distance text, since the measure line was removed above.
            Dist.Text = "";

            // Twenty rounds of pumping the dispatcher, waiting 10 ms, clearing both photo images
            // and the viewer background and forcing a garbage collection, about 200 ms of waiting
            // in all.
            for (int n = 0; n < 20; n++)
            {
                DoEvents();
                System.Threading.Thread.Sleep(10);
                PhotoF.Source = null;
                PhotoB.Source = null;
                mapgroup.Background = null;
                System.GC.Collect();
            }

            Layers LayDlg;
            bool? result = null;
            // The group dialog opens again as long as it sets recall; a null dialog result counts
            // as accepted.
            do
            {
                LayDlg = new Layers();
                result = LayDlg.ShowDialog();
            } while (LayDlg.recall);

            if ((result.HasValue ? result.Value : true))
            {
                if (null != LayDlg.LayTab)
                {
                    string TITLE = "";
                    // Despite the names, the X bounds track latitude and the Y bounds longitude;
                    // the 999 and 0 starting values are replaced by the first point.
                    double ornMinX = 999;
                    double ornMinY = 999;

                    double ornMaxX = 0;
                    double ornMaxY = 0;

                    // Distance totals per level for the right (R) and left (L) side; levels other
                    // than 1 to 3 are not summed.
                    double R1 = 0d;
                    double R2 = 0d;
                    double R3 = 0d;

                    double L1 = 0d;
                    double L2 = 0d;
                    double L3 = 0d;

                    bool qR = false;
                    bool qL = false;
                    // Lines use the smoothed LV1 and RV1 columns, while rankList shows the raw LV2
                    // and RV2 values.
                    string cRV = "RV1";
                    string cLV = "LV1";

                    using (SQLiteConnection Con = new SQLiteConnection(ConStr))
                    {
                        Con.Open();

                        string SELS = "select * from SHOT where TITLE = @title ORDER by TM";
                        // RegLay is rebuilt from the chosen rows, which sets the scope of grouping
                        // and viewer export.
                        RegLay.Clear();
                        foreach (DataRow Dro in LayDlg.LayTab.Rows)
                        {
                            TITLE = Dro["name"].ToString();
                            RegLay.Add(TITLE);

                            using (SQLiteDataAdapter da = new SQLiteDataAdapter(SELS, Con))
                            {
                                da.SelectCommand.Parameters.Add(new SQLiteParameter("@title", Dro["name"].ToString()));

                                using (SQLiteCommandBuilder cb = new SQLiteCommandBuilder(da))
                                {
                                    DataTable dt = new DataTable();
                                    if (0 != da.Fill(dt))
                                    {
                                        List<GMap.NET.PointLatLng> PLS = new List<GMap.NET.PointLatLng>();
                                        List<GMap.NET.PointLatLng> PLLR = new List<GMap.NET.PointLatLng>();

                                        // The levels start from the first row and then always lag
                                        // one row, so each segment is drawn with the levels of its
                                        // starting photo.
                                        int L = System.Convert.ToInt32(dt.Rows[0][cLV].ToString());
                                        int R = System.Convert.ToInt32(dt.Rows[0][cRV].ToString());

                                        // MaxValue makes the first time gap huge, so no segment
                                        // ends at the first photo.
                                        DateTime LastCT = DateTime.MaxValue;

                                        // Each row closes a segment from the previous point to its
                                        // own; PLS holds those two points, and the segment is
                                        // drawn only when they are under five minutes apart.
                                        foreach (DataRow dr in dt.Rows)
                                        {
                                            // TM is parsed with the current culture rules; the
                                            // yyyy-MM-dd HH:mm:ss text written at registration
                                            // parses here.
                                            DateTime CT = DateTime.Parse(dr["TM"].ToString());
                                            GMap.NET.PointLatLng Coord = new GMap.NET.PointLatLng((double)dr["Y"], (double)dr["X"]);
                                            PLS.Add(Coord);

                                            // Every row widens the bounding box, whether or not a
                                            // segment is drawn from it.
                                            ornMinX = Math.Min(ornMinX, Coord.Lat);
                                            ornMinY = Math.Min(ornMinY, Coord.Lng);
                                            ornMaxX = Math.Max(ornMaxX, Coord.Lat);
                                            ornMaxY = Math.Max(ornMaxY, Coord.Lng);

                                            int RV = System.Convert.ToInt32(dr[cRV].ToString());
                                            int LV = System.Convert.ToInt32(dr[cLV].ToString());

                                            TimeSpan span = (CT - LastCT);

                                            // Rows at 10:00, 10:02 and 10:10 give one segment,
                                            // because the second gap is eight minutes.
                                            if (5 > Math.Abs(span.TotalMinutes) && 2 == PLS.Count)
                                            {
                                                // The segment length is added to the total for its
                                                // starting photo's level, on each side separately.
                                                double Dist = CM.calcDistHubeny(PLS[0].Lat, PLS[0].Lng, PLS[1].Lat, PLS[1].Lng);
                                                // 剥離率と距離の算出
                                                switch (R)
                                                {
                                                    case 1:
                                                        R1 = R1 + Dist;
                                                        break;
                                                    case 2:
                                                        R2 = R2 + Dist;
                                                        break;
                                                    case 3:
                                                        R3 = R3 + Dist;
                                                        break;
                                                }
                                                // 剥離率と距離の算出
                                                switch (L)
                                                {
                                                    case 1:
                                                        L1 = L1 + Dist;
                                                        break;
                                                    case 2:
                                                        L2 = L2 + Dist;
                                                        break;
                                                    case 3:
                                                        L3 = L3 + Dist;
                                                        break;
                                                }

                                                // 右側
                                                if (-1 != R &&
                                                    0.5 < Math.Abs(Properties.Settings.Default.ROFS))
                                                {
                                                    // A right line is drawn only for a level other than
                                                    // -1 and an offset setting whose absolute value is
                                                    // over 0.5; qR then makes the right totals appear.
                                                    qR = true;
                                                    System.Windows.Media.Color C = GetColor(R);
                                                    // The right offset is ROFS / -27 / 3600, the
                                                    // opposite sign of the left offset, so the two sides
                                                    // land on opposite sides of the path; ROFS 2 gives
                                                    // about -0.0000206.
                                                    RB.ParaLine(PLS, Properties.Settings.Default.ROFS / -27d / 3600d, PLLR);

                                                    // The route is built from PLLR, the list ParaLine
                                                    // was given; the same list is passed to every
                                                    // ParaLine call.
                                                    GMap.NET.WindowsPresentation.GMapRoute NWR = new GMap.NET.WindowsPresentation.GMapRoute(PLLR);
                                                    NWR.Shape = new System.Windows.Shapes.Path();

                                                    // Hover makes the line thicker and a left click
                                                    // opens its group at the photo nearest the cursor;
                                                    // the Tag holds the group title that handler reads.
                                                    NWR.Shape.MouseEnter += new System.Windows.Input.MouseEventHandler(RT_MouseEnter);
                                                    NWR.Shape.MouseLeave += new System.Windows.Input.MouseEventHandler(RT_MouseLeave);
                                                    NWR.Shape.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(RT_MouseLBDown);

                                                    (NWR.Shape as System.Windows.Shapes.Path).Tag = Dro["name"].ToString();
                                                    (NWR.Shape as System.Windows.Shapes.Path).Stroke = new SolidColorBrush(C);
                                                    (NWR.Shape as System.Windows.Shapes.Path).StrokeThickness = 4;

                                                    // Each segment is its own marker, so colours can
                                                    // change from one photo to the next.
                                                    MainMap.Markers.Add(NWR);
                                                }

                                                // The left line follows the same rule with LOFS and
                                                // a positive divisor: LOFS 2 gives about 0.0000206.
                                                if (-1 != L &&
                                                    0.5 < Math.Abs(Properties.Settings.Default.LOFS))
                                                {
                                                    // 左側
                                                    qL = true;
                                                    System.Windows.Media.Color C = GetColor(L);

                                                    // Computes the left-side points into PLLR from the
                                                    // two-point segment.
                                                    RB.ParaLine(PLS, Properties.Settings.Default.LOFS / 27d / 3600d, PLLR);

                                                    GMap.NET.WindowsPresentation.GMapRoute NWR = new GMap.NET.WindowsPresentation.GMapRoute(PLLR);
                                                    NWR.Shape = new System.Windows.Shapes.Path();

                                                    NWR.Shape.MouseEnter += new System.Windows.Input.MouseEventHandler(RT_MouseEnter);
                                                    NWR.Shape.MouseLeave += new System.Windows.Input.MouseEventHandler(RT_MouseLeave);
                                                    NWR.Shape.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(RT_MouseLBDown);

                                                    (NWR.Shape as System.Windows.Shapes.Path).Tag = Dro["name"].ToString();
                                                    (NWR.Shape as System.Windows.Shapes.Path).Stroke = new SolidColorBrush(C);
                                                    (NWR.Shape as System.Windows.Shapes.Path).StrokeThickness = 4;

                                                    MainMap.Markers.Add(NWR);
                                                }
                                            }

                                            // The current row's levels and point become the start
                                            // of the next segment.
                                            R = RV;
                                            L = LV;
                                            PLS.Clear();
                                            PLS.Add(Coord);
                                            LastCT = CT;
                                        }

                                        // After the loop PLS holds only the last row's point;
                                        // these two blocks pass it on with the last row's levels,
                                        // and the left block clears PLS before the right block
                                        // runs.
                                        if (-1 != L &&
                                           0.5 < Math.Abs(Properties.Settings.Default.LOFS))
                                        {
                                            // 左
                                            System.Windows.Media.Color C = GetColor(L);
                                            // The left line for the trailing point uses the same
                                            // offset formula as inside the loop.
                                            RB.ParaLine(PLS, Properties.Settings.Default.LOFS / 27d / 3600d, PLLR);

                                            GMap.NET.WindowsPresentation.GMapRoute NWR = new GMap.NET.WindowsPresentation.GMapRoute(PLLR);
                                            NWR.Shape = new System.Windows.Shapes.Path();

                                            NWR.Shape.MouseEnter += new System.Windows.Input.MouseEventHandler(RT_MouseEnter);
                                            NWR.Shape.MouseLeave += new System.Windows.Input.MouseEventHandler(RT_MouseLeave);
                                            NWR.Shape.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(RT_MouseLBDown);

                                            (NWR.Shape as System.Windows.Shapes.Path).Tag = Dro["name"].ToString();
                                            (NWR.Shape as System.Windows.Shapes.Path).Stroke = new SolidColorBrush(C);
                                            (NWR.Shape as System.Windows.Shapes.Path).StrokeThickness = 4;

                                            MainMap.Markers.Add(NWR);
                                            PLS.Clear();
                                        }

                                        if (-1 != R &&
                                            0.5 < Math.Abs(Properties.Settings.Default.ROFS))
                                        {
                                            // 右
                                            System.Windows.Media.Color C = GetColor(R);
                                            // Runs after the left block, which may already have
                                            // cleared PLS.
                                            RB.ParaLine(PLS, Properties.Settings.Default.ROFS / -27d / 3600d, PLLR);

                                            GMap.NET.WindowsPresentation.GMapRoute NWR = new GMap.NET.WindowsPresentation.GMapRoute(PLLR);
                                            NWR.Shape = new System.Windows.Shapes.Path();

                                            NWR.Shape.MouseEnter += new System.Windows.Input.MouseEventHandler(RT_MouseEnter);
                                            NWR.Shape.MouseLeave += new System.Windows.Input.MouseEventHandler(RT_MouseLeave);
                                            NWR.Shape.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(RT_MouseLBDown);

                                            (NWR.Shape as System.Windows.Shapes.Path).Tag = Dro["name"].ToString();
                                            (NWR.Shape as System.Windows.Shapes.Path).Stroke = new SolidColorBrush(C);
                                            (NWR.Shape as System.Windows.Shapes.Path).StrokeThickness = 4;

                                            MainMap.Markers.Add(NWR);
                                            PLS.Clear();
                                        }

                                        // Icons go to rows whose photo name does not start with G,
                                        // or whose LANE_NO is set. A NULL LANE_NO reads as DBNull,
                                        // whose ToString is empty, so G photos without a lane mark
                                        // get no icon.
                                        foreach (DataRow drC in dt.Rows)
                                        {
                                            string addMrk = null == drC["LANE_NO"] ? "" : drC["LANE_NO"].ToString();
                                            //走行写真レコードを除外（LANE_NOが空のレコード）
                                            if (false == drC["PHOTO_NAME"].ToString().StartsWith("G") ||
                                                 "" != addMrk)
                                            {
                                                GMap.NET.PointLatLng PLA = new GMap.NET.PointLatLng();
                                                PLA.Lat = (double)drC["Y"];
                                                PLA.Lng = (double)drC["X"];
                                                PLS.Add(PLA);
                                                // The marker is tagged ICO_ plus the group title,
                                                // which RT_MouseRBDown uses to replace a group's
                                                // icons.
                                                AppendSym(PLA, drC["TITLE"].ToString(), drC["PHOTO_NAME"].ToString(), Dro["name"].ToString(), addMrk);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        Con.Close();
                    }

                    // 距離と剥離率の表示
                    D1.Text = "";
                    // All three total labels are cleared first, so a run without any drawn side
                    // leaves them empty.
                    D2.Text = "";
                    D3.Text = "";

                    // A latitude maximum that is still 0 means no row was read, so the zoom and
                    // photo selection are skipped.
                    if (0d != ornMaxX)
                    {
                        // The rectangle's corner is the top-left (greatest latitude, smallest
                        // longitude), with the longitude span as width and the latitude span as
                        // height.
                        MainMap.SetZoomToFitRect(new GMap.NET.RectLatLng(ornMaxX, ornMinY, ornMaxY - ornMinY, ornMaxX - ornMinX));
                        // Selects the first photo of the last group in the dialog's order.
                        RT_Loaded(TITLE);
                    }

                    if (qL)
                    {
                        // Totals are truncated to whole metres; 1234.7 prints as L:1234m, and a
                        // total of zero prints as L:m because # placeholders drop a zero.
                        D1.Text = "L:" + ((int)L1).ToString("######") + "m";
                        D2.Text = "L:" + ((int)L2).ToString("######") + "m";
                        D3.Text = "L:" + ((int)L3).ToString("######") + "m";
                    }

                    // A slash separates the two sides only when both were drawn, e.g.
                    // L:120m/R:95m.
                    if (qL && qR)
                    {
                        D1.Text += "/";
                        D2.Text += "/";
                        D3.Text += "/";
                    }

                    if (qR)
                    {
                        D1.Text += "R:" + ((int)R1).ToString("######") + "m";
                        D2.Text += "R:" + ((int)R2).ToString("######") + "m";
                        D3.Text += "R:" + ((int)R3).ToString("######") + "m";
                    }
                }
            }
        }

        /// <summary>
        /// Restores groups: rows titled _DEL_ plus a chosen name get that name back, all in one
        /// transaction.
        /// </summary>
        private void DB_Recycle(object sender, RoutedEventArgs e)
        {
            string DBPath = Properties.Settings.Default.DataPath + "LM.DB";
            string ConStr = "Data Source=" + DBPath;

            LayersUndel LayDlg;
            bool? result = null;
            do
            {
                // Like DB_Click, the dialog opens again while it sets recall; a null result counts
                // as accepted.
                LayDlg = new LayersUndel();
                result = LayDlg.ShowDialog();
            } while (LayDlg.recall);

            if ((result.HasValue ? result.Value : true))
            {
                if (null != LayDlg.LayTab)
                {
                    using (SQLiteConnection Con = new SQLiteConnection(ConStr))
                    {
                        Con.Open();

                        using (SQLiteTransaction tr = Con.BeginTransaction())
                        {
                            foreach (DataRow Dro in LayDlg.LayTab.Rows)
                            {
                                using (SQLiteCommand Com = Con.CreateCommand())
                                {
                                    // Renames rows from _DEL_ + name to name; a name with no such
                                    // rows changes nothing.
                                    Com.CommandText = "update SHOT set TITLE = @NEWTITLE where TITLE = @TITLE";
                                    Com.Parameters.Add(new SQLiteParameter("@NEWTITLE", Dro["name"].ToString()));
                                    Com.Parameters.Add(new SQLiteParameter("@TITLE", "_DEL_" + Dro["name"].ToString()));
                                    Com.ExecuteNonQuery();
                                }
                            }
                            tr.Commit();
                        }
                        Con.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Returns a route line to its normal width of 4 after the hover width of 12 set by
        /// RT_MouseEnter.
        /// </summary>
        private void RT_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ((System.Windows.Shapes.Path)sender).StrokeThickness = 4;
        }
        private void RT_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ((System.Windows.Shapes.Path)sender).StrokeThickness = 12;
        }
        /// <summary>
        /// Handles a left click on a route line: it loads the line's group in time order, rebuilds
        /// the four parallel lists, picks the photo nearest the cursor and shows it.
        /// </summary>
        private void RT_MouseLBDown(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Marks this click as handled by a line, so the map's MouseDown does not also add a
            // ruler vertex.
            qLineClick = true;

            string DBPath = Properties.Settings.Default.DataPath + "LM.DB";
            string ConStr = "Data Source=" + DBPath;

            System.Windows.Shapes.Path SP = sender as System.Windows.Shapes.Path;
            // The line's Tag carries its group title, set when DB_Click built it.
            PhotoGrp.Text = (string)SP.Tag;

            int ninc = 0;
            // Only rows closer than this starting value can be chosen; with none, CurID keeps its
            // earlier value.
            double rd = 1000000d;

            using (SQLiteConnection Con = new SQLiteConnection(ConStr))
            {
                Con.Open();
                using (SQLiteDataAdapter da = new SQLiteDataAdapter("select * from SHOT where TITLE = @title ORDER by TM", Con))
                {
                    da.SelectCommand.Parameters.Add(new SQLiteParameter("@title", PhotoGrp.Text));

                    using (SQLiteCommandBuilder cb = new SQLiteCommandBuilder(da))
                    {
                        DataTable dt = new DataTable();
                        if (0 != da.Fill(dt))
                        {
                            // The lists are replaced only when the group has rows; otherwise the
                            // earlier group's lists stay.
                            nameList = new List<string>();
                            timeList = new List<string>();
                            rankList = new List<string>();
                            posList = new List<GMap.NET.PointLatLng>();

                            foreach (DataRow dr in dt.Rows)
                            {
                                GMap.NET.PointLatLng PLA = new GMap.NET.PointLatLng();
                                PLA.Lat = (double)dr["Y"];
                                PLA.Lng = (double)dr["X"];

                                posList.Add(PLA);

                                {
                                    // LANE_NO M rows get an MM prefix, which stops the marker-skip
                                    // buttons, since MM does not start with G.
                                    if (null != dr["LANE_NO"] && "M" == dr["LANE_NO"].ToString())
                                    {
                                        nameList.Add("MM" + dr["PHOTO_NAME"].ToString());
                                    }
                                    else
                                    {
                                        nameList.Add(dr["PHOTO_NAME"].ToString());
                                    }
                                }

                                timeList.Add(dr["TM"].ToString());
                                // The rank text uses the raw LV2 and RV2 columns and leaves out a
                                // side that is -1: levels 2 and -1 give 判定結果：L:2.
                                string Chank = "判定結果：";
                                if ("-1" != dr["LV2"].ToString())
                                {
                                    Chank = Chank + "L:" + dr["LV2"].ToString();
                                }
                                if ("-1" != dr["RV2"].ToString())
                                {
                                    Chank = Chank + " / R:" + dr["RV2"].ToString();
                                }
                                rankList.Add(Chank);
                                // 現地点に最も近い位置を算出
                                double rr = CM.calcDistHubeny(CurPos.Lat, CurPos.Lng, PLA.Lat, PLA.Lng);
                                // Keeps the closest row so far; with equal distances the earlier
                                // row in time wins.
                                if (rd > rr)
                                {
                                    rd = rr;
                                    CurID = ninc;
                                }

                                ninc++;
                            }
                        }
                    }
                }
                Con.Close();
            }

            PhotoTime.Text = timeList[CurID];
            // Removes MM to get the file name on disk; Replace drops every MM in the name.
            PhotoItem.Text = nameList[CurID].Replace("MM", "");
            PhotoRank.Text = rankList[CurID];

            // Moves the arrow to the chosen photo and turns it to face from the previous photo.
            CarDraw(CurID);

            BitmapImage bim = new BitmapImage();
            try
            {
                bim.BeginInit();
                // OnLoad reads the whole file during EndInit, so the image does not keep the file
                // open afterwards.
                bim.CacheOption = BitmapCacheOption.OnLoad;
                bim.UriSource = new Uri(Properties.Settings.Default.DataPath + PhotoGrp.Text + "\\" + PhotoItem.Text, UriKind.Absolute);
                bim.EndInit();
                // Both layers get their own copy of the same photo, so the fade starts from
                // matching images.
                PhotoB.Source = bim.Clone();
                PhotoF.Source = bim.Clone();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            bim = null;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {


        }

        /// <summary>
        /// Packs two values into one lParam: the high word is shifted into the upper 16 bits and
        /// the low word is masked to 16 bits, so (10, 20) gives 0x0014000A.
        /// </summary>
        public static IntPtr MakeLParam(int wLow, int wHigh)
        {
            return (IntPtr)(((short)wHigh << 16) | (wLow & 0xffff));
        }


        /// <summary>
        /// Handles a right click on the position arrow: it asks for a new mark, renames the photo
        /// nearest the cursor so its first letter shows the mark, updates its row and redraws the
        /// group's icons.
        /// </summary>
        private void RT_MouseRBDown(object sender, System.Windows.Input.MouseEventArgs e)
        {
            string DBPath = Properties.Settings.Default.DataPath + "LM.DB";
            string ConStr = "Data Source=" + DBPath;

            // The edit dialog opens at the mouse position within the window.
            DiagEdit wndD = new DiagEdit();
            wndD.Left = e.GetPosition(this).X;
            wndD.Top = e.GetPosition(this).Y;

            bool? result = wndD.ShowDialog();

            // The right press also starts a map drag, because right is the map's drag button, so
            // the drag is ended here once the dialog closes.
            MainMap.EndRightButtonDrag();
            if (result.HasValue ? result.Value : true)
            {
                DataRow drC = null;
                int ninc = 0;
                double rd = 1000000d;

                // The connection is never opened explicitly; Fill and Update open and close it
                // themselves.
                using (SQLiteConnection Con = new SQLiteConnection(ConStr))
                {
                    using (SQLiteDataAdapter da = new SQLiteDataAdapter("select * from SHOT where TITLE = @title ORDER by TM", Con))
                    {
                        da.SelectCommand.Parameters.Add(new SQLiteParameter("@title", PhotoGrp.Text));

                        using (SQLiteCommandBuilder cb = new SQLiteCommandBuilder(da))
                        {
                            DataTable dt = new DataTable();
                            if (0 != da.Fill(dt))
                            {

                                foreach (DataRow dr in dt.Rows)
                                {
                                    GMap.NET.PointLatLng PLA = new GMap.NET.PointLatLng();
                                    PLA.Lat = (double)dr["Y"];
                                    PLA.Lng = (double)dr["X"];

                                    // 現地点に最も近い位置を算出
                                    double rr = CM.calcDistHubeny(CurPos.Lat, CurPos.Lng, PLA.Lat, PLA.Lng);
                                    // Picks the row nearest CurPos; ties keep the earlier row.
                                    if (rd > rr)
                                    {
                                        rd = rr;
                                        drC = dr;
                                    }
                                }
                            }

                            string pn = drC["PHOTO_NAME"].ToString();
                            // Only the first character changes: mark 0 sets M and mark 1 sets G,
                            // so G_123.jpg with mark 0 becomes M_123.jpg.
                            StringBuilder newPN = new StringBuilder(pn);
                            // 接頭語の付与
                            try
                            {
                                if (wndD.NewLEV == 0)
                                {
                                    newPN[0] = 'M';
                                }
                                if (wndD.NewLEV == 1)
                                {
                                    newPN[0] = 'G';
                                }

                                // The file is renamed on disk first, so a failure here leaves the
                                // row unchanged.
                                File.Move(Properties.Settings.Default.DataPath + PhotoGrp.Text + "\\" + pn,
                                    Properties.Settings.Default.DataPath + PhotoGrp.Text + "\\" + newPN);
                                // The new name goes to the row and also to the list entry at
                                // CurID.
                                drC["PHOTO_NAME"] = nameList[CurID] = newPN.ToString();

                                // The command builder writes the renamed PHOTO_NAME back using the
                                // row's ID.
                                da.Update(dt);
                            }
                            catch (Exception ex)
                            {
                                System.Windows.MessageBox.Show(this, ex.Message);
                            }

                            // データを更新したので再表示
                            dt.Clear();

                            // Reloads the group and rebuilds its icons with the same filter
                            // DB_Click uses, since a changed first letter can switch an icon on or
                            // off.
                            if (0 != da.Fill(dt))
                            {
                                for (int n = MainMap.Markers.Count - 1; 0 <= n; n--)
                                {
                                    try
                                    {
                                        // Only this group's icons go; other groups' icons and
                                        // route lines stay.
                                        if (null != MainMap.Markers[n].Tag &&
                                            "ICO_" + PhotoGrp.Text == (string)MainMap.Markers[n].Tag)
                                        {
                                            MainMap.Markers.Remove(MainMap.Markers[n]);
                                        }
                                    }
                                    catch (Exception /* ex */)
                                    {
                                    }
                                }

                                foreach (DataRow drC1 in dt.Rows)
                                {
                                    string addMrk = null == drC1["LANE_NO"] ? "" : drC1["LANE_NO"].ToString();
                                    //走行写真レコードを除外（LANE_NOが空のレコード）
                                    if (false == drC1["PHOTO_NAME"].ToString().StartsWith("G") ||
                                         "" != addMrk)
                                    {
                                        GMap.NET.PointLatLng PLA = new GMap.NET.PointLatLng();
                                        PLA.Lat = (double)drC1["Y"];
                                        PLA.Lng = (double)drC1["X"];
                                        AppendSym(PLA, drC1["TITLE"].ToString(), drC1["PHOTO_NAME"].ToString(), PhotoGrp.Text, addMrk);
                                    }
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Selects a group's first photo after DB_Click: it fills the parallel lists in time order,
        /// shows photo 0 and places the arrow. An empty title returns at once.
        /// </summary>
        private void RT_Loaded(string title)
        {
            string DBPath = Properties.Settings.Default.DataPath + "LM.DB";
            string ConStr = "Data Source=" + DBPath;
            if ("" == title) return;

            // The group title box later supplies the folder part of every photo path.
            PhotoGrp.Text = title;
            using (SQLiteConnection Con = new SQLiteConnection(ConStr))
            {
                using (SQLiteDataAdapter da = new SQLiteDataAdapter("select * from SHOT where TITLE = @title ORDER by TM", Con))
                {
                    da.SelectCommand.Parameters.Add(new SQLiteParameter("@title", PhotoGrp.Text));

                    using (SQLiteCommandBuilder cb = new SQLiteCommandBuilder(da))
                    {
                        DataTable dt = new DataTable();
                        if (0 != da.Fill(dt))
                        {
                            nameList = new List<string>();
                            timeList = new List<string>();
                            rankList = new List<string>();
                            posList = new List<GMap.NET.PointLatLng>();

                            foreach (DataRow dr in dt.Rows)
                            {
                                GMap.NET.PointLatLng PLA = new GMap.NET.PointLatLng();
                                PLA.Lat = (double)dr["Y"];
                                PLA.Lng = (double)dr["X"];
                                posList.Add(PLA);
                                if (null != dr["LANE_NO"] && "M" == dr["LANE_NO"].ToString())
                                {
                                    nameList.Add("MM" + dr["PHOTO_NAME"].ToString());
                                }
                                else
                                {
                                    nameList.Add(dr["PHOTO_NAME"].ToString());
                                }
                                timeList.Add(dr["TM"].ToString());
                                string Chank = "判定結果：";
                                if ("-1" != dr["LV2"].ToString())
                                {
                                    Chank = Chank + "L:" + dr["LV2"].ToString();
                                }
                                if ("-1" != dr["RV2"].ToString())
                                {
                                    Chank = Chank + " / R:" + dr["RV2"].ToString();
                                }
                                rankList.Add(Chank);
                            }
                        }
                    }
                }
            }

            // Always starts at the first photo in time order.
            CurID = 0;
            PhotoTime.Text = timeList[CurID];
            PhotoItem.Text = nameList[CurID].Replace("MM", "");
            PhotoRank.Text = rankList[CurID];

            CarDraw(CurID);

            // Loaded as in RT_MouseLBDown: read in full, then cloned into both photo layers.
            BitmapImage bim = new BitmapImage();
            try
            {
                bim.BeginInit();
                bim.CacheOption = BitmapCacheOption.OnLoad;
                bim.UriSource = new Uri(Properties.Settings.Default.DataPath + PhotoGrp.Text + "\\" + PhotoItem.Text, UriKind.Absolute);
                bim.EndInit();
                PhotoB.Source = bim.Clone();
                PhotoF.Source = bim.Clone();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            bim = null;
        }

        // 車アイコンを描画する
        private void CarDraw(int ID)
        {
            // Only one arrow is kept; the previous one is removed before the new one is placed.
            if (null != Car) MainMap.Markers.Remove(Car);

            // The previous index gives the heading; photo 0 uses itself, so its angle comes from
            // one point only.
            int prID = (0 == ID ? 0 : ID - 1);

            Car = new GMap.NET.WindowsPresentation.GMapMarker(posList[ID]);
            CustomMarkers.Arrow IC = new CustomMarkers.Arrow("", "");
            RotateTransform RT = new RotateTransform();
            // The arrow turns about (16, 16) by the angle from the previous photo to this one.
            RT.Angle = RB.getAngle(posList[prID], posList[ID]);
            RT.CenterX = 16;
            RT.CenterY = 16;
            IC.RenderTransform = RT;

            System.Windows.Controls.Image Img = new System.Windows.Controls.Image();
            RenderOptions.SetBitmapScalingMode(Img, System.Windows.Media.BitmapScalingMode.LowQuality);
            Img.Stretch = System.Windows.Media.Stretch.None;
            Img.Opacity = IC.Opacity;
            Img.MouseEnter += new System.Windows.Input.MouseEventHandler(image_MouseEnter);
            Img.MouseLeave += new System.Windows.Input.MouseEventHandler(image_MouseLeave);
            // A right-button release on the arrow opens the mark editor in RT_MouseRBDown.
            Img.MouseRightButtonUp += new System.Windows.Input.MouseButtonEventHandler(RT_MouseRBDown);
            // The arrow control is rendered once into a bitmap, which becomes the image shown as
            // the marker.
            Img.Source = ToImageSource(IC);

            Img.Tag = IC;
            Car.Shape = Img;
            // Moving the marker back by half the arrow's size centres it on the photo position.
            Car.Offset = new System.Windows.Point(-IC.Width / 2, -IC.Height / 2);
            MainMap.Markers.Add(Car);
        }


        private void HELPButton_Click(object sender, RoutedEventArgs e)
        {
            // One handler serves four ribbon buttons and tells them apart by Name.
            string RName = (sender as System.Windows.Controls.Ribbon.RibbonButton).Name;
            if (RName == "HELP")
            {
                try
                {
                    // The settings dialog is filled from the current settings; nothing is saved
                    // unless it is accepted.
                    Setting st = new Setting();
                    st.sysVersion.Text = Properties.Settings.Default.sysVersion;
                    st.DataPath.Text = Properties.Settings.Default.DataPath;
                    st.lOFS.Text = Properties.Settings.Default.LOFS.ToString();
                    st.rOFS.Text = Properties.Settings.Default.ROFS.ToString();
                    st.pinA.Text = Properties.Settings.Default.pinA;
                    st.pinB.Text = Properties.Settings.Default.pinB;
                    st.pinC.Text = Properties.Settings.Default.pinC;
                    st.pinD.Text = Properties.Settings.Default.pinD;
                    st.pinM.Text = Properties.Settings.Default.pinM;
                    bool? DResult = st.ShowDialog();
                    // A null dialog result counts as accepted, like the other dialogs in this
                    // window.
                    if (DResult.HasValue ? DResult.Value : true)
                    {
                        // Both offsets are parsed before any setting is assigned, so text that is
                        // not a number throws into the catch and nothing changes.
                        double lOFS = double.Parse(st.lOFS.Text);
                        double rOFS = double.Parse(st.rOFS.Text);
                        // The new data path gets a trailing backslash, which later path
                        // concatenation needs.
                        Properties.Settings.Default.DataPath = st.DataPath.Text;
                        if (!Properties.Settings.Default.DataPath.EndsWith("\\"))
                        {
                            Properties.Settings.Default.DataPath += "\\";
                        }
                        Properties.Settings.Default.pinA = st.pinA.Text;
                        Properties.Settings.Default.pinB = st.pinB.Text;
                        Properties.Settings.Default.pinC = st.pinC.Text;
                        Properties.Settings.Default.pinD = st.pinD.Text;
                        Properties.Settings.Default.pinM = st.pinM.Text;
                        Properties.Settings.Default.LOFS = lOFS;
                        Properties.Settings.Default.ROFS = rOFS;
                        Properties.Settings.Default.Save();

                        // Runs the database and licence routine again, so LM.DB is created in a
                        // new data folder.
                        isFirstActive = true;
                        RibbonWindow_Activated(null, null);
                    }
                }
                catch (Exception er)
                {
                    System.Windows.MessageBox.Show(this, er.Message);
                }
            }
            else if (RName == "SUPPORT")
            {
                // The document names are relative, so they are looked up in the current directory
                // and opened by the shell's file association.
                System.Diagnostics.Process.Start("quest.pdf");
            }
            else if (RName == "MANUAL")
            {
                System.Diagnostics.Process.Start("RoadView.chm");
            }
            else if (RName == "GUIDE")
            {
                System.Diagnostics.Process.Start("guidemap.pdf");
            }
        }

        /// <summary>
        /// Centres the main map on the first coordinates an address-search web service returns for
        /// the text in TBSearch.
        /// </summary>
        private void RibbonButton_Click_1(object sender, RoutedEventArgs e)
        {
            //国土地理院●アドレスマッチングサービス APIについて
            //http://msearch.gsi.go.jp/address-search/AddressSearch?q=

            using (WebClient client1 = new WebClient())
            {
                // The search text is appended to the query as typed, without URL encoding.
                string URL = "http://msearch.gsi.go.jp/address-search/AddressSearch?q=" + TBSearch.Text;

                try
                {
                    Byte[] data = client1.DownloadData(URL);
                    string str = Encoding.UTF8.GetString(data);

                    // The reply is not parsed as JSON; the code looks for the text coordinates":[
                    // and reads what follows.
                    int i = str.IndexOf("coordinates\":[" );
                    if (-1 != i)
                    {
                        // 14 is the length of the marker text, so the substring starts at the
                        // first number.
                        str = str.Substring(i + 14);
                        // The first value after the marker is read as longitude and the second,
                        // with ] removed, as latitude; the map takes latitude first.
                        string[] xy = str.Split(',');
                        double dx = Double.Parse(xy[0]);
                        double dy = Double.Parse(xy[1].Replace("]", ""));
                        MainMap.Position = new GMap.NET.PointLatLng(dy, dx);
                    }
                }
                catch (Exception /* ex */ )
                {

                }

            }
        }


        /// <summary>
        /// Asks a reverse-geocoding web service for the main map centre and returns text cut from
        /// the reply, or an empty string on failure or when the reply lacks results.
        /// </summary>
        private string CenterADR()
        {
            using (WebClient client1 = new WebClient())
            {
                string URL = "http://mreversegeocoder.gsi.go.jp/reverse-geocoder/LonLatToAddress?lon=" + MainMap.Position.Lng.ToString() + "&lat=" + MainMap.Position.Lat.ToString();
                try
                {

                    Byte[] data = client1.DownloadData(URL);
                    string str = Encoding.UTF8.GetString(data);

                    int i = str.IndexOf("results");
                    if (-1 != i)
                    {
                        // Returns the fourth ':'-separated piece without quotes and braces:
                        // {"results":{"a":"1","b":"2"}} gives 2.
                        return str.Split(new char[] { ':' })[3].Replace("\"", "").Replace("}", "");
                    }
                }
                catch (Exception /* ex */ )
                {

                }
            }

            return "";
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // A turns the map's bearing down by one and Z turns it up by one on each key press.
            if (e.Key == Key.A)
            {
                MainMap.Bearing--;
            }
            else if (e.Key == Key.Z)
            {
                MainMap.Bearing++;
            }
        }

        private void RibbonApplicationMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Adds one photo icon. The image follows the photo name's first letter, or M when the lane
        /// mark is M, and the marker is tagged ICO_ plus the group.
        /// </summary>
        private void AppendSym(GMap.NET.PointLatLng pos, string Grp, string key, string Lay, string addMrk)
        {
            GMap.NET.WindowsPresentation.GMapMarker iconMarker = new GMap.NET.WindowsPresentation.GMapMarker(pos);

            // The click data is built before key may be replaced below, so it keeps the real photo
            // name used to open the file.
            CustomMarkers.Arrow IC = new CustomMarkers.Arrow(Grp, key);
            if ("M" == addMrk)
            {
                key = addMrk;
            }

            System.Windows.Controls.Image Img = new System.Windows.Controls.Image();
            RenderOptions.SetBitmapScalingMode(Img, System.Windows.Media.BitmapScalingMode.LowQuality);

            Img.Stretch = System.Windows.Media.Stretch.None;
            Img.Source = null;
            // Letters without a mapping, and mapped letters whose pin image is missing, leave the
            // source null for the fallback below.
            switch (key[0])
            {
                case 'A':
                    if (null != BimA)
                    {
                        Img.Source = BimA;
                    }
                    break;
                case 'B':
                    if (null != BimB)
                    {
                        Img.Source = BimB;
                    }
                    break;
                case 'X':
                    if (null != BimC)
                    {
                        Img.Source = BimC;
                    }
                    break;
                case 'Y':
                    if (null != BimD)
                    {
                        Img.Source = BimD;
                    }
                    break;
                case 'M':
                    if (null != BimM)
                    {
                        Img.Source = BimM;
                    }
                    break;
            }
            if (null == Img.Source)
            {
                // The fallback is the image of the V_PIYO element, so every icon gets some image.
                Img.Source = V_PIYO.Source;
            }

            Img.Tag = IC;
            Img.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(image_MouseLBDown);
            iconMarker.Tag = "ICO_" + Lay;
            iconMarker.Shape = Img;
            // Shifts the image 22 pixels left and 40 up from the photo position.
            iconMarker.Offset = new System.Windows.Point(-22, -40);
            MainMap.Markers.Add(iconMarker);
        }

        // DrawingVisualをImageSourceに（WPF Image出力ツール）
        public System.Windows.Media.Imaging.RenderTargetBitmap ToImageSource(FrameworkElement obj)
        {
            // Renders an element to a 96-dpi Pbgra32 bitmap of its Width and Height. The layout
            // transform is removed and the margin shifted during rendering, then both are
            // restored.
            System.Windows.Media.Imaging.RenderTargetBitmap bmp = null;

            var transform = obj.LayoutTransform;
            obj.LayoutTransform = null;

            var margin = obj.Margin;
            // Left and top margins become 0 and the right and bottom ones take the differences, so
            // a margin of 5, 5, 10, 10 renders as 0, 0, 5, 5.
            obj.Margin = new Thickness(0, 0, margin.Right - margin.Left, margin.Bottom - margin.Top);

            var size = new Size(obj.Width, obj.Height);
            obj.Measure(size);
            obj.Arrange(new Rect(size));

            // The bitmap size comes from the element's Width and Height values, cut to whole
            // pixels.
            bmp = new System.Windows.Media.Imaging.RenderTargetBitmap(
                (int)size.Width, (int)size.Height, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            bmp.Render(obj);

            // Freezing makes the bitmap read-only so it can be shared.
            if (bmp.CanFreeze)
            {
                bmp.Freeze();
            }

            obj.LayoutTransform = transform;
            obj.Margin = margin;

            return bmp;
        }

        /// <summary>
        /// Ends the hover enlargement that image_MouseEnter applied.
        /// </summary>
        private void image_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as System.Windows.Controls.Image).RenderTransform = null;
        }
        /// <summary>
        /// Enlarges the hovered icon to 1.2 times about (16, 16).
        /// </summary>
        private void image_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as System.Windows.Controls.Image).RenderTransform = new ScaleTransform(1.2, 1.2, 16, 16);
        }

        /// <summary>
        /// Handles a click on a photo icon: it shows that photo, fills the group's parallel lists
        /// and sets CurID to the row with the same photo name.
        /// </summary>
        private void image_MouseLBDown(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Keeps the map's MouseDown for this click from adding a ruler vertex.
            qLineClick = true;
            CustomMarkers.Arrow IC =
            (sender as System.Windows.Controls.Image).Tag as CustomMarkers.Arrow;

            BitmapImage bim = new BitmapImage();
            try
            {
                bim.BeginInit();
                bim.CacheOption = BitmapCacheOption.OnLoad;
                // The icon carries its group and the real photo name, so the file path needs no
                // lookup.
                bim.UriSource = new Uri(Properties.Settings.Default.DataPath + IC.grp + "\\" + IC.name, UriKind.Absolute);
                bim.EndInit();
                PhotoB.Source = bim.Clone();
                PhotoF.Source = bim.Clone();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(this, ex.Message);
            }
            bim = null;

            PhotoGrp.Text = IC.grp;
            PhotoItem.Text = IC.name;

            // Counts rows so that CurID can be set to the matching row's position.
            int ninc = 0;
            string DBPath = Properties.Settings.Default.DataPath + "LM.DB";
            string ConStr = "Data Source=" + DBPath;

            using (SQLiteConnection Con = new SQLiteConnection(ConStr))
            {
                using (SQLiteDataAdapter da = new SQLiteDataAdapter("select * from SHOT where TITLE = @title ORDER by TM", Con))
                {
                    da.SelectCommand.Parameters.Add(new SQLiteParameter("@title", PhotoGrp.Text));

                    using (SQLiteCommandBuilder cb = new SQLiteCommandBuilder(da))
                    {
                        DataTable dt = new DataTable();
                        if (0 != da.Fill(dt))
                        {
                            nameList = new List<string>();
                            timeList = new List<string>();
                            rankList = new List<string>();
                            posList = new List<GMap.NET.PointLatLng>();

                            foreach (DataRow dr in dt.Rows)
                            {
                                GMap.NET.PointLatLng PLA = new GMap.NET.PointLatLng();
                                PLA.Lat = (double)dr["Y"];
                                PLA.Lng = (double)dr["X"];

                                posList.Add(PLA);

                                if (null != dr["LANE_NO"] && "M" == dr["LANE_NO"].ToString())
                                {
                                    nameList.Add("MM" + dr["PHOTO_NAME"].ToString());
                                }
                                else
                                {
                                    nameList.Add(dr["PHOTO_NAME"].ToString());
                                }

                                timeList.Add(dr["TM"].ToString());

                                string Chank = "判定結果：";
                                if ("-1" != dr["LV2"].ToString())
                                {
                                    Chank = Chank + "L:" + dr["LV2"].ToString();
                                }
                                if ("-1" != dr["RV2"].ToString())
                                {
                                    Chank = Chank + " / R:" + dr["RV2"].ToString();
                                }
                                rankList.Add(Chank);


                                // Compares with the stored name, not the list entry, because list
                                // entries may carry the MM prefix; if several match, the last one
                                // wins.
                                if (PhotoItem.Text == dr["PHOTO_NAME"].ToString())
                                {
                                    CurID = ninc;
                                }

                                ninc++;
                            }
                        }
                    }
                }
            }

            // PhotoItem was already set from the icon, so only the time and rank labels follow
            // CurID here.
            PhotoTime.Text = timeList[CurID];
            PhotoRank.Text = rankList[CurID];
        }

        // 禁則文字が含まれているかをチェックする
        private bool isCleanString(string str)
        {
            // Empty titles fail, which makes RegNewData ask again.
            if ("" == str) return false;

            // Nineteen forbidden characters; a title fails on the first one found, so road-1
            // passes and a/b fails.
            string[] strng = {
                "!", "\"", "#", "$", "%", "&",
                "'", "~", "|", "^", "\\", "@",
                "`", ":", "*", ";", "+", "/", "?" };

            foreach (String s in strng)
            {
                if (-1 != str.IndexOf(s)) return false;
            }
            return true;
        }

        #endregion

        #region -- Mouse control--
        /// <summary>
        /// True while a mouse button is held on the photo area; DragBase is the last mouse position
        /// during the pan.
        /// </summary>
        bool PhotoDragging = false;
        Point DragBase;

        /// <summary>
        /// Shows the current photo as the photo area's background brush, cropped by the zoom and
        /// centre fields; initFlg first resets to the whole image. Any exception, such as no photo
        /// being loaded, is swallowed.
        /// </summary>
        private void PhotoDisp(bool initFlg)
        {
            try
            {
                ImageBrush X = new ImageBrush();
                X.AlignmentX = AlignmentX.Left;
                X.AlignmentY = AlignmentY.Top;
                X.Stretch = System.Windows.Media.Stretch.Uniform;
                X.ViewboxUnits = BrushMappingMode.Absolute;

                // The front layer supplies the picture while its opacity is above 0.2; once a fade
                // has mostly hidden it, the back layer does.
                if (0.2 < FrontOpacity)
                {
                    X.ImageSource = PhotoF.Source;
                }
                else
                {
                    X.ImageSource = PhotoB.Source;
                }

                if (initFlg)
                {
                    CenterX = X.ImageSource.Width / 2;
                    CenterY = X.ImageSource.Height / 2;
                    Zoom = 1d;
                }

                double wid = X.ImageSource.Width;
                double hig = X.ImageSource.Height;

                // The Viewbox is the zoom fraction of the image centred on CenterX and CenterY: a
                // 4000 x 3000 image at Zoom 0.5 centred at 2000, 1500 gives the rectangle 1000,
                // 750, 2000, 1500.
                double posX = CenterX - wid * Zoom * 0.5;
                double posY = CenterY - hig * Zoom * 0.5;

                X.Viewbox = new Rect(posX, posY, wid * Zoom, hig * Zoom);

                // With a 4000-wide image in an 800-pixel-wide area, delta is 5 image units per
                // screen pixel, which scales panning.
                delta = X.ImageSource.Width / mapgroup.ActualWidth;
                // The arrow is redrawn each time so it stays on the shown photo's position.
                CarDraw(CurID);
                mapgroup.Background = X;
                X = null;
            }
            catch (Exception ex)
            {
                string str = ex.Message;
            }
        }

        private void SubMap_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Removes the photo background and shows the main map again, undoing Photo_MouseDown.
            mapgroup.Background = null;
            MainMap.Visibility = System.Windows.Visibility.Visible;
        }


        private void Photo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A right click saves a copy of the current photo file; any other button opens the
            // photo view full-size over the map.
            if (MouseButtonState.Pressed == e.RightButton)
            {
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.FileName = PhotoItem.Text;
                dlg.Filter = "すべてのファイル|*.*|JPEG ファイル|*.jpg";
                dlg.FilterIndex = 2;

                if (dlg.ShowDialog() == true)
                {
                    try
                    {
                        // The copy overwrites an existing file, since the save dialog has already
                        // asked.
                        File.Copy(Properties.Settings.Default.DataPath + PhotoGrp.Text + "\\" + PhotoItem.Text, dlg.FileName, true);
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show(this, ex.Message);
                    }
                }
            }
            else
            {
                // Starts from the whole image, then hides the map so the background brush shows.
                PhotoDisp(true);
                MainMap.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void mapgroup_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // One standard wheel notch of 120 forward lowers Zoom by 0.12, which zooms in; the
            // result is clamped to 0.1 to 1.0.
            Zoom -= e.Delta / 1000d;
            if (0.1 > Zoom) Zoom = 0.1;
            if (1.0 < Zoom) Zoom = 1.0;

            PhotoDisp(false);
        }

        private void mapgroup_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PhotoDragging = true;
            // The drag origin is measured against MainMap even while it is hidden.
            DragBase = e.GetPosition(MainMap);
        }

        private void mapgroup_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            PhotoDragging = false;
        }

        private void mapgroup_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            PhotoDragging = false;
        }

        private void mapgroup_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            PhotoDragging = true;
            DragBase = e.GetPosition(MainMap);
        }

        private void mapgroup_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            PhotoDragging = false;
        }

        private void mapgroup_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (PhotoDragging)
            {
                Point po = e.GetPosition(MainMap);

                // The centre moves against the drag, scaled to image units: a 10-pixel drag to the
                // right with delta 5 and Zoom 0.5 moves CenterX 25 units left.
                CenterX += (DragBase.X - po.X) * delta * Zoom;
                CenterY += (DragBase.Y - po.Y) * delta * Zoom;

                // The base follows the mouse, so each move adds only its own step.
                DragBase = po;
                PhotoDisp(false);
            }
        }
        #endregion

        #region -- Video control --
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            V_SetNewPhoto();
            // Lets rendering and input run between playback steps.
            DoEvents();
        }

        private void dispatcherTimerMini_Tick(object sender, EventArgs e)
        {
            try
            {
                // Each tick moves the front opacity by deltaOpacity; at a pitch of 1 one tick
                // completes the fade, and at 0.1 ten ticks do.
                FrontOpacity += deltaOpacity;
                PhotoF.Opacity = FrontOpacity;
                // At either end the value is clamped, the viewer redrawn from the now-visible
                // layer and the fade timer stopped.
                if (1.0 <= FrontOpacity)
                {
                    FrontOpacity = 1.0;
                    PhotoDisp(false);
                    dispatcherTimerMini.Stop();
                }
                if (0.0 >= FrontOpacity)
                {
                    FrontOpacity = 0.0;
                    PhotoDisp(false);
                    dispatcherTimerMini.Stop();
                }
            }
            catch (Exception /* ex */)
            {
            }
        }
        /// <summary>
        /// Playback direction; V_SetNewPhoto changes CurID only for PREV and NEXT.
        /// </summary>
        private enum PlayDir
        {
            TOP = 0,
            PREV,
            NEXT,
            END,
            NONE
        };
        private PlayDir PlayDirection = PlayDir.NONE;
        /// <summary>
        /// Playback step in milliseconds, set from the speed slider as the slider value times 100.
        /// </summary>
        private int TimmerMSec = 2000;

        /// <summary>
        /// Fade step per tick, 1 or 0.1; the fade timer interval is also scaled by it.
        /// </summary>
        double miniPitch = 1d;

        /// <summary>
        /// One playback step: moves CurID in the play direction, recentres the map, loads the photo
        /// into the hidden layer and starts the fade that reveals it. Reaching either end stops the
        /// timer and restores the button icon.
        /// </summary>
        private void V_SetNewPhoto()
        {
            try
            {
                switch (PlayDirection)
                {
                    case PlayDir.PREV:
                        // Playing backwards stops at the first photo, and the reverse button shows
                        // its stopped icon again.
                        if (0 >= CurID)
                        {
                            V_PLAYBACK.Source = PLAYBACK;
                            dispatcherTimer.Stop();
                            return;
                        }
                        else
                        {
                            CurID--;
                            PhotoItem.Text = nameList[CurID].Replace("MM", "");
                            PhotoTime.Text = timeList[CurID];
                            PhotoRank.Text = rankList[CurID];
                            MainMap.Position = posList[CurID];
                        }
                        break;
                    case PlayDir.NEXT:
                        // Playing forwards stops at the last photo.
                        if (nameList.Count - 1 <= CurID)
                        {
                            V_PLAY.Source = PLAY;
                            dispatcherTimer.Stop();
                            return;
                        }
                        else
                        {
                            CurID++;
                            PhotoItem.Text = nameList[CurID].Replace("MM", "");
                            PhotoTime.Text = timeList[CurID];
                            PhotoRank.Text = rankList[CurID];
                            MainMap.Position = posList[CurID];
                        }
                        break;
                }

                BitmapImage bim = new BitmapImage();
                bim.BeginInit();
                bim.CacheOption = BitmapCacheOption.OnLoad;
                bim.UriSource = new Uri(Properties.Settings.Default.DataPath + PhotoGrp.Text + "\\" + PhotoItem.Text, UriKind.Absolute);
                bim.EndInit();

                // The new photo goes to whichever layer is hidden: with the front showing it loads
                // into the back and the front fades out, and the reverse loads into the front and
                // fades it in.
                if (FrontOpacity > 0.5)
                {
                    PhotoB.Source = bim.Clone();
                    deltaOpacity = -miniPitch;
                }
                else
                {
                    PhotoF.Source = bim.Clone();
                    deltaOpacity = miniPitch;
                }

                // The fade takes about one step interval: at 2000 ms and pitch 0.1, ticks every
                // 200 ms over ten ticks; at pitch 1, a single tick after 2000 ms.
                int TMS = (int)(TimmerMSec * miniPitch);
                dispatcherTimerMini.Interval = new TimeSpan(0, 0, 0, 0, TMS);
                dispatcherTimerMini.Start();
                // The sub map follows the main map, which was moved to the new photo's position
                // above.
                SubMap.Position = MainMap.Position;
                PhotoDisp(false);
                bim = null;
            }
            catch (Exception /* ex */)
            {

            }
        }

        /// <summary>
        ///停止描画処理
        /// </summary>
        private void V_STOP_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Handles every playback button by sender Name. Before any group is loaded nameList is
            // null, so the first check throws into the empty catch and the click does nothing.
            try
            {
                if (nameList.Count == 0) return;
                if ("" == PhotoGrp.Text || "" == PhotoItem.Text) return;

                var vs = sender as System.Windows.Controls.Image;
                // The blend button only toggles fade mode and returns, without touching the timers
                // or the current photo.
                if ("V_BLEND" == vs.Name)
                {
                    if (BLEND)
                    {
                        V_BLEND.Source = BLEND_OFF;
                        miniPitch = 1d;
                    }
                    else
                    {
                        V_BLEND.Source = BLEND_ON;
                        miniPitch = 0.1d;
                    }
                    BLEND = !BLEND;
                    return;
                }

                // Any other button first stops playback and the fade and shows both play buttons
                // as stopped.
                dispatcherTimer.Stop();
                dispatcherTimerMini.Stop();
                V_PLAY.Source = PLAY;
                V_PLAYBACK.Source = PLAYBACK;


                switch (vs.Name)
                {
                    case "V_RW":
                        PlayDirection = PlayDir.NONE;
                        CurID = 0;
                        break;
                    // Steps back at least once, then on over G-named photos, stopping at index 0:
                    // for names A, X, G, G, B from index 4 it stops at 1.
                    case "V_PLAYBACKM":
                        PlayDirection = PlayDir.NONE;
                        do
                        {
                            CurID--;
                            if (0 > CurID) CurID = 0;
                            if (0 == CurID) break;
                        } while (nameList[CurID].StartsWith("G"));
                        break;
                    // Single step back, held at 0.
                    case "V_PLAYBACK1":
                        PlayDirection = PlayDir.NONE;
                        CurID--;
                        if (0 > CurID) CurID = 0;
                        break;
                    // Reverse play; the timer then calls V_SetNewPhoto every TimmerMSec.
                    case "V_PLAYBACK":
                    case "V_PLAYBACKING":
                        V_PLAYBACK.Source = PLAYBACKING;
                        PlayDirection = PlayDir.PREV;
                        dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, TimmerMSec);
                        dispatcherTimer.Start();
                        break;
                    // Stop leaves the current photo as it is and returns without reloading.
                    case "V_STOP":
                        PlayDirection = PlayDir.NONE;
                        return;
                    case "V_PLAY":
                    case "V_PLAYING":
                        V_PLAY.Source = PLAYING;
                        PlayDirection = PlayDir.NEXT;
                        dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, TimmerMSec);
                        dispatcherTimer.Start();
                        break;
                    // Single step forward, held at the last index.
                    case "V_PLAY1":
                        PlayDirection = PlayDir.NONE;
                        CurID++;
                        if (CurID > nameList.Count - 1) CurID = nameList.Count - 1;
                        break;
                    // Mirror of the backward skip: steps forward over G-named photos and stops at
                    // the last index.
                    case "V_PLAYM":
                        PlayDirection = PlayDir.NONE;
                        do
                        {
                            CurID++;
                            if (CurID > nameList.Count - 1) CurID = nameList.Count - 1;
                            if (nameList.Count - 1 == CurID) break;
                        } while (nameList[CurID].StartsWith("G"));
                        break;
                    case "V_FF":
                        PlayDirection = PlayDir.NONE;
                        CurID = nameList.Count - 1;
                        break;
                    default:
                        break;
                }

                // After a move the labels, map position and front photo are refreshed from CurID,
                // and the front layer is made fully opaque.
                PhotoItem.Text = nameList[CurID].Replace("MM", "");
                PhotoTime.Text = timeList[CurID];
                PhotoRank.Text = rankList[CurID];
                MainMap.Position = posList[CurID];
                FrontOpacity = 1d;

                BitmapImage bim = new BitmapImage();
                bim.BeginInit();
                bim.CacheOption = BitmapCacheOption.OnLoad;
                bim.UriSource = new Uri(Properties.Settings.Default.DataPath + PhotoGrp.Text + "\\" + PhotoItem.Text, UriKind.Absolute);
                bim.EndInit();

                PhotoF.Source = bim.Clone();
                bim = null;
                PhotoF.Opacity = FrontOpacity;

                SubMap.Position = MainMap.Position;
                PhotoDisp(false);
            }
            catch (Exception /* ex */ )
            {

            }
        }

        /// <summary>
        /// Enlarges the hovered playback button to 1.2 times about (24, 24).
        /// </summary>
        private void V_STOP_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as System.Windows.Controls.Image).RenderTransform = new ScaleTransform(1.2, 1.2, 24, 24);
        }

        private void V_STOP_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as System.Windows.Controls.Image).RenderTransform = null;
        }

        private void V_STOP_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void VIDEOSPEED_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The value is truncated before scaling, so 7.8 gives 700 ms; a running playback timer
            // takes the new interval.
            TimmerMSec = (int)e.NewValue * 100;
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, TimmerMSec);
        }


        /// <summary>
        ///googleマップ表示
        /// </summary>
        private void RibbonButton_Click_3(object sender, RoutedEventArgs e)
        {

            // Writes the browser-emulation mode for this executable's name under the current user,
            // which sets the rendering mode of the web browser control inside this process.
            string key = @"HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
            string pro = Process.GetCurrentProcess().ProcessName + ".exe";
            int type = 11000;
            Microsoft.Win32.Registry.SetValue(key, pro, type, Microsoft.Win32.RegistryValueKind.DWord);

            google gg = new google();
            // Opens a web map at the main map's centre in a separate window kept above the others.
            gg.WB.Source = new Uri("https://maps.google.co.jp/maps?ll=" + 
                                MainMap.Position.Lat.ToString() + "," +  MainMap.Position.Lng.ToString()+"&t=k&z=24");
            gg.Topmost = true;
            gg.Show();
        }

        /// <summary>
        /// Pushes a nested dispatcher frame that ends when a Background-priority callback runs, so
        /// pending work of higher priority, such as input and rendering, runs first.
        /// </summary>
        public void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
            new DispatcherOperationCallback(ExitFrames), frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Ends the frame pushed by DoEvents once the dispatcher reaches Background priority.
        /// </summary>
        public object ExitFrames(object f)
        {
            ((DispatcherFrame)f).Continue = false;
            return null;
        }


        #endregion


        private void filter_Click(object sender, RoutedEventArgs e)
        {
            // Uses the group dialog and redraw of DB_Click.
            DB_Click(null, null);
        }

        /// <summary>
        /// Clears all ruler and polygon vertices; the redraw then removes the measure line and
        /// empties the distance text.
        /// </summary>
        private void RibbonButton_Click_5(object sender, RoutedEventArgs e)
        {
            Distance.Clear();
            DistanceDisplay();
        }

        private void PACKAGE_Click(object sender, RoutedEventArgs e)
        {
            // Unchecking only redraws the measurement; checking turns ruler mode off, because the
            // two modes share the Distance list.
            if (false == PACKAGE.IsChecked.Value)
            {
                if (0 != Distance.Count)
                {
                    DistanceDisplay();
                }
                return;
            }

            RULER.IsChecked = false;
        }

        /// <summary>
        /// Mirror of PACKAGE_Click: checking the ruler turns polygon mode off.
        /// </summary>
        private void RULER_Click(object sender, RoutedEventArgs e)
        {
            if (false == RULER.IsChecked.Value)
            {
                if (0 != Distance.Count)
                {
                    DistanceDisplay();
                }
                return;
            }

            PACKAGE.IsChecked = false;
        }

        /// <summary>
        /// Redraws the measure line and total. In ruler or polygon mode the cursor position is
        /// added as a temporary last point; the last element is removed again at the end.
        /// </summary>
        private void DistanceDisplay()
        {
            if (null != MeasureRT)
            {
                MainMap.Markers.Remove(MeasureRT);
                MeasureRT = null;
            }

            if (RULER.IsChecked.Value == true || PACKAGE.IsChecked.Value == true)
            {
                Distance.Add(CurPos);
            }

            // Fewer than two points give no distance and no line.
            if (Distance.Count < 2)
            {
                Dist.Text = "";
            }
            else
            {
                double tot = 0;
                // Sums the legs between consecutive points, including the temporary cursor point.
                for (int n = 1; n < Distance.Count; n++)
                {
                    tot += CM.calcDistHubeny(Distance[n - 1].Lat, Distance[n - 1].Lng,
                                              Distance[n].Lat, Distance[n].Lng);
                }

                // The total is rounded to whole metres with thousands separators, e.g. 12345.6
                // shows as 12,346m.
                Dist.Text = tot.ToString("###,###,###") + "m";

                //計測用MARKER
                MeasureRT = new GMap.NET.WindowsPresentation.GMapRoute(Distance);
                // Hit testing is turned off so clicks on the line reach the map and add vertices.
                MeasureRT.Shape = new System.Windows.Shapes.Path();
                (MeasureRT.Shape as System.Windows.Shapes.Path).Tag = "Measure";
                (MeasureRT.Shape as System.Windows.Shapes.Path).Stroke = new SolidColorBrush(Color.FromArgb(200, 0, 0, 255));
                (MeasureRT.Shape as System.Windows.Shapes.Path).StrokeThickness = 4;
                (MeasureRT.Shape as System.Windows.Shapes.Path).IsHitTestVisible = false;

                MainMap.Markers.Add(MeasureRT);
            }

            if (0 < Distance.Count)
            {
                Distance.RemoveAt(Distance.Count - 1);
            }
        }

        /// <summary>
        /// Saves a PNG screenshot of the grid GRD to the desktop as RV- plus the current date and
        /// time, with : and / taken out of the name.
        /// </summary>
        private void RibbonButton_Click_6(object sender, RoutedEventArgs e)
        {
            try
            {
                var toppanel = GRD;
                // The height comes from the grid's drawn bounds and the width from the window
                // width less 3 pixels.
                Rect capRect = VisualTreeHelper.GetDescendantBounds(toppanel);
                RenderTargetBitmap rtb = new RenderTargetBitmap((int)this.RenderSize.Width - 3, (int)capRect.Height, 96d, 96d, System.Windows.Media.PixelFormats.Pbgra32);
                DrawingVisual dv = new DrawingVisual();
                using (DrawingContext ctx = dv.RenderOpen())
                {
                    VisualBrush vb = new VisualBrush(toppanel);
                    ctx.DrawRectangle(vb, null, capRect);
                }
                rtb.Render(dv);
                rtb.Freeze();

                // The date and time strings follow the current culture, so only : and / are
                // replaced to get a usable file name.
                var timestamp = System.DateTime.Now.ToShortDateString() + "-" + System.DateTime.Now.ToLongTimeString() + ".png";
                timestamp = timestamp.Replace(":", "");
                timestamp = timestamp.Replace("/", "");


                using (System.IO.FileStream stream = new System.IO.FileStream(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\RV-" + timestamp, System.IO.FileMode.Create))
                {
                    PngBitmapEncoder enc = new PngBitmapEncoder();
                    enc.Frames.Add(BitmapFrame.Create(rtb));
                    enc.Save(stream);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(this, ex.Message);
            }
        }

        /// <summary>
        /// Replaces every [column] placeholder in txt with that column's value in the row: "KP[No]"
        /// with No = 12 gives "KP12". The loop runs until no '[' is left.
        /// </summary>
        private string Extract(DataRow dr, string txt)
        {
            while (-1 != txt.IndexOf('['))
            {
                int s1 = txt.IndexOf('[');
                int s2 = txt.IndexOf(']');
                string repTxt = txt.Substring(s1, s2 - s1 + 1);
                string key = repTxt.Replace("[", "").Replace("]", "");

                // Replace swaps every occurrence at once, so a placeholder used twice is filled in
                // one pass.
                txt = txt.Replace(repTxt, dr[key].ToString());
            }
            return txt;

        }

        /// <summary>
        /// Reads CSVdefine.xml from the program's folder into LabelsDIC, one definition per csv
        /// element keyed by its name attribute. The first error stops the load with a message, and
        /// the definitions read so far stay.
        /// </summary>
        private void KPFormatLoad()
        {
            try
            {
                string path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                System.Xml.XmlDocument xmld = new System.Xml.XmlDocument();
                xmld.Load(path + "\\CSVdefine.xml");

                // Expected layout: csvfiles contains csv elements, each with a coordinate element,
                // an icon element, text elements and a fldlist element.
                System.Xml.XmlNodeList csvNL = xmld.SelectNodes("/csvfiles/csv");

                // The dictionary is emptied first, so reloading never mixes old and new
                // definitions.
                LabelsDIC.Clear();

                foreach (System.Xml.XmlNode csv in csvNL)
                {
                    CSVDef CDEF = new CSVDef();
                    CDEF.txtAry = new List<TXTDef>();
                    CDEF.fldAry = new List<string>();

                    CDEF.name = csv.Attributes["name"].Value;
                    CDEF.HDR = csv.Attributes["hdr"].Value;

                    foreach (System.Xml.XmlNode itm in csv.ChildNodes)
                    {

                        switch (itm.Name)
                        {
                            case "coordinate":
                                // With type DMS, each of lat and lon names three columns for
                                // degrees, minutes and seconds, separated by commas; otherwise a
                                // single decimal-degree column.
                                CDEF.qDMS = ("DMS" == itm.Attributes["type"].Value);
                                foreach (System.Xml.XmlNode crd in itm.ChildNodes)
                                {
                                    switch (crd.Name)
                                    {
                                        case "lat":
                                            if (CDEF.qDMS)
                                            {
                                                string[] latary = crd.InnerText.Split(',');
                                                CDEF.latD = latary[0];
                                                CDEF.latM = latary[1];
                                                CDEF.latS = latary[2];
                                            }
                                            else
                                            {
                                                CDEF.latD = crd.InnerText;
                                            }
                                            break;
                                        case "lon":
                                            if (CDEF.qDMS)
                                            {
                                                string[] latary = crd.InnerText.Split(',');
                                                CDEF.lonD = latary[0];
                                                CDEF.lonM = latary[1];
                                                CDEF.lonS = latary[2];
                                            }
                                            else
                                            {
                                                CDEF.lonD = crd.InnerText;
                                            }
                                            break;
                                    }
                                }
                                break;
                            case "icon":
                                {
                                    // The icon path may contain [column] placeholders, which
                                    // Extract fills per row; the offsets become the marker offset.
                                    CDEF.icn_path = itm.Attributes["path"].Value;
                                    CDEF.icn_offsetX = double.Parse(itm.Attributes["offsetx"].Value);
                                    CDEF.icn_offsetY = double.Parse(itm.Attributes["offsety"].Value);
                                }
                                break;
                            case "text":
                                {
                                    TXTDef TDF = new TXTDef();
                                    TDF.txt_text = itm.Attributes["val"].Value;

                                    // The colour attribute is hex RRGGBB: FF8000 gives red 255,
                                    // green 128 and blue 0.
                                    int cd = System.Convert.ToInt32(itm.Attributes["color"].Value, 16);
                                    TDF.txt_col_R = (byte)(0xff & (cd >> 0x10));
                                    TDF.txt_col_G = (byte)(0xff & (cd >> 8));
                                    TDF.txt_col_B = (byte)(0xff & cd);

                                    TDF.txt_size = double.Parse(itm.Attributes["size"].Value);
                                    // layout CENTER centres the text across the icon; any other
                                    // value uses offsetx.
                                    TDF.txt_layout = itm.Attributes["layout"].Value;
                                    TDF.txt_offsetX = double.Parse(itm.Attributes["offsetx"].Value);
                                    TDF.txt_offsetY = double.Parse(itm.Attributes["offsety"].Value);
                                    CDEF.txtAry.Add(TDF);
                                }
                                break;
                            case "fldlist":
                                {
                                    // Columns the CSV header must contain for this definition to
                                    // match.
                                    string[] BF = itm.InnerText.Split(',');
                                    CDEF.fldAry.AddRange(BF);
                                }
                                break;
                        }
                    }
                    // A second definition with the same name throws here and ends the load.
                    LabelsDIC.Add(CDEF.name, CDEF);
                }
            }
            catch (Exception ex)
            {
                    System.Windows.MessageBox.Show(this, ex.Message, "SystemError", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Loads a CSV of points, picks a matching format definition, and adds one marker per row:
        /// an icon with text drawn from the row, tagged CSV: plus the file name.
        /// </summary>
        private void KPLoad_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.OpenFileDialog ofDlg = new System.Windows.Forms.OpenFileDialog();
                ofDlg.Title = "CSVを開く";
                ofDlg.Filter = "CSVファイル(*.csv)|*.csv|すべてのファイル(*.*)|*.*";
                ofDlg.FilterIndex = 1;

                if (System.Windows.Forms.DialogResult.OK == ofDlg.ShowDialog())
                {
                    StatusBar.Text = ofDlg.FileName;
                    string fn = ofDlg.FileName;

                    DataTable MapKP = new DataTable();
                    {
                        bool fHDR = true;
                        // The file is read as Shift_JIS and split on every comma; quoted fields
                        // are not treated specially.
                        using (StreamReader st = new StreamReader(fn, System.Text.Encoding.GetEncoding("Shift_JIS")))
                        {
                            while (!st.EndOfStream)
                            {
                                string[] ary = st.ReadLine().Split(new char[] { ',' });
                                // The first line supplies the column names, and each later line is
                                // stored in column order.
                                if (fHDR)
                                {
                                    foreach (string cs in ary)
                                    {
                                        MapKP.Columns.Add(cs);
                                    }
                                    fHDR = false;
                                }
                                else
                                {
                                    int s = 0;
                                    DataRow dr = MapKP.NewRow();
                                    foreach (string cs in ary)
                                    {
                                        dr[s++] = cs;
                                    }
                                    MapKP.Rows.Add(dr);
                                }
                            }
                        }
                    }

                    //読み込んだCSVに指定のHEADERがあるかチェックして適切な定義を選択
                    string defAry = "";
                    // A definition matches when every name in its fldlist is a CSV column; extra
                    // columns do not matter.
                    List<string> fmtAry = new List<string>();
                    foreach (KeyValuePair<string, CSVDef> pair in LabelsDIC)
                    {
                        bool qHave = true;
                        foreach (string s in pair.Value.fldAry)
                        {
                            bool isContain = false;
                            foreach (DataColumn dc in MapKP.Columns)
                            {
                                if (s == dc.ColumnName)
                                {
                                    isContain = true;
                                    break;
                                }
                            }
                            if (false == isContain)
                            {
                                qHave = false;
                                break;
                            }
                        }
                        if (qHave)
                        {
                            fmtAry.Add(pair.Key);
                        }
                    }

                    //検出がなければ戻り
                    if (0 == fmtAry.Count)
                    {
                        // With no matching definition nothing happens and no message is shown.
                        return;
                    }

                    //検出が一つならば問答無用で採用
                    if (1 == fmtAry.Count)
                    {
                        // A single match is used directly; several matches are offered in a
                        // selection dialog.
                        defAry = fmtAry[0];
                    }
                    else
                    {
                        CSVFormatSEL sel = new CSVFormatSEL();
                        foreach (string str in fmtAry)
                        {
                            sel.KPCombo.Items.Add(str);
                        }
                        sel.ShowDialog();

                        defAry = (null != sel.KPCombo.SelectedValue) ? (string)sel.KPCombo.SelectedValue : "";
                    }

                    // Closing the selection without a choice ends with a format error message.
                    if ("" == defAry)
                    {
                        System.Windows.MessageBox.Show(this, "Format指定エラー", "SystemError", MessageBoxButton.OK);
                        return;
                    }

                    CSVDef WDF = LabelsDIC[defAry];

                    string fileName = System.IO.Path.GetFileNameWithoutExtension(fn);
                    KPCombo.Text = fileName;
                    // The file name becomes the selected entry of the CSV combo box, which
                    // unloading and opacity use to find the markers.
                    KPCombo.SelectedIndex = KPCombo.Items.Add(fileName);
                    // Opacity starts at 100, fully opaque.
                    KPSLD.Value = 100d;

                    bool qSvgErr = false;

                    foreach (DataRow drKP in MapKP.Rows)
                    {
                        BitmapSource bimSrc = null;

                        try
                        {
                            // Each icon is first loaded as an absolute file URI; once that fails,
                            // qSvgErr makes every later row load its icon straight from the
                            // application resources.
                            if (false == qSvgErr)
                            {
                                //画像ファイルからスタイルファイルを作成する
                                BitmapImage fBorder = new BitmapImage(new Uri(Extract(drKP, WDF.icn_path), UriKind.Absolute));
                                bimSrc = fBorder;
                            }
                            else
                            {
                                Stream st = System.Windows.Application.GetResourceStream(new Uri(Extract(drKP, WDF.icn_path), UriKind.Relative)).Stream;
                                BitmapImage fBorder = new BitmapImage();
                                fBorder.BeginInit();
                                fBorder.StreamSource = st;
                                fBorder.EndInit();
                                bimSrc = fBorder;
                            }
                        }
                        catch (Exception /* ex */)
                        {
                            //画像ファイルからスタイルファイルを作成する
                            Stream st = System.Windows.Application.GetResourceStream(new Uri(Extract(drKP, WDF.icn_path), UriKind.Relative)).Stream;
                            // Fallback: the icon path is opened as a relative resource stream.
                            BitmapImage fBorder = new BitmapImage();
                            fBorder.BeginInit();
                            fBorder.StreamSource = st;
                            fBorder.EndInit();
                            bimSrc = fBorder;
                            qSvgErr = true;
                        }

                        // Column names come from the definition; only the degree columns are read
                        // in decimal mode.
                        double currLng = double.Parse(drKP[WDF.lonD].ToString());
                        double currLat = double.Parse(drKP[WDF.latD].ToString());

                        if (true == WDF.qDMS)
                        {
                            double currLngM = double.Parse(drKP[WDF.lonM].ToString());
                            double currLngS = double.Parse(drKP[WDF.lonS].ToString());
                            double currLatM = double.Parse(drKP[WDF.latM].ToString());
                            double currLatS = double.Parse(drKP[WDF.latS].ToString());
                            // In DMS mode minutes and seconds are added: 135, 30 and 0 give 135.5.
                            currLng += (currLngM / 60d) + (currLngS / 3600d);
                            currLat += (currLatM / 60d) + (currLatS / 3600d);
                        }

                        GMap.NET.WindowsPresentation.GMapMarker iconMarker = new GMap.NET.WindowsPresentation.GMapMarker(
                            new GMap.NET.PointLatLng(currLat, currLng));

                        System.Windows.Controls.Image Img = new System.Windows.Controls.Image();

                        // Each marker image is drawn fresh: the icon at its pixel size, then every
                        // text line of the definition on top.
                        DrawingVisual drVis = new DrawingVisual();
                        using (DrawingContext Dc = drVis.RenderOpen())
                        {
                            //絵柄を描画する
                            Dc.DrawImage(bimSrc, new Rect(0, 0, bimSrc.PixelWidth, bimSrc.PixelHeight));

                            //文字列を描画する
                            foreach (TXTDef txt in WDF.txtAry)
                            {
                                // The text template is filled from the row, so each marker shows
                                // its own values.
                                string CP = Extract(drKP, txt.txt_text);
                                SolidColorBrush txtCol = new SolidColorBrush(Color.FromRgb(txt.txt_col_R, txt.txt_col_G, txt.txt_col_B));

                                FormattedText ft = new FormattedText(
                                   CP,
                                   System.Globalization.CultureInfo.InvariantCulture,
                                   System.Windows.FlowDirection.LeftToRight,
                                   new Typeface("Arial Black"),
                                   txt.txt_size,
                                   txtCol);
                                //中央揃え
                                double centX = bimSrc.PixelWidth / 2 - ft.WidthIncludingTrailingWhitespace / 2;
                                //左はしがまずいときは幅は左にぴったり
                                if (0 > centX) centX = 0;

                                // Centred text starts at half the icon width minus half the text
                                // width, using integer halving of the icon width; a 64-pixel icon
                                // with 80-pixel text gives -8, which is raised to 0.
                                if (txt.txt_layout == "CENTER")
                                {
                                    Dc.DrawText(ft, new Point(centX, txt.txt_offsetY));
                                }
                                else
                                {
                                    Dc.DrawText(ft, new Point(txt.txt_offsetX, txt.txt_offsetY));
                                }
                            }
                            // Positions the image relative to the point by the definition's icon
                            // offsets.
                            iconMarker.Offset = new System.Windows.Point(WDF.icn_offsetX, WDF.icn_offsetY);
                        }

                        RenderOptions.SetBitmapScalingMode(Img, System.Windows.Media.BitmapScalingMode.LowQuality);
                        Img.Source = new DrawingImage(drVis.Drawing);

                        // The CSV: tag keeps the marker through DB_Click and lets unloading and
                        // opacity find it.
                        iconMarker.Tag = "CSV:" + fileName;
                        iconMarker.Shape = Img;
                        MainMap.Markers.Add(iconMarker);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(this, ex.Message, "SystemError", MessageBoxButton.OK);
            }
        }

        private void MouseWheelHandler(object sender, MouseWheelEventArgs e)
        {
            MainMap.MouseWheel += new System.Windows.Input.MouseWheelEventHandler(MainMap_MouseWheel);
        }

        private void MainMap_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        /// <summary>
        /// Removes one loaded CSV set after confirmation: markers tagged CSV: plus the selected
        /// name, then the name from the combo box.
        /// </summary>
        private void KPUNLoad_Click(object sender, RoutedEventArgs e)
        {
            if ("" == KPCombo.Text) return;
            if (System.Windows.MessageBox.Show(this, KPCombo.Text + "データをアンロードしますか？", "KP UNLOAD", MessageBoxButton.YesNo) ==
                MessageBoxResult.Yes)
            {
                string chk = "CSV:" + KPCombo.Text;
                // Walks backwards so removal does not skip markers; errors for single markers are
                // ignored.
                for (Int32 n = MainMap.Markers.Count - 1; 0 <= n; n--)
                {
                    try
                    {
                        if (chk == (string)MainMap.Markers[n].Tag)
                        {
                            MainMap.Markers.Remove(MainMap.Markers[n]);
                        }
                    }
                    catch (Exception /* ex */)
                    {
                    }
                }

                int dn = KPCombo.Items.IndexOf(KPCombo.Text);
                if (-1 != dn)
                {
                    KPCombo.Items.RemoveAt(dn);
                }
            }
        }

        /// <summary>
        /// Applies the slider value as opacity to the selected CSV set's markers: 40 gives 0.4.
        /// </summary>
        private void SLD_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            string chk = "CSV:" + KPCombo.Text;
            for (Int32 n = MainMap.Markers.Count - 1; 0 <= n; n--)
            {
                try
                {
                    if (chk == (string)MainMap.Markers[n].Tag)
                    {
                        MainMap.Markers[n].Shape.Opacity = KPSLD.Value / 100d;
                    }
                }
                catch (Exception /* ex */)
                {
                }
            }
        }

        /// <summary>
        /// One text line drawn on a CSV marker: colour, size, placement and a template with
        /// [column] placeholders.
        /// </summary>
        private class TXTDef
        {
            public byte txt_col_R;
            public byte txt_col_G;
            public byte txt_col_B;
            public double txt_size;
            public double txt_offsetX;
            public double txt_offsetY;
            public string txt_text = "";
            public string txt_layout = "";
        }

        /// <summary>
        /// A parsed CSV format. The lon and lat fields hold column names: D alone in decimal mode,
        /// or D, M and S in DMS mode. fldAry lists the columns a file must have to match.
        /// </summary>
        private class CSVDef
        {
            public string name;
            public string HDR;
            public bool qDMS;
            public string lonD;
            public string latD;
            public string lonM;
            public string latM;
            public string lonS;
            public string latS;
            public string icn_path;
            public double icn_offsetX;
            public double icn_offsetY;
            public List<TXTDef> txtAry;
            public List<string> fldAry;
        }

        /// <summary>
        /// Format definitions keyed by name, filled by KPFormatLoad at startup and read by
        /// KPLoad_Click.
        /// </summary>
        Dictionary<string, CSVDef> LabelsDIC = new Dictionary<string, CSVDef>();

    }
}
