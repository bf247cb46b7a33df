using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using CdMsg;
using UnityEngine;
using Xunit;

/// <summary>Split mode: the view and the menu as two programs that talk through window messages, the window, the pendant window.</summary>
[Collection("split mode")]
public class SplitModeTests
{
    const string Window = "UI_root/Panel_window";
    const string Yes = "click UI_root/messageBox_doubleButton/button1";

    /// <summary>
    /// Runs split mode's programs (AppVar's names) with their arguments and commands, each started once the first
    /// runs (it writes the camera frame), and waits until all have ended. Each reads its commands from a console that
    /// stays open, as a terminal does. They run in a process space of their own, as on a machine of their own: the
    /// programs look each other up by name among all the machine's processes.
    /// </summary>
    static Output[] RunTogether(GameProcess game, params (string program, string args, string[] commands)[] runs)
    {
        string io = Path.Combine(game.DataDir, "io");
        Directory.CreateDirectory(io);
        // Each program reads a FIFO as its console. The shell holds the write end open through the
        // exec'd descriptor, so the program never sees end of input after its commands are
        // written. The first program's start is awaited until the frame file appears (600 × 0.1 s,
        // so at most 60 s). The trailing "bash" becomes $0, so the paths appended later are "$@".
        var psi = new ProcessStartInfo("unshare", "--pid --fork --kill-child --mount-proc bash -c "
            + "'i=0; for p in \"$@\"; do mkfifo \"$IO/con$i\"; \"$p\" $(cat \"$IO/args$i\") < \"$IO/con$i\" > \"$IO/out$i\" 2> \"$IO/err$i\" & "
            + "exec {con}> \"$IO/con$i\"; cat \"$IO/in$i\" >&$con; "
            + "[ $i = 0 ] && for t in $(seq 600); do [ -f \"$FRAME\" ] && break; sleep 0.1; done; i=$((i+1)); done; wait' bash")
        {
            UseShellExecute = false,
            WorkingDirectory = Path.Combine(GameProcess.Root, "out"),
        };
        for (int i = 0; i < runs.Length; i++)
        {
            // One command per line, fed in order into that program's console.
            File.WriteAllLines(Path.Combine(io, "in" + i), runs[i].commands);
            // Read back unquoted through $(cat), so the text splits on whitespace: "true asddd
            // sadef" is three arguments, and "" gives none.
            File.WriteAllText(Path.Combine(io, "args" + i), runs[i].args);
            // Appended after the script's $0, so program i here is the i-th "$@" entry and uses
            // the files numbered i.
            psi.Arguments += " " + Path.Combine(GameProcess.Root, "out", runs[i].program, runs[i].program + ".exe");
        }
        psi.EnvironmentVariables["GAME_DATA_DIR"] = game.DataDir;
        // Lets Mono match Windows-style paths without regard to case.
        psi.EnvironmentVariables["MONO_IOMAP"] = "all";
        psi.EnvironmentVariables["IO"] = io;
        psi.EnvironmentVariables["FRAME"] = game.Frame;
        using (var p = Process.Start(psi))
        {
            // The limit is 120 s. Every Output records whether the run ended by itself, so a hung
            // run fails on Ended rather than blocking the tests.
            bool ended = p.WaitForExit(120 * 1000);
            if (!ended)
                p.Kill();
            // Waits again after a kill so the output files are read only once the namespace has
            // gone.
            p.WaitForExit();
            var outputs = new Output[runs.Length];
            for (int i = 0; i < runs.Length; i++)
                outputs[i] = new Output(File.ReadAllText(Path.Combine(io, "out" + i)), File.ReadAllText(Path.Combine(io, "err" + i)), ended);
            return outputs;
        }
    }

    /// <summary>The view, then the menu, each with its commands.</summary>
    internal static (Output view, Output menu) RunBoth(GameProcess game, string[] view, string[] menu)
    {
        // The view goes first, so the menu starts only after the view has written the camera
        // frame.
        var o = RunTogether(game, (AppVar.MainName, "true", view), (AppVar.UIName, "true", menu));
        return (o[0], o[1]);
    }

    [Fact]
    public void TheMenuChoosesACharacter_AndTheViewShowsIt()
    {
        using (var game = new GameProcess())
        {
            var (view, menu) = RunBoth(game, new[] { "frames 30", "dump nvhai", "wait 10", "dump nvhai" },
                new[] { "frames 30", "click " + Window + "/Panel_left/tg_role", "frames 2",
                    "click " + Window + "/Panel_display_role/Panel_DefaultRole/ScrollView/Content/CustomToggle[0]", "wait 14", "quit", "frames 2", Yes });
            // The first dump comes before the menu has chosen anything, so the view has no
            // character yet.
            Assert.StartsWith("error: no object", view.Of("dump nvhai", 0));
            Assert.StartsWith("nvhai", view.Of("dump nvhai", 1));
            Assert.Equal("ok", menu.Of(Yes));
            Assert.True(menu.Ended && view.Ended);
            Assert.Contains("\"roleIndex\": \"0\"", File.ReadAllText(Path.Combine(game.UserData, "SceneSet.json")));
        }
    }

