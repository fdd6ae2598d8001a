using System;
using System.Windows;

namespace LinesMan
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            this.StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);
        }


        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main()
        {
            //スプラッシュスクリーンを作成する
            SplashScreen splashScreen = new SplashScreen("splash.jpg");
            //スプラッシュスクリーンを表示する
            splashScreen.Show(true);

            LinesMan.App app = new LinesMan.App();
            app.InitializeComponent();
            app.Run();

        }
    }
}
