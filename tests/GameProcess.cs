using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

/// <summary>Runs out/Game.exe as a user does: its own user data folder, console commands in, what it prints out.</summary>
public sealed class GameProcess : IDisposable
{
    public static readonly string Root = FindRoot();
    public readonly string DataDir;
    /// <summary>Where the program keeps the user's data (FilePath.DataPath: beside the engine's persistent data folder).</summary>
    public string UserData => Path.Combine(DataDir, "DefaultCompany", "ARLiveData");
    /// <summary>The view's camera frame for the menu (memory map slot 0), written once split mode's view runs.</summary>
    public string Frame => Path.Combine(DataDir, "DefaultCompany", "Game", "sharemap0");
    readonly List<string> commands = new List<string>();
    /// <summary>Environment variables of the program (the device stand-in's settings, e.g. KSAVATAR_FEED).</summary>
    public readonly Dictionary<string, string> Env = new Dictionary<string, string>();

    static readonly string inProcessDataDir = Path.Combine(Path.GetTempPath(), "gametest-run" + Process.GetCurrentProcess().Id + "-" + Guid.NewGuid().ToString("N"));

    /// <summary>Points the scripts that tests run in this process at this test run's own user data folder (FilePath
    /// keeps the first folder it reads); returns it. The test host is ended without an exit event, so the folders of
    /// earlier runs whose process has ended are removed here.</summary>
    public static string UseInProcessData()
    {
        if (Environment.GetEnvironmentVariable("GAME_DATA_DIR") != inProcessDataDir)
        {
            foreach (var dir in Directory.GetDirectories(Path.GetTempPath(), "gametest-run*-*"))
            {
                int pid = int.Parse(Path.GetFileName(dir).Substring("gametest-run".Length).Split('-')[0]);
                try { Process.GetProcessById(pid).Dispose(); }
                catch (ArgumentException) { try { Directory.Delete(dir, true); } catch (IOException) { } }
            }
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", inProcessDataDir);
            Directory.CreateDirectory(inProcessDataDir);
        }
        return inProcessDataDir;
    }

    public GameProcess(string dataDir = null)
    {
        DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataDir);
    }

    /// <summary>Starts the service stand-in (stubs/servers/start.sh returns once it listens, or at once when it already does).</summary>
    public static void StartServices()
    {
        using (var start = Process.Start(new ProcessStartInfo("bash", Path.Combine(Root, "stubs", "servers", "start.sh")) { UseShellExecute = false }))
            start.WaitForExit();
    }

    static string FindRoot()
    {
        var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Game.sln")))
            dir = dir.Parent;
        return dir?.FullName ?? throw new InvalidOperationException("Game.sln not found");
    }

    public GameProcess Send(params string[] lines)
    {
        commands.AddRange(lines);
        return this;
    }

    /// <summary>Starts the program with the commands sent so far as its console input; waits until it ends.</summary>
    public Output Run(string arg = "true", int timeoutSeconds = 120, string until = null)
    {
        string exe = Path.Combine(Root, "out", "Game.exe") + (arg == null ? "" : " " + arg);
        // the login launcher starts split mode's programs: they run in a process space of the launcher's own and end with it,
        // or, given until, once the view has written its first frame and their error output shows until (at most 30 s after the launcher)
        string shown = Path.Combine(DataDir, "shown");
        File.Delete(shown);
        var psi = new ProcessStartInfo(arg == "login" ? "unshare" : "mono", arg == "login" ? "--pid --fork --kill-child --mount-proc bash -c "
            + "'mono \"$@\"; for t in $(seq 300); do [ -e \"$SHOWN\" ] && [ -e \"$FRAME\" ] && break; sleep 0.1; done' bash " + exe : exe)
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            StandardOutputEncoding = Encoding.UTF8,
            WorkingDirectory = Path.Combine(Root, "out"),
        };
        psi.EnvironmentVariables["GAME_DATA_DIR"] = DataDir;
        psi.EnvironmentVariables["MONO_IOMAP"] = "all";
        psi.EnvironmentVariables["SHOWN"] = until == null ? DataDir : shown;
        psi.EnvironmentVariables["FRAME"] = until == null ? DataDir : Frame;
        foreach (var e in Env)
            psi.EnvironmentVariables[e.Key] = e.Value;
        using (var p = Process.Start(psi))
        {
            var err = new StringBuilder();
            p.ErrorDataReceived += (s, e) =>
            {
                lock (err) err.AppendLine(e.Data);
                if (until != null && e.Data != null && e.Data.Contains(until))
                    File.WriteAllText(shown, "");
            };
            p.BeginErrorReadLine();
            var outTask = p.StandardOutput.ReadToEndAsync();
            foreach (var c in commands)
                p.StandardInput.WriteLine(c);
            p.StandardInput.Close();
            bool ended = p.WaitForExit(timeoutSeconds * 1000);
            if (!ended)
                p.Kill();
            p.WaitForExit();
            commands.Clear();
            lock (err)
                return new Output(outTask.Result, err.ToString(), ended);
        }
    }

    public void Dispose()
    {
        try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }
}

public sealed class Output
{
    public readonly string Stdout, Stderr;
    public readonly bool Ended;

    public Output(string stdout, string stderr, bool ended)
    {
        Stdout = stdout;
        Stderr = stderr;
        Ended = ended;
    }

    /// <summary>What the program printed in answer to the n-th (from 0) time it was given the command.</summary>
    public string Of(string command, int n = 0)
    {
        var hit = All(command).Skip(n).FirstOrDefault();
        if (hit == null)
            throw new InvalidOperationException("no answer to '" + command + "' in:\n" + Stdout + "\nstderr:\n" + Stderr);
        return hit;
    }

    /// <summary>What the program printed in answer to each time it was given the command, in order.</summary>
    public IEnumerable<string> All(string command)
    {
        var blocks = Stdout.Split(new[] { "\n> " }, StringSplitOptions.None).Select(b => b.TrimStart('>', ' '));
        foreach (var hit in blocks.Where(b => b.Split('\n')[0].TrimEnd() == command))
        {
            int nl = hit.IndexOf('\n');
            yield return nl < 0 ? "" : hit.Substring(nl + 1).TrimEnd();
        }
    }
}
