/*
 * Deletes the file named by the first argument from the executable's own folder, exiting with -1
 * when no argument is given.
 */
using System;

namespace Clean12
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length == 0) { Console.WriteLine("パラメータがありません"); Environment.Exit(-1); }
            // Trailing separator needed for plain concatenation.
            string dir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + System.IO.Path.DirectorySeparatorChar;

            // Deletion failures are swallowed, so the program still ends normally if the file
            // remains.
            if (System.IO.File.Exists(dir + args[0])) { try { System.IO.File.Delete(dir + args[0]); } catch (Exception) { } }

        }
    }
}
