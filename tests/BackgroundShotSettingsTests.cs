using System;
using System.IO;
using System.Linq;
using AppMain;
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Backgrounds, screenshots, the settings and the update check, driven as a user does.</summary>
public class BackgroundShotSettingsTests
{
    const string Window = "UI_root/Panel_window";
    /// <summary>
    /// Quit opens a two-button dialog, and button1 confirms it.
    /// </summary>
    const string Quit = "quit", Confirm = "click UI_root/messageBox_doubleButton/button1";

    [Fact]
    public void ChosenBackground_IsRestoredAtTheNextStart()
    {
        using (var game = new GameProcess())
        {
            string list = Window + "/Panel_display_scene/ScrollView/Content/";
            game.Send("frames 10", "click " + Window + "/Panel_left/tg_scene", "frames 2", "click " + list + "SolidColor", "frames 2", Quit, Confirm).Run();
            Assert.Contains("\"sceneIndex\": 0", File.ReadAllText(Path.Combine(game.UserData, "SceneSet.json")));

            // A second run on the same user data acts as the next start.
            var next = game.Send("frames 10", "click " + Window + "/Panel_left/tg_scene", "frames 2", "dump " + list.TrimEnd('/'), Quit, Confirm).Run();
            string tiles = next.Of("dump " + list.TrimEnd('/'));
            Assert.Contains("SolidColor toggle=on", tiles);
            Assert.Contains("Background toggle=off", tiles);
        }
    }

    [Fact]
    public void SolidColour_PickedInTheMenu_IsKept_AndRestoredAtTheNextStart()
    {
        using (var game = new GameProcess())
        {
            string tile = Window + "/Panel_display_scene/ScrollView/Content/SolidColor";
            // The view only waits while the menu, in split mode, picks the colour and quits. Both
            // lists run together.
            SplitModeTests.RunBoth(game, new[] { "frames 30", "wait 20" }, new[] { "frames 30", "click " + Window + "/Panel_left/tg_scene", "frames 2",
                "click " + tile, "frames 2", "click " + tile + "/HoverMask/BotoomLayout/BtnHover[0]", "frames 2",
                "click UI_root/PickerColor/btnDefult5", "click UI_root/PickerColor/btnOK", "frames 5", Quit, "frames 3", Confirm });
            var next = game.Send("frames 30", "dump BackgroundCanvas", Quit, Confirm).Run();
            Assert.Contains("Image image=16x9 color=1,0.3,0.3", next.Of("dump BackgroundCanvas"));
        }
    }

    [Fact]
    public void TheColourPicker_AndADialog_ShowTheBackgroundPanelWhileOpen()
    {
        using (var game = new GameProcess())
        {
            string tile = Window + "/Panel_display_scene/ScrollView/Content/SolidColor", bg = "dump UI_root/Panel_Background";
            var o = game.Send("frames 10", "click " + Window + "/Panel_left/tg_scene", "frames 2", "click " + tile, "frames 2",
                "click " + tile + "/HoverMask/BotoomLayout/BtnHover[0]", "frames 2", bg, "click UI_root/PickerColor/btnOK", "frames 2", bg, Quit, bg, Confirm).Run();
            // All gives every output of the dump in order: while the picker is open, after its OK,
            // and while the quit dialog is open. Only the middle one may lack the panel.
            Assert.Equal(new[] { "Panel_Background", "", "Panel_Background" }, o.All(bg));
        }
    }

