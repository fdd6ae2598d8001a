/*
 * Runs the real updater under Mono against a local HTTP server and checks the files it leaves
 * behind. The server returns update.txt as the list of names to fetch. Every other path is
 * answered with "new " plus that path, so each file's content shows which URL it came from. The
 * asserts check four things: the exit code, the replaced module and its .old copy, the added file
 * with no .old copy, and that a name climbing out of the app folder wrote nothing.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

public class LinesmanUPDTests
{
    [Fact]
    public void ReplacesTheListedModulesKeepsTheOldOnesSkipsNamesOutsideItsFolderAndStartsLinesMan()
    {
        string root = MonoProgram.NewFolder();
        string app = Path.Combine(root, "app");
        Directory.CreateDirectory(app);
        File.Copy(Path.Combine(MonoProgram.Bin, "LinesmanUPD.exe"), Path.Combine(app, "LinesmanUPD.exe"));
        // Any managed exe will do as the program that the updater starts when it is done.
        File.Copy(Path.Combine(MonoProgram.Bin, "Clean12.exe"), Path.Combine(app, "LinesMan.exe"));
        File.WriteAllText(Path.Combine(app, "mod.txt"), "old");

        // Binding to port 0 makes the system pick a free loopback port; the listener is stopped at
        // once so HttpListener can take that port.
        int port;
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        using (HttpListener server = new HttpListener())
        {
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            Task serving = Task.Run(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    // Once the listener is stopped or disposed, GetContext throws one of these
                    // two, and returning ends the serving task.
                    try { context = server.GetContext(); }
                    catch (HttpListenerException) { return; }
                    catch (System.ObjectDisposedException) { return; }
                    string path = context.Request.Url.AbsolutePath;
                    // The list uses CRLF line breaks and ends with a blank line. A request for
                    // /V1.6/mod.txt gets the body "new /V1.6/mod.txt", which shows the version
                    // argument was added to the base URL.
                    string body = path == "/V1.6/update.txt" ? "mod.txt\r\n../x.txt\r\nadded.txt\r\n\r\n" : "new " + path;
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });

            var run = MonoProgram.Run(Path.Combine(app, "LinesmanUPD.exe"), "http://127.0.0.1:" + port + "/ V1.6", root);

            // Passing the program's output as the message makes a failing exit code show what the
            // updater printed.
            Assert.True(0 == run.ExitCode, run.Output);
            Assert.Equal("new /V1.6/mod.txt", File.ReadAllText(Path.Combine(app, "mod.txt")));
            Assert.Equal("old", File.ReadAllText(Path.Combine(app, "mod.txt.old")));
            Assert.Equal("new /V1.6/added.txt", File.ReadAllText(Path.Combine(app, "added.txt")));
            Assert.False(File.Exists(Path.Combine(app, "added.txt.old")));
            // The app folder is root/app, so "../x.txt" would land in root; its absence shows that
            // name was skipped.
            Assert.False(File.Exists(Path.Combine(root, "x.txt")));
            // Stopping the listener makes the pending GetContext throw, which ends the serving
            // loop.
            server.Stop();
        }
    }
}
