using System;
using System.Globalization;
using System.IO;
using System.Threading;
using CdMsg;
using UnityEngine;
using Xunit;

/// <summary>The rules of the FunCall path: a call sent through ProcessSender runs its target in this process.</summary>
[Collection("engine")]
public class FunCallTests
{
    /// <summary>
    /// xUnit builds a new instance for every fact, so each test starts from a freshly wired scene.
    /// </summary>
    public FunCallTests()
    {
        WireMainScene();
    }

    /// <summary>A fresh in-process scene whose ProcessSender and AppMain are wired as the main scene wires them.</summary>
    internal static void WireMainScene()
    {
        GameProcess.UseInProcessData();
        EngineLoop.Reset();
        var sender = new GameObject("ProcessSender").AddComponent<ProcessSender>();
        sender.OnSendMsg = new MsgOperatorEvent();
        // The calls in these tests reach their targets only through this listener on the sender's
        // event.
        sender.OnSendMsg.AddListener(FunCallDispatcher.OnMsg);
        new GameObject("AppMain").AddComponent<AppMain.AppMain>();
    }

    static void Call(string ns, string cls, string method, params FunParam[] parameters) =>
        ProcessSender.Instance.DoProcessCall(new FunCall { Namespace = ns, className = cls, MethodName = method, parameters = parameters });

    [Fact]
    public void EachParameter_BecomesTheTypeItsValueNames()
    {
        Call("AppMain", "AppMain", "FpsSetting", new FunParam { IntValue = "45" });
        Assert.Equal(45, Application.targetFrameRate);

        // Under de-DE the comma is the decimal separator, so "0.5" still reading as 0.5 shows that
        // float conversion ignores the thread culture.
        var culture = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.Equal(0.5f, FunCallDispatcher.ToArg(new FunParam { FloatValue = "0.5" }));
        }
        finally
        {
            // The culture is restored even on failure, so later tests on this thread keep their
            // own.
            Thread.CurrentThread.CurrentCulture = culture;
        }
        Assert.Equal(true, FunCallDispatcher.ToArg(new FunParam { BoolValue = "true" }));
        Assert.Equal("7", FunCallDispatcher.ToArg(new FunParam { StringValue = "7" }));
        Assert.Equal(new Vector3(1, 2, 3), FunCallDispatcher.ToArg(new FunParam { Vector3Value = JsonUtility.ToJson(new Vector3(1, 2, 3)) }));
        Assert.Equal(Color.red, FunCallDispatcher.ToArg(new FunParam { ColorValue = JsonUtility.ToJson(Color.red) }));
        var role = FunCallDispatcher.ToArg(new FunParam { objectValue = new ObjValue(new AppMain.CustomRole("name1", "case1"), "CustomRole", "AppMain") });
        Assert.Equal("case1", Assert.IsType<AppMain.CustomRole>(role).modelAddress);
    }

    [Fact]
    public void TheOverload_IsChosenByTheConvertedTypes()
    {
        // Starts from a value that neither call passes, so any change shows.
        AppMain.ScenesManager.curIndex = -1;
        // "7" as a string picks no overload that sets curIndex, so the index stays at -1.
        Call("AppMain", "ScenesManager", "ActiveScene", new FunParam { StringValue = "7" });
        Assert.Equal(-1, AppMain.ScenesManager.curIndex);
        // The same digits as an int select the overload that sets the index.
        Call("AppMain", "ScenesManager", "ActiveScene", new FunParam { IntValue = "7" });
        Assert.Equal(7, AppMain.ScenesManager.curIndex);
    }

    [Fact]
    public void AnUnknownClassOrMethod_IsIgnored()
    {
        // A known frame rate is set first, so any of the three calls that ran would change it.
        Application.targetFrameRate = 30;
        Call("AppMain", "NoSuchClass", "FpsSetting", new FunParam { IntValue = "10" });
        Call("AppMain", "AppMain", "NoSuchMethod", new FunParam { IntValue = "10" });
        // The method exists but takes no string, so no overload matches and the call is dropped.
        Call("AppMain", "AppMain", "FpsSetting", new FunParam { StringValue = "10" });
        Assert.Equal(30, Application.targetFrameRate);
    }

    [Fact]
    public void AnInstanceMethod_OfANamespacedClassWithoutGetInstance_RunsOnANewObject()
    {
        Assert.Equal(false, EventInvokeHelper.Instance.ExecuteMethod("ForceUpdate", "ForceUpdateInfo", "IsCanUpdate"));
    }
}
