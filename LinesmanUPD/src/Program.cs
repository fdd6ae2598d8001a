/*
 * Updates modules from a web server, taking a base URL and a version as the first two arguments.
 * It downloads a newline-separated module list, renames each listed local file to ".old" and
 * downloads its replacement beside this executable. If the module loop throws, the renamed modules
 * are restored. The main program is then started unless fetching the list failed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LinesmanUPD
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("プログラムアップデートを開始します・・・・・");
            // Fewer than two arguments ends the process with exit code -1.
            if (args.Length < 2)
            {
                MessageBox.Show("パラメータがありません");
                Environment.Exit(-1);
            }
            // baseUrl is joined to version with no separator, so it must carry its own trailing
            // slash.
            String baseUrl = args[0].Replace("\"", "");
            String version = args[1].Replace("\"", "");
            try
            {
                System.Net.WebClient wc = new System.Net.WebClient();
                Console.WriteLine("モジュールリスト取得中・・・・・");
                string[] mods = wc.DownloadString(baseUrl + version + "/update.txt").Replace("\r", "").Split('\n');
                List<string> list = new List<string>();
                String basedir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "/";
                String basedirFull = System.IO.Path.GetFullPath(basedir);
                try
                {
                    foreach (string mod in mods)
                    {
                        string module = mod.Trim();
                        if ("" != module)
                        {
                            String target = System.IO.Path.GetFullPath(basedir + module);
                            // Entries resolving outside the base folder, or to the folder itself,
                            // are skipped; with basedir C:\app\, "..\x.dll" becomes C:\x.dll and
                            // is ignored.
                            if (!target.StartsWith(basedirFull, StringComparison.OrdinalIgnoreCase) || target.Length == basedirFull.Length)
                            {
                                continue;
                            }
                            Console.WriteLine("『" + module + "』更新中・・・・・");
                            try
                            {
                                // Deleting any earlier backup first lets Move succeed.
                                System.IO.File.Delete(basedir + module + ".old");
                                System.IO.File.Move(basedir + module, basedir + module + ".old");
                            }
                            catch (Exception e) { }
                            // A module that could not be moved aside has no backup, so the rollback leaves it be.
                            if (!System.IO.File.Exists(basedir + module))
                            {
                                list.Add(basedir + module);
                            }
                            wc.DownloadFile(baseUrl + version + "/" + module, basedir + module);
                        }
                    }
                }
                catch (Exception e2)
                {
                    MessageBox.Show("エラーが発生しましたROLLBACK(" + e2.Message + ")");
                    // Failures are swallowed per module so the rest are still restored.
                    foreach (string li in list)
                    {
                        try
                        {
                            System.IO.File.Delete(li);
                            System.IO.File.Move(li + ".old", li);
                        }
                        catch(Exception e) { }
                    }
                }
                // Also reached after a rollback, starting the program with whatever files remain.
                System.Diagnostics.Process.Start(basedir + "LinesMan.exe");
            }
            catch (Exception e2)
            {
                MessageBox.Show("エラーが発生しましたNETWORK(" + e2.Message + ")");
            }
        }
    }
}