    [Fact]
    public void ASecondStartOfTheView_IsRefused()
    {
        using (var game = new GameProcess())
        {
            // The second view keeps its console busy for 300 frames, but it is expected to refuse
            // at start and never answer a command.
            var o = RunTogether(game, (AppVar.MainName, "true", new[] { "frames 30", "wait 6", "window", "quit" }), (AppVar.MainName, "true", new[] { "frames 300", "window" }));
            Assert.DoesNotContain("ok", o[1].Stdout);
            Assert.Contains("Has Instance exist", o[1].Stderr);
            Assert.Contains("normal", o[0].Of("window"));
            Assert.True(o[0].Ended);
        }
    }

    [Fact]
    public void TheView_StartedAsTheLauncherStartsIt_EndsByItsCloseButton_AndSoDoesTheMenuOnItsQuit()
    {
        using (var game = new GameProcess())
        {
            // The view has no arguments, as the launcher starts it. The menu gets words beyond its
            // first argument.
            var o = RunTogether(game, (AppVar.MainName, "", new[] { "frames 30", "wait 8", "click Canvas_TopBar/TopBar/btnClose" }),
                (AppVar.UIName, "true asddd sadef", new[] { "frames 30", "wait 14", "quit", "frames 3", Yes }));
            Assert.Equal("ok", o[1].Of(Yes));
            Assert.True(o[1].Ended);
        }
    }

    [Fact]
    public void TheWindow_DragsMinimisesMaximisesRestoresAndResizes_AndQuittingTheViewBringsBackTheMenuToAsk()
    {
        using (var game = new GameProcess())
        {
            const string bar = "click Canvas_TopBar/TopBar/";
            var (view, menu) = RunBoth(game,
                new[] { "frames 30", "mouse 0 50 30 Canvas_TopBar/TopBar", "window", bar + "btnMaximize", "window", bar + "btnNormal", "window", "window size 1000 700", bar + "btnMinimize", "window",
                    "wait 8", "quit", "window" },
                new[] { "frames 30", "window dpi 144", "mouse 0 20 -10 " + Window + "/Panel_top", "window", "click " + Window + "/Panel_top/btnMinisize", "window", "wait 12", "window",
                    "dump UI_root/messageBox_doubleButton", Yes });
            // dragged by the title bar, from where it was placed (600,180; the menu at 100,30 once scaled)
            Assert.Contains("650,150 1280x720 normal", view.Of("window", 0));
            // The menu is dragged by 20,-10 from 100,30 and lands at 120,40: the mouse's y counts
            // upward, as the view's 50,30 from 600,180 gives 650,150.
            Assert.Contains("120,40 645x1050 normal", menu.Of("window", 0));
            Assert.Contains("1920x1080 maximized", view.Of("window", 1));
            Assert.Contains("650,150 1280x720 normal", view.Of("window", 2));
            // the view keeps its aspect while resized; the menu scales with the display
            Assert.Contains("1000x590 normal", view.Of("window size 1000 700"));
            Assert.Contains("minimized", view.Of("window", 3));
            Assert.Contains("645x1050 normal", menu.Of("window dpi 144"));
            Assert.Contains("minimized", menu.Of("window", 1));
            // Once the view has quit, the minimised menu is back to normal and in front, showing
            // the quit question.
            Assert.Contains("645x1050 normal foreground", menu.Of("window", 2));
            Assert.Contains("确认要退出程序？", menu.Of("dump UI_root/messageBox_doubleButton"));
            Assert.True(menu.Ended && view.Ended);
        }
    }

}

/// <summary>Runs alone: its tests use the engine stand-in in this process, which other test classes' in-process tests share.</summary>
[CollectionDefinition("engine in this process", DisableParallelization = true)]
public class EngineInThisProcess
{
}