    [Fact]
    public void Screenshot_IsWrittenIntoThePickedFolder_WhichOpensInExplorer()
    {
        using (var game = new GameProcess())
        {
            string folder = Path.Combine(game.DataDir, "shots"), panel = Window + "/Panel_display_screenShot/";
            Directory.CreateDirectory(folder);
            // The pick must come before the edit button, whose folder dialog takes it.
            var o = game.Send("frames 10", "click " + Window + "/Panel_left/tg_screenShot", "frames 2", "pick " + folder, "click " + panel + "btnEditShotPath",
                "click " + panel + "btnShot", "frames 3", "dump UI_root/messageBox_oneButton/content", "click UI_root/messageBox_oneButton/button1",
                "click " + panel + "btnOpenShotPath", "windows", Quit, Confirm).Run();
            Assert.Contains("截图成功！", o.Of("dump UI_root/messageBox_oneButton/content"));
            Assert.Single(Directory.GetFiles(folder, "*.png"));
            // CabinetWClass is the class of an Explorer window. It must carry the picked folder's
            // name and be in front.
            Assert.Contains("CabinetWClass \"shots\" front", o.Of("windows"));
        }
    }

    [Fact]
    public void Recording_DeliversItsVideoIntoThePickedFolder_AndTheNextRecordingCanStart()
    {
        GameProcess.StartServices();
        using (var game = new GameProcess())
        {
            string folder = Path.Combine(game.DataDir, "videos"), panel = Window + "/Panel_display_screenShot/";
            Directory.CreateDirectory(folder);
            // in split mode: the menu's page times two seconds of recording, the view records; the toggle stays locked until the video is finished
            string[] record = { "set " + panel + "tgRecord true", "wait 1.5", "dump " + panel + "recordToast/textSign", "wait 0.5", "set " + panel + "tgRecord false", "wait 3",
                "dump UI_root/messageBox_oneButton/content", "click UI_root/messageBox_oneButton/button1" };
            // a third one stopped from the prompt of the folder button: one stop is sent for each
            string[] viaPrompt = { "set " + panel + "tgRecord true", "wait 1", "click " + panel + "btnEditRecordPath", Confirm, "wait 3", "click UI_root/messageBox_oneButton/button1" };
            // The view's 25 seconds must outlast the menu's waits. Two recordings of 1.5 + 0.5 + 3
            // seconds and one of 1 + 3 make 14 seconds, before frames and dialogs are counted.
            var (view, menu) = SplitModeTests.RunBoth(game, new[] { "frames 30", "wait 25" }, new[] { "frames 30", "click " + Window + "/Panel_left/tg_screenShot", "frames 2",
                "pick " + folder, "click " + panel + "btnEditRecordPath" }.Concat(record).Concat(record).Concat(viaPrompt).Concat(new[] { Quit, "frames 3", Confirm }).ToArray());
            // The second recording's toast reads one second at 1.5 s in, so its timer starts again
            // from zero.
            Assert.Contains("正在录制…  00:00:01", menu.Of("dump " + panel + "recordToast/textSign", 1));
            Assert.Contains("视频录制成功！", menu.Of("dump UI_root/messageBox_oneButton/content", 1));
            Assert.DoesNotContain("Exception", view.Stderr + menu.Stderr);
            Assert.Equal(3, Directory.GetFiles(folder, "*.mp4").Length);
            // Three recordings must bring exactly three stops, so stopping from the prompt sends
            // no second one.
            Assert.Equal(3, menu.Stderr.Split('\n').Count(l => l.Contains("ScreenRecordEnd")));
            Assert.All(Directory.GetFiles(folder, "*.mp4"), f => Assert.True(new FileInfo(f).Length > 0));
        }
    }

    [Fact]
    public void Recording_StillRunningAtTheQuit_IsDelivered()
    {
        using (var game = new GameProcess())
        {
            string folder = Path.Combine(game.DataDir, "videos"), panel = Window + "/Panel_display_screenShot/";
            Directory.CreateDirectory(folder);
            var o = game.Send("frames 10", "click " + Window + "/Panel_left/tg_screenShot", "frames 2", "pick " + folder,
                "click " + panel + "btnEditRecordPath", "set " + panel + "tgRecord true", "wait 1", Quit, Confirm).Run();
            Assert.True(o.Ended);
            Assert.Single(Directory.GetFiles(folder, "*.mp4"));
        }
    }

