using System.IO;
using System.Linq;
using Xunit;

/// <summary>The login launcher and analytics, against the service stand-in.</summary>
public class LoginTests
{
    static readonly string Servers = Path.Combine(GameProcess.Root, "stubs", "servers");

    [Fact]
    public void SignInWithAnSmsCode_ShowsTheStartUpSplash_ThenQuits()
    {
        GameProcess.StartServices();
        using (var game = new GameProcess())
        {
            const string panel = "Login/objVerCode/";
            // no number yet: both buttons ask for one, and the code can be asked for once it is typed
            var o = game.Send("frames 5", "click " + panel + "btnGetVerCode", "dump " + panel + "textError", "set " + panel + "inputVer1 123456",
                "click " + panel + "btnLogin", "dump " + panel + "textError", "set " + panel + "inputAccount 13800000000", "click " + panel + "btnGetVerCode", "frames 2",
                "dump " + panel + "btnGetVerCode", "click " + panel + "btnLogin", "frames 2", "dump Login").Run("login");
            Assert.Equal(new[] { "textError text=\"请输入正确的手机号\"", "textError text=\"请正确输入手机号\"" }, o.All("dump " + panel + "textError"));
            Assert.Contains("已发送 (60s)", o.Of("dump " + panel + "btnGetVerCode"));
            Assert.Contains("textUserName text=\"user0000\"", o.Of("dump Login"));
            Assert.True(o.Ended);
            Assert.True(File.Exists(Path.Combine(game.UserData, "User.json")));
            // the next start fills in the number signed in with
            Assert.Contains("input=\"13800000000\"", game.Send("frames 5", "dump " + panel + "inputAccount", "quit").Run("login").Of("dump " + panel + "inputAccount"));
        }
    }

    [Fact]
    public void SignInByQrCode_ShowsTheSplash_WhichStartsTheViewAndTheMenu_AndTheNextStartSignsInAlone()
    {
        GameProcess.StartServices();
        using (var game = new GameProcess())
        {
            // a first sign-in: no user data folder yet
            // the launcher seen every quarter second: the scan, then the confirmation, a poll of the service each
            var o = game.Send("frames 5", "click Login/objVerCode/btnSwitch", "set Login/objQRCode/tgAutoLogin true", "frames 2", "dump Login/objQRCode")
                .Send(Enumerable.Range(0, 60).SelectMany(i => new[] { "wait 0.25", "dump Login" }).ToArray()).Run("login", until: "GetCheckFaceFromMenu");
            Assert.Contains("imgQR image=120x120", o.Of("dump Login/objQRCode"));
            var seen = o.All("dump Login").SkipWhile(d => !d.Contains("ObjQRMask")).ToList();
            Assert.NotEmpty(seen);
            Assert.Contains(seen, d => d.Contains("textUserName text=\"qruser\"") && d.Contains("textLoading text=\"\""));
            Assert.True(o.Ended);
            // the view wrote its camera frame for the menu, and the menu called the view back
            Assert.True(File.Exists(game.Frame));
            Assert.Contains("GetCheckFaceFromMenu", o.Stderr);
            o = game.Send("frames 2", "dump Login").Run("login");
            Assert.Contains("textUserName text=\"qruser\"", o.Of("dump Login"));
        }
    }

    [Fact]
    public void AnExpiredQrCode_ShowsTheRetry_WhichAsksForANewCode()
    {
        GameProcess.StartServices();
        string settings = Path.Combine(Servers, "qr-expire");
        File.WriteAllText(settings, "");
        try
        {
            using (var game = new GameProcess())
            {
                var o = game.Send("frames 5", "click Login/objVerCode/btnSwitch", "frames 2", "wait 4", "dump Login/objQRCode",
                    "click Login/objQRCode/btnQRError", "frames 2", "dump Login/objQRCode", "quit").Run("login");
                Assert.Contains("btnQRError\n    Text text=\"二维码已过期\"", o.Of("dump Login/objQRCode"));
                Assert.DoesNotContain("btnQRError", o.Of("dump Login/objQRCode", 1));
                Assert.Equal(2, (o.Stdout + o.Stderr).Split('\n').Count(l => l.Contains("qrLoginToken")));
            }
        }
        finally
        {
            File.Delete(settings);
        }
    }

    [Fact]
    public void APageSwitch_ReachesTheAnalyticsStandIn()
    {
        GameProcess.StartServices();
        string log = Path.Combine(Servers, "bi.log");
        long before = File.Exists(log) ? new FileInfo(log).Length : 0;
        using (var game = new GameProcess())
        {
            game.Send("frames 30", "click UI_root/Panel_window/Panel_left/tg_role", "frames 2",
                "click UI_root/Panel_window/Panel_display_role/tabs/tg_VRM", "frames 2", "quit", "click UI_root/messageBox_doubleButton/button1").Run();
        }
        string received = Received(log, before);
        // one event a request, its "params" named as the service reads them, beside the common package
        Assert.Contains("\"action\": \"ROLE_TAB_SWITH\", \"params\": {\"from\": \"预设\", \"to\": \"VRM\"}", received);
        Assert.Contains("\"version_name\": \"1.0.0.0\"", received);
    }

    /// <summary>What the analytics stand-in kept in its log after the first before bytes.</summary>
    internal static string Received(string log, long before)
    {
        using (var f = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            f.Position = before;
            return new StreamReader(f).ReadToEnd();
        }
    }
}

/// <summary>The rules of the analytics events, in this process against the service stand-in.</summary>
[Collection("engine")]
public class AnalyticsRuleTests
{
    [Fact]
    public void TheEventsAfterALogIn_CarryTheUsersId()
    {
        GameProcess.StartServices();
        FunCallTests.WireMainScene();
        // the main scene's AppManager, with its version and analytics children, as the player builds it
        ((UnityEngine.GameObject)typeof(AppManager).Assembly.GetType("Scenes").GetMethod("AppManagerRoot", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, null)).SetActive(true);
        string log = Path.Combine(GameProcess.Root, "stubs", "servers", "bi.log");
        long before = File.Exists(log) ? new FileInfo(log).Length : 0;
        var user = Login.UserData.data;
        try
        {
            // a user not logged in yet, then logged in
            Login.UserData.data = new Login.UserSet { user = new Login.User { id = "" } };
            BI.BILog.Instance().LogEvent_CheckFace_HeartBeatEvent(0);
            Login.UserData.data.user.id = "20000002";
            BI.BILog.Instance().LogEvent_CheckFace_HeartBeatEvent(0);
            string received = "";
            for (int i = 0; i < 50 && !received.Contains("\"user_id\": \"20000002\""); i++)
            {
                System.Threading.Thread.Sleep(100);
                received = File.Exists(log) ? LoginTests.Received(log, before) : "";
            }
            Assert.Contains("\"user_id\": \"20000002\"", received);
        }
        finally
        {
            Login.UserData.data = user;
        }
    }
}
