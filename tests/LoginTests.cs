using System.Diagnostics;
using System.IO;
using Xunit;

/// <summary>The login launcher, against the sign-in service stand-in.</summary>
public class LoginTests
{
    [Fact]
    public void SignInWithAnSmsCode_ShowsTheStartUpSplash_ThenQuits()
    {
        using (var start = Process.Start(new ProcessStartInfo("bash", Path.Combine(GameProcess.Root, "stubs", "servers", "start.sh")) { UseShellExecute = false }))
            start.WaitForExit();
        using (var game = new GameProcess())
        {
            // the user data folder is made by the main program's first start (the launcher saves into it)
            Directory.CreateDirectory(game.UserData);
            const string panel = "Login/objVerCode/";
            var o = game.Send("frames 5", "set " + panel + "inputAccount 13800000000", "click " + panel + "btnGetVerCode", "frames 2",
                "dump " + panel + "btnGetVerCode", "set " + panel + "inputVer1 123456", "click " + panel + "btnLogin", "frames 2", "dump Login").Run("login");
            Assert.Contains("已发送 (60s)", o.Of("dump " + panel + "btnGetVerCode"));
            Assert.Contains("textUserName text=\"user0000\"", o.Of("dump Login"));
            Assert.True(o.Ended);
            Assert.True(File.Exists(Path.Combine(game.UserData, "User.json")));
        }
    }
}
