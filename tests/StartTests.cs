using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The start, the side menu and the session, driven through the player's console as a user does.</summary>
public class StartTests
{
    const string Window = "UI_root/Panel_window";

    [Fact]
    public void Start_LoadsTheData_BuildsEveryPanel_AndShowsTheFaceCapturePage()
    {
        using (var game = new GameProcess())
        {
            // Quitting asks first; button1 confirms it so the program ends.
            var o = game.Send("frames 30", "dump " + Window, "quit", "click UI_root/messageBox_doubleButton/button1").Run();
            string page = o.Of("dump " + Window);
            Assert.Contains("tg_faceCapture toggle=on", page);
            Assert.Contains("Panel_top", page);
            Assert.Contains("Panel_display_faceCapture", page);
            Assert.Contains("dropdown_camera dropdown=0:", page);
            // Only the face capture page is built at start.
            Assert.DoesNotContain("Panel_display_role", page);
            // Every mediator registers without a fault, the quit (AppQuit, then OnApplicationQuit's) too, and each
            // data set is copied from the defaults. (the analytics posts fail when the service stand-in is not running)
            var faults = Regex.Matches(o.Stderr, @"Exception: [^\n]*\n(\s+at [^\n]*\n)*").Cast<Match>()
                .Where(m => !m.Value.Contains("ConnectFailure"));
            Assert.Empty(faults.Select(m => m.Value));
            foreach (var file in new[] { "SceneSet.json", "ParamSet.json", "HotKeySet.json", "ExpressionSet.json", "CustomRoleSet.json" })
                Assert.True(File.Exists(Path.Combine(game.UserData, file)), file);
            Assert.True(o.Ended);
        }
    }

    [Fact]
    public void SideMenu_ShowsTheChosenPage_AndHidesTheOthers()
    {
        using (var game = new GameProcess())
        {
            var o = game.Send("frames 10", "click " + Window + "/Panel_left/tg_role", "frames 2", "dump " + Window,
                "click " + Window + "/Panel_left/tg_scene", "frames 2", "dump " + Window, "quit", "click UI_root/messageBox_doubleButton/button1").Run();
            string role = o.Of("dump " + Window, 0), scene = o.Of("dump " + Window, 1);
            Assert.Contains("Panel_display_role", role);
            // The role page shows the default character's name in its input field.
            Assert.Contains("InputField input=\"波兔\"", role);
            Assert.DoesNotContain("Panel_display_faceCapture", role);
            Assert.Contains("Panel_display_scene", scene);
            Assert.DoesNotContain("Panel_display_role", scene);
        }
    }

    [Fact]
    public void Quit_SavesTheSession_AndTheNextStartRestoresIt()
    {
        using (var game = new GameProcess())
        {
            string list = Window + "/Panel_display_role/Panel_DefaultRole/ScrollView/Content/CustomToggle";
            var first = game.Send("frames 10", "click " + Window + "/Panel_left/tg_role", "frames 2", "click " + list + "[0]", "frames 2",
                "quit", "click UI_root/messageBox_doubleButton/button1").Run();
            Assert.Equal("ok", first.Of("click UI_root/messageBox_doubleButton/button1"));
            Assert.True(first.Ended);
            Assert.Contains("\"roleIndex\": \"0\"", File.ReadAllText(Path.Combine(game.UserData, "SceneSet.json")));
            Assert.True(File.Exists(Path.Combine(game.UserData, "RoleTransSet.json")));

            // The same GameProcess keeps its user data between runs, so this second start reads
            // what the first quit saved.
            var next = game.Send("frames 10", "click " + Window + "/Panel_left/tg_role", "frames 2", "dump " + list + "[0]",
                "quit", "click UI_root/messageBox_doubleButton/button1").Run();
            Assert.StartsWith("CustomToggle toggle=on", next.Of("dump " + list + "[0]"));
        }
    }

    [Fact]
    public void WithoutTheLoginArgument_TheLoadingSceneAsksToLogIn()
    {
        using (var game = new GameProcess())
        {
            // No login argument at all, so only the loading scene appears and UI_root is never
            // built.
            var o = game.Send("frames 5", "dump", "quit").Run(arg: null);
            Assert.Contains("text=\"请登录后使用此软件!\"", o.Of("dump"));
            Assert.DoesNotContain("UI_root", o.Of("dump"));
        }
    }
}