    [Fact]
    public void FrameRate_DrivesTheFrameLoop_IsKeptInSettingSet_AndShownAtTheNextStart()
    {
        using (var game = new GameProcess())
        {
            string fps = Window + "/Panel_Setting/fps";
            // The first reading is the default index 1 at 30. Index 0 gives 60 and index 2 gives
            // 20; the last set returns to 0, so that is what gets saved.
            var o = game.Send("frames 10", "click " + Window + "/Panel_left/btnSetting", "frames 2", "set " + Window + "/Panel_Setting/tgShowFps true",
                "wait 1", "dump ShowFPS", "set " + fps + " 0", "wait 1", "dump ShowFPS", "set " + fps + " 2", "wait 1", "dump ShowFPS", "set " + fps + " 0", "frames 2", Quit, Confirm).Run();
            // the overlay counts the frames of each half second
            Assert.Contains("FPS: 30.0", o.Of("dump ShowFPS"));
            Assert.Contains("FPS: 60.0", o.Of("dump ShowFPS", 1));
            Assert.Contains("FPS: 20.0", o.Of("dump ShowFPS", 2));
            Assert.Contains("\"fpsIndex\": 0", File.ReadAllText(Path.Combine(game.UserData, "SettingSet.json")));

            var next = game.Send("frames 10", "click " + Window + "/Panel_left/btnSetting", "frames 2", "dump " + fps, Quit, Confirm).Run();
            // Index 0, labelled 60, is shown again at the next start.
            Assert.StartsWith("fps dropdown=0:60", next.Of("dump " + fps));
        }
    }

    /// <summary>Against the service stand-in: first it offers nothing newer, then the version in its file latest-version.</summary>
    [Fact]
    public void UpdateCheck_ShowsTheLatestVersion_OrStartsTheUpdater()
    {
        GameProcess.StartServices();
        string offer = Path.Combine(GameProcess.Root, "stubs", "servers", "latest-version");
        string settings = Window + "/Panel_Setting";
        string[] check = { "frames 10", "click " + Window + "/Panel_left/btnSetting", "frames 2", "click " + settings + "/updateBtn", "frames 10", "dump " + settings, Quit, Confirm };
        using (var game = new GameProcess())
        {
            // With no file the service offers nothing newer, so the settings show the
            // latest-version label.
            File.Delete(offer);
            Assert.Contains("latestVersion", game.Send(check).Run().Of("dump " + settings));
            // the marker file Update.txt in the data folder sends the check to the test server
            File.WriteAllText(Path.Combine(game.UserData, "Update.txt"), "");
            Assert.Contains("request url:https://test.update.example/", game.Send(check).Run().Stderr);
            File.Delete(Path.Combine(game.UserData, "Update.txt"));
            // The offer file sits in the shared stubs folder, so the finally deletes it even when
            // an assertion fails. Otherwise later checks would be offered 1.1.0.
            try
            {
                File.WriteAllText(offer, "1.1.0\n");
                Assert.DoesNotContain("latestVersion", game.Send(check).Run().Of("dump " + settings));
                // the updater (its stand-in) keeps its arguments in its -a folder
                string folder = game.DataDir + "/DefaultCompany/ForceUpdate";
                string args = File.ReadAllText(Path.Combine(folder, "update-args"));
                Assert.Contains("-c 1.0.0.0 -n 1.1.0 -r 新版本 V1.1.0 可以更新了 -a " + folder + " -l", args);
            }
            finally
            {
                File.Delete(offer);
            }
        }
    }
}

/// <summary>The rules the background list and the settings rest on, on the scripts' data classes and image helpers.</summary>
[Collection("engine")]
public class SceneAndSettingDataTests
{
    public SceneAndSettingDataTests()
    {
        GameProcess.UseInProcessData();
        // FilePath finds the assets through the main scene's AppMain
        if (AppMain.AppMain.GetInstance() == null)
            new GameObject("AppMain").AddComponent<AppMain.AppMain>();
        Directory.CreateDirectory(FilePath.DataPath);
    }

