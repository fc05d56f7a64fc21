/*
 * Runs the built program under mono against copies of /bin/sleep renamed to target names, then
 * checks that the targets exit and what trace lines the program writes to standard error and to
 * its log file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// One class, as the program kills every target on the machine: these tests must not run in parallel.
public class ProgramTests
{
    /// <summary>
    /// Shared by both tests and used as the program's working directory, so relative log file names
    /// resolve here.
    /// </summary>
    static readonly string Dir = Directory.CreateTempSubdirectory().FullName;

    static Process Target(string name)
    {
        var path = Path.Combine(Dir, name);
        // Each name is copied only once; later calls reuse the file.
        if (!File.Exists(path)) File.Copy("/bin/sleep", path);
        return Process.Start(path, "60");
    }

    static string[] Run(params string[] args)
    {
        var psi = new ProcessStartInfo("mono") { RedirectStandardError = true, WorkingDirectory = Dir };
        psi.ArgumentList.Add(AppContext.BaseDirectory + "../../../../src/bin/Debug/net48/CloseEnduranceGamingProcess.exe");
        foreach (var a in args) psi.ArgumentList.Add(a);
        using var p = Process.Start(psi);
        var err = p.StandardError.ReadToEnd();
        p.WaitForExit();
        Assert.Equal(0, p.ExitCode);
        // One trace event per line; dropping empty entries discards the blank after the final
        // newline.
        return err.Split('\n', StringSplitOptions.RemoveEmptyEntries);
    }

    [Fact]
    public void ClosesEveryTargetAndTracesToEtw()
    {
        var targets = new[] { Target("EnduranceGamingProcess"), Target("EnduranceGamingProcess"), Target("EnduranceGamingProcess-UR") };
        var etw = Run();
        Assert.All(targets, t => Assert.True(t.WaitForExit(5000)));
        // Five is ENTER, one kill line for each of the three targets, and EXIT.
        Assert.Equal(5, etw.Length);
        Assert.EndsWith(" : ENTER", etw[0]);
        Assert.All(targets, t => Assert.Contains(etw, l => l.EndsWith($" : attempting to kill {t.Id}")));
        Assert.EndsWith(" : EXIT", etw[4]);
    }

    [Fact]
    public void LogsToTheLastLogfileAndAppends()
    {
        var target = Target("EnduranceGamingProcess-UR");
        var files = Directory.GetFiles(Dir);
        Run("-logfile");
        Assert.True(target.WaitForExit(5000));
        // A bare -logfile creates no file in the directory.
        Assert.Equal(files, Directory.GetFiles(Dir));

        target = Target("EnduranceGamingProcess");
        Run("-logfile", "first.log", "-logfile", "close.log");
        Run("-logfile", "close.log");
        // Only the last -logfile takes effect.
        Assert.False(File.Exists(Dir + "/first.log"));
        var log = File.ReadAllLines(Dir + "/close.log");
        Assert.All(log, l => Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d : CloseEnduranceGamingProcess : ", l));
        // Offset 52 is the 19-character timestamp, " : ", the 27-character program name and " : ".
        Assert.Equal(new[] { "ENTER", $"attempting to kill {target.Id}", "EXIT", "ENTER", "EXIT" }, log.Select(l => l[52..]));
    }
}
