/*
 * Runs Clean12.exe as a separate process through MonoProgram, then checks its exit code, its
 * printed output and which files remain.
 */
using System.IO;
using Xunit;

public class Clean12Tests
{
    [Fact]
    public void DeletesTheFileItIsGivenFromItsOwnFolder()
    {
        string dir = MonoProgram.NewFolder();
        string elsewhere = MonoProgram.NewFolder();
        File.Copy(Path.Combine(MonoProgram.Bin, "Clean12.exe"), Path.Combine(dir, "Clean12.exe"));
        File.WriteAllText(Path.Combine(dir, "victim.txt"), "x");
        File.WriteAllText(Path.Combine(elsewhere, "victim.txt"), "x");

        // The relative name is resolved in the folder that holds the exe. The copy there is
        // removed, and the file of the same name in the other folder passed to Run stays.
        var run = MonoProgram.Run(Path.Combine(dir, "Clean12.exe"), "victim.txt", elsewhere);

        Assert.Equal(0, run.ExitCode);
        Assert.False(File.Exists(Path.Combine(dir, "victim.txt")));
        Assert.True(File.Exists(Path.Combine(elsewhere, "victim.txt")));
    }

    [Fact]
    public void WithNoArgumentPrintsItsMessageAndFails()
    {
        // An empty argument counts as none, so the run must fail with a non-zero exit code and
        // print its message.
        var run = MonoProgram.Run(Path.Combine(MonoProgram.Bin, "Clean12.exe"), "", MonoProgram.NewFolder());

        Assert.NotEqual(0, run.ExitCode);
        Assert.Contains("パラメータがありません", run.Output);
    }
}