    static Scene Bg(string name) => new Scene(name, name);

    [Fact]
    public void AVersion0List_GetsTheTwoAddedBackgrounds_AndKeepsTheSelection()
    {
        var old = new SceneSet { version = 0, cache = new SceneCache { sceneIndex = 5 },
            scenes = new[] { "SolidColor", "Background", "b2", "b3", "b4", "b5" }.Select(Bg).ToList() };
        File.WriteAllText(FilePath.DataPath + "/SceneSet.json", JsonUtility.ToJson(old));
        SceneData.Json2Instance();
        Assert.Equal(new[] { "SolidColor", "Background", "b2", "b3", "b4", "Acfun04", "Acfun05", "b5" }, SceneData.data.scenes.Select(s => s.name));
        Assert.Equal("b5", SceneData.data.scenes[SceneData.data.cache.sceneIndex].name);
        Assert.Equal(2, SceneData.data.version);
        // The added backgrounds' pictures are written into the data folder too.
        Assert.True(File.Exists(FilePath.DataPath + "/scenes/Acfun05/back.png"));
        Assert.Equal(1, JsonUtility.FromJson<SceneSet>(File.ReadAllText(FilePath.DataPath + "/SceneSet.json")).version);

        // a version-0 list too short to take them at 5 gets them at its end
        old.scenes.RemoveRange(3, 3);
        old.cache.sceneIndex = 2;
        File.WriteAllText(FilePath.DataPath + "/SceneSet.json", JsonUtility.ToJson(old));
        SceneData.Json2Instance();
        Assert.Equal(new[] { "SolidColor", "Background", "b2", "Acfun04", "Acfun05" }, SceneData.data.scenes.Select(s => s.name));
        Assert.Equal("b2", SceneData.data.scenes[SceneData.data.cache.sceneIndex].name);

        // a list that does not parse gives an empty set that takes a background, selecting the first one
        File.WriteAllText(FilePath.DataPath + "/SceneSet.json", "{\"scenes\": [");
        SceneData.Json2Instance();
        Assert.Null(SceneData.FindScene("SolidColor"));
        // The first item added to an empty set becomes the selection, index 0.
        SceneData.data.AddItem("SolidColor", "SolidColor");
        Assert.Equal(0, SceneData.data.cache.sceneIndex);
    }

    [Fact]
    public void RemovingBackgrounds_ByIndexOrName_AndResetBringsBackTheDefaults()
    {
        var set = new SceneSet { scenes = new[] { "SolidColor", "Background", "mine" }.Select(Bg).ToList() };
        set.RemoveItem(1);
        Assert.Equal(new[] { "SolidColor", "mine" }, set.scenes.Select(s => s.name));
        set.RemoveItem("mine");
        // Removing a name no longer in the list throws.
        Assert.Throws<ArgumentOutOfRangeException>(() => set.RemoveItem("mine"));

        Directory.CreateDirectory(FilePath.DataPath + "/scenes/mine");
        // Reset removes the folders of added backgrounds. The defaults come back with Background,
        // index 1, selected.
        SceneData.Reset();
        Assert.False(Directory.Exists(FilePath.DataPath + "/scenes/mine"));
        SceneData.Json2Instance();
        Assert.Equal(new[] { "SolidColor", "Background" }, SceneData.data.scenes.Select(s => s.name));
        Assert.Equal(1, SceneData.data.cache.sceneIndex);
    }