/// <summary>The rules under split mode, in this process: the pendant window, the message framing.</summary>
[Collection("engine in this process")]
public class SplitModeRuleTests
{
    delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);
    [DllImport("user32.dll")]
    static extern bool EnumWindows(EnumWindowsProc proc, IntPtr lParam);
    [DllImport("user32.dll")]
    static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint pid);
    [DllImport("user32.dll")]
    static extern int GetWindowTextA(IntPtr hWnd, System.Text.StringBuilder text, int max);
    [DllImport("user32.dll")]
    static extern bool SetWindowTextA(IntPtr hWnd, string text);

    /// <summary>This process's windows titled title (other processes may share the window table).</summary>
    static int OwnWindows(string title)
    {
        int n = 0;
        EnumWindows((h, l) =>
        {
            var text = new System.Text.StringBuilder(256);
            GetWindowTextA(h, text, text.Capacity);
            GetWindowThreadProcessId(h, out uint pid);
            // Counts only this process's windows, since another process's "Pendant" would share
            // the table.
            if (text.ToString() == title && pid == (uint)Process.GetCurrentProcess().Id)
                n++;
            // True keeps the enumeration going over every window.
            return true;
        }, IntPtr.Zero);
        return n;
    }

    [Fact]
    public void PendantMode_ShowsTheCharacterInTheSmallWindow_AndClosesIt()
    {
        EngineLoop.Reset();
        // The components are added while their objects are inactive, so IsSplit and pendantCam are
        // set before their Awake runs.
        var appMain = new GameObject("AppMain");
        appMain.SetActive(false);
        appMain.AddComponent<AppMain.AppMain>().IsSplit = true;
        var pendant = new GameObject("PendantCam");
        pendant.SetActive(false);
        pendant.AddComponent<PendantCam>().pendantCam = new GameObject("pendantCamera").AddComponent<Camera>();
        appMain.SetActive(true);
        pendant.SetActive(true);

        AppMain.AppMain.GetInstance().SwitchPendantMode(true);
        EngineLoop.RunFrames(3);
        Assert.Equal(1, OwnWindows("Pendant"));
        Assert.Equal(320, PendantCam.bitmap.Width);
        // each snapshot's bitmap is freed when the next one replaces it
        var shown = PendantCam.bitmap;
        var tex = new Texture2D(shown.Width, shown.Height);
        // ParseBitmap is private, so reflection calls it. It replaces the bitmap that was shown.
        typeof(PendantCam).GetMethod("ParseBitmap", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(pendant.GetComponent<PendantCam>(), new object[] { tex });
        var parsed = PendantCam.bitmap;
        pendant.GetComponent<PendantCam>().Tex2D2Bitmap(tex);
        // A disposed System.Drawing.Bitmap throws ArgumentException on Width, so both replaced
        // bitmaps have been freed.
        Assert.Throws<ArgumentException>(() => shown.Width);
        Assert.Throws<ArgumentException>(() => parsed.Width);

        AppMain.AppMain.GetInstance().SwitchPendantMode(false);
        EngineLoop.RunFrames(1);
        Assert.Equal(0, OwnWindows("Pendant"));
    }

    [Fact]
    public void TheSender_FramesTheCall_AndTheReceiver_HandsItOnWhole()
    {
        EngineLoop.Reset();
        // The unique title lets the sender find this window and no other process's.
        string title = "receiver " + Guid.NewGuid();
        SetWindowTextA(WindowsTools.ThisWnd, title);
        new GameObject("AppMain").AddComponent<AppMain.AppMain>().IsSplit = true;
        var sender = new GameObject("ProcessSender").AddComponent<ProcessSender>();
        sender.receiver = title;
        var receiverObject = new GameObject("ProcessReceiver");
        // Inactive until OnReceiveMsg is set, so the receiver has its event before it starts
        // taking messages.
        receiverObject.SetActive(false);
        var receiver = receiverObject.AddComponent<ProcessReceiver>();
        receiver.OnReceiveMsg = new MsgOperatorEvent();
        string got = null;
        receiver.OnReceiveMsg.AddListener(m => got = m);
        receiverObject.SetActive(true);
        try
        {
            sender.DoProcessCall(new FunCall { Namespace = "AppMain", className = "AppMain", MethodName = "CurRoleType",
                parameters = new FunParam[] { new FunParam { StringValue = "角色\nVRM" } } });
            // The frame is "Call" plus Namespace, class, method and the parameters' JSON, one per
            // line. The newline inside the string is escaped in the JSON, so the four lines stay
            // four and the value arrives whole.
            Assert.Equal("CallAppMain\nAppMain\nCurRoleType\n[{\"IntValue\":null,\"FloatValue\":null,\"BoolValue\":null,\"StringValue\":\"角色\\nVRM\","
                + "\"Vector3Value\":null,\"ColorValue\":null,\"objectValue\":null}]", got);
            // Dispatching the received text runs the call, so roleType must come out unchanged.
            FunCallDispatcher.OnMsg(got);
            Assert.Equal("角色\nVRM", AppMain.AppMain.GetInstance().roleType);

            got = null;
            sender.DoProcessCall(new FunCall { Namespace = "", className = "AIHandler", MethodName = "GetCameraData" });
            // An empty namespace leaves "Call" alone, and no parameters leave the last line empty.
            Assert.Equal("Call\nAIHandler\nGetCameraData\n", got);
        }
        finally
        {
            // Destroyed even on failure, since the engine and its objects are shared with the
            // other in-process tests.
            UnityEngine.Object.DestroyImmediate(receiverObject);
        }
    }
}