    [Fact]
    public void ImagesSavedOverALargerFile_AreWhole_AndAnUpscaledPictureKeepsItsEdgePixels()
    {
        var pic = new Texture2D(2, 2);
        pic.SetPixels(new[] { Color.red, Color.green, Color.blue, Color.white });
        // Each saver writes once to a new file and once over a longer one. The files must match
        // byte for byte, so saving cuts off the old tail.
        foreach (Action<string> save in new Action<string>[] { f => LoadUtils.saveTexture(pic, f), f => LoadUtils.OutputRt(new RenderTexture(4, 4, 0), f) })
        {
            string fresh = FilePath.DataPath + "/fresh.png", over = FilePath.DataPath + "/over.png";
            File.Delete(fresh);
            // Ten thousand bytes, longer than either PNG written here.
            File.WriteAllBytes(over, new byte[10000]);
            save(fresh);
            save(over);
            Assert.Equal(File.ReadAllBytes(fresh), File.ReadAllBytes(over));
        }

        // a background's icon is its picture scaled to 256x256; scaled up, the right column and top row keep the picture's edge
        foreach (var mode in new[] { LoadUtils.ImageFilterMode.Nearest, LoadUtils.ImageFilterMode.Biliner })
        {
            // SetPixels fills rows from the bottom left: red (0,0), green (1,0), blue (0,1), white
            // (1,1). At 8x8 the corners (7,0) and (0,7) must keep green and blue under both
            // filters.
            var big = LoadUtils.ResizeTexture(pic, mode, 8, 8);
            Assert.Equal(Color.green, big.GetPixel(7, 0));
            Assert.Equal(Color.blue, big.GetPixel(0, 7));
        }
    }

    [Fact]
    public void GpuResizes_ReadACompressedPictureAndAFrameLargerThanTheTarget_AndLetTheirTargetsGo()
    {
        var frame = new RenderTexture(16, 9, 0);
        // a compressed picture, a frame twice the target's size; no engine error, and no render target left active
        var pic = new Texture2D(8, 8, TextureFormat.DXT5, false);
        var log = new StringWriter();
        var stderr = Console.Error;
        // Engine errors are caught from Console.Error. The finally puts the stream back for later
        // tests.
        Console.SetError(log);
        try
        {
            // Each resize must come back at the asked width and leave no render target active.
            Assert.Equal(32, LoadUtils.ReSetTextureSize(frame, pic, 32, 18).width);
            LoadUtils.ReSetTextureSize(pic, 32, 18);
            Assert.Null(RenderTexture.active);
            Assert.Equal(32, LoadUtils.ReSetTextureSize2(frame, pic, 32, 18).width);
            Assert.Null(RenderTexture.active);
        }
        finally
        {
            Console.SetError(stderr);
        }
        Assert.Equal("", log.ToString());
    }

    [Fact]
    public void ABackgroundChosenByName_TakesThePlaceOfThe3DStage()
    {
        SceneData.Reset();
        SceneData.Json2Instance();
        // The index is set past the list, so the assert shows ActiveScene found the background by
        // its name alone.
        ScenesManager.curIndex = SceneData.data.scenes.Count;
        ScenesManager.ActiveScene("Background");
        Assert.Equal(1, ScenesManager.curIndex);
        Assert.False(ScenesManager.is3dScene());
    }

    [Fact]
    public void DeletingAfterARightClickGivenTheToggle_RemovesItsScene()
    {
        FunCallTests.WireMainScene();
        // Two added backgrounds of type Custom. The right-click picks the one whose name the
        // toggle carries.
        var set = new SceneSet { version = 2, cache = new SceneCache { sceneIndex = 1 }, scenes = new[] { "SolidColor", "Background", "mine", "other" }.Select(Bg).ToList() };
        set.scenes[2].type = set.scenes[3].type = SceneType.Custom.ToString();
        File.WriteAllText(FilePath.DataPath + "/SceneSet.json", JsonUtility.ToJson(set));
        SceneData.Json2Instance();
        Facade.Instance.RegisterMediator(new Mediator("UIRootMediator", new GameObject("UI_root")));
        var view = new GameObject("Panel_display_scene").AddComponent<PanelSceneView>();
        (view.group_, view.group, view.addbuilding, view.scrollView) = (new GameObject("Content").transform, view.gameObject.AddComponent<ToggleGroup>(), new GameObject("addbuilding").AddComponent<Button>(), view.gameObject.AddComponent<ScrollRect>());
        // The facade is shared by all facts, so the finally removes the mediator registered above.
        try
        {
            var mediator = new PanelSceneMediator(view.gameObject);
            mediator.ToggleRightClick(new GameObject("mine"));
            mediator.DeleteToggle();
            Assert.Equal(new[] { "SolidColor", "Background", "other" }, SceneData.data.scenes.Select(s => s.name));
        }
        finally
        {
            Facade.Instance.RemoveMediator("UIRootMediator");
        }
    }

    /// <summary>The screenshot page when the three hours of a recording are up, and the user goes on recording.</summary>
    [Fact]
    public void TheRecordingLimit_SendsOneStop_AndContinuing_SwitchesTheToggleOn()
    {
        FunCallTests.WireMainScene();
        int stops = 0;
        CdMsg.ProcessSender.Instance.OnSendMsg.AddListener(m => stops += m.Contains("ScreenRecordEnd") ? 1 : 0);
        Facade.Instance.RegisterMediator(new Mediator("UIRootMediator", new GameObject("UI_root")));
        var helper = new GameObject("ScreenRecordHelper").AddComponent<ScreenRecordHelper>();
        var page = new GameObject("Panel_display_screenShot");
        // The page stays inactive while its parts are set, since a component added to an inactive
        // object runs Awake only when the object is activated.
        page.SetActive(false);
        var view = page.AddComponent<PanelScreenShotView>();
        T Part<T>() where T : Component => new GameObject(typeof(T).Name).AddComponent<T>();
        (view.windowIndex, view.imgPreview, view.tgRecord, view.textSign, view.inputShotPath, view.inputRecordPath) = (Part<Dropdown>(), Part<RawImage>(), Part<Toggle>(), Part<Text>(), Part<InputField>(), Part<InputField>());
        (view.btnShot, view.btnOpenShotPath, view.btnEditShotPath, view.btnOpenRecordPath, view.btnEditRecordPath) = (Part<Button>(), Part<Button>(), Part<Button>(), Part<Button>(), Part<Button>());
        (view.recordToast, view.afterRecordToast) = (new GameObject("recordToast"), new GameObject("afterRecordToast"));
        try
        {
            page.SetActive(true);
            // One frame lets the page's Start run.
            EngineLoop.RunFrames(1);
            view.tgRecord.isOn = true;
            // The time limit ends the recording: one stop is sent and the toggle goes off.
            helper.OnCountEnd();
            Assert.Equal(1, stops);
            Assert.False(view.tgRecord.isOn);
            // "继续录制"
            messageBox_manager.cur.GetComponentsInChildren<Button>()[0].onClick.Invoke();
            Assert.True(view.tgRecord.isOn);
            Assert.True(view.recordToast.activeSelf);
        }
        finally
        {
            Facade.Instance.RemoveMediator("UIRootMediator");
        }
    }

    [Fact]
    public void Settings_StartFromTheDefaults_AndEachChangeIsSavedAtOnce()
    {
        string file = FilePath.DataPath + "/SettingSet.json";
        File.Delete(file);
        SettingData.Json2Instance();
        Assert.Equal(2, SettingData.AAIndex);
        Assert.Equal(1, SettingData.FPSIndex);
        Assert.Equal(0, SettingData.ResolutoinIndex);
        Assert.Equal(1, SettingData.EyeLevelIndex);
        Assert.True(SettingData.CameraShowEnable);
        Assert.EndsWith(Path.DirectorySeparatorChar.ToString(), SettingData.ScreenShotPath);
        // Loading the defaults writes nothing; the file appears with the first change.
        Assert.False(File.Exists(file));

        // Each setter saves at once. Reading back keeps the changed value and the untouched
        // defaults.
        SettingData.AAIndex = 0;
        Assert.Contains("\"aaIndex\": 0", File.ReadAllText(file));
        SettingData.Json2Instance();
        Assert.Equal(0, SettingData.AAIndex);
        Assert.Equal(1, SettingData.FPSIndex);
    }
}
