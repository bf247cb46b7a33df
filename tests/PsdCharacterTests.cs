using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using AppMain;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>Characters made from a PSD drawing, against the PSD service stand-in: create, edit, replace the drawing.</summary>
public class PsdCharacterTests
{
    const string Window = "UI_root/Panel_window";
    const string Create1 = Window + "/Panel_display_create/Panel_display_create1";
    const string Setting = Window + "/Panel_display_create/Panel_display_roleSetting";
    const string Tiles = Window + "/Panel_display_role/Panel_Custom/ScrollView/Content";
    /// <summary>
    /// Every run ends with this pair: "quit", then button1 of the two-button box that appears.
    /// </summary>
    static readonly string[] Quit = { "quit", "click UI_root/messageBox_doubleButton/button1" };

    public PsdCharacterTests()
    {
        // The services are started for each test instance, before any process runs.
        GameProcess.StartServices();
    }

    /// <summary>A small valid PSD: header, empty colour-mode, resource and layer sections, raw 4x4 RGB pixels.</summary>
    static string WritePsd(string dir)
    {
        var psd = new byte[] { 0x38, 0x42, 0x50, 0x53, 0, 1, 0, 0, 0, 0, 0, 0, 0, 3, 0, 0, 0, 4, 0, 0, 0, 4, 0, 8, 0, 3 }
            .Concat(new byte[12]).Concat(new byte[2]).Concat(new byte[48]).ToArray();
        // Every call writes the same path, so a second call overwrites the first drawing.
        string path = Path.Combine(dir, "drawing.psd");
        File.WriteAllBytes(path, psd);
        return path;
    }

    static JObject Roles(GameProcess game) => JObject.Parse(File.ReadAllText(Path.Combine(game.UserData, "CustomRoleSet.json")));

    /// <summary>
    /// Each match is an exception line plus the "at" frames under it, from both streams. Traces
    /// that mention OnApplicationQuit are dropped, so faults during shutdown do not fail a test.
    /// </summary>
    static string[] Faults(Output o) => Regex.Matches(o.Stdout + o.Stderr, @"Exception: [^\n]*\n(\s+at [^\n]*\n)*").Cast<Match>()
        .Select(m => m.Value).Where(v => !v.Contains("OnApplicationQuit")).ToArray();

    /// <summary>Creates a character from the drawing and saves it.</summary>
    static string[] Create(GameProcess game) => new[] { "frames 30", "click " + Window + "/Panel_left/tg_create", "frames 2", "pick " + WritePsd(game.DataDir),
        "click " + Create1 + "/btnUpLoad", "frames 240", "click " + Setting + "/btnSave", "frames 2", "click UI_root/messageBox_oneButton/button1" };

    /// <summary>Creates a character in a run of its own; returns its id.</summary>
    static string CreateRole(GameProcess game)
    {
        // The id comes from the saved file, so this run has to quit before the file is read.
        game.Send(Create(game)).Send(Quit).Run();
        // A fresh user folder holds no roles, so the one just created is first.
        return (string)Roles(game)["roles"][0]["id"];
    }

    static string[] OpenEditor(string id) => new[] { "frames 30", "click " + Window + "/Panel_left/tg_role", "frames 2",
        "click " + Window + "/Panel_display_role/tabs/tg_custom", "frames 2", "click " + Tiles + "/" + id, "frames 2",
        "click " + Tiles + "/" + id + "/HoverMask/BotoomLayout/BtnHover[1]", "frames 3" };

    [Fact]
    public void Create_UploadsThePsd_ShowsTheProgress_ThenDownloadsLoadsAndShowsTheCharacter_WhichFollowsTheFeed()
    {
        using (var game = new GameProcess())
        {
            // the tracker's feed: the mouth open (expression 25)
            game.Env["KSAVATAR_FEED"] = Path.Combine(game.DataDir, "feed.txt");
            // The feed is written before the run, so the tracker can read it from the first
            // frames.
            File.WriteAllText(game.Env["KSAVATAR_FEED"], FaceCaptureTests.Line(0, 0, 0.8f) + "\n");
            // "frames 3" dumps the create page while the upload is still going, before the
            // 240-frame wait.
            var o = game.Send("frames 30", "click " + Window + "/Panel_left/tg_create", "frames 2", "pick " + WritePsd(game.DataDir),
                "click " + Create1 + "/btnUpLoad", "frames 3", "dump " + Create1, "frames 240", "dump " + Setting + "/inputName", "dump")
                .Send(Quit).Run();
            // The text shows the file name and a percentage.
            Assert.Matches("textUpState text=\"drawing.psd 上传进度：[0-9]+%\"", o.Of("dump " + Create1));
            Assert.Contains("sliderProgress slider=", o.Of("dump " + Create1));
            Assert.Contains("inputName input=\"未命名\"", o.Of("dump " + Setting + "/inputName"));
            var role = Roles(game)["roles"].Single();
            string dir = Path.Combine(game.UserData, "CustomRole", (string)role["modelAddress"]);
            foreach (var file in new[] { "model.fbx", "face.png", "body.png" })
                Assert.True(File.Exists(Path.Combine(dir, file)), file);
            string scene = o.Of("dump");
            // The dump indents children by two spaces, so the model sits directly under an object
            // named by the role id.
            Assert.Contains((string)role["id"] + "\n  newmodel", scene);
            Assert.Contains("skeleton_root", scene);
            // The feed's 0.8 shows as weight 80 on the mouth-open shape.
            Assert.Contains("lian A25_zhangzui=80", scene);
            Assert.Empty(Faults(o));
        }
    }

    [Fact]
    public void Edit_ColoursOutlineAndParameters_ApplyLive_RenameTheSet_AndSave_OnThePageOpenedASecondTime()
    {
        using (var game = new GameProcess())
        {
            // The first character comes from a separate run, so this run opens the page once to
            // create and again to edit.
            string id = CreateRole(game);
            // the page is opened a second time in this run: first for a second character, then to edit the first
            var o = game.Send(Create(game)).Send(OpenEditor(id)).Send("dump " + Setting + "/tgPanel",
                "click " + Setting + "/btnSkinColor", "frames 1", "click UI_root/PickerColor/btnDefult1", "click UI_root/PickerColor/btnOK",
                "click " + Setting + "/btnMouthColor", "frames 1", "click UI_root/PickerColor/btnDefult3", "click UI_root/PickerColor/btnOK",
                "set " + Setting + "/skinSliderInput/slider 30", "set " + Setting + "/parameterDetail/mouth_1/slider 50", "frames 2", "dump " + id,
                "rightclick " + Setting + "/tgPanel/推荐", "click UI_root/Panel_MenuBackground/Panel_rightClickMenu/Button",
                "set UI_root/messageBox_input/InputField 轻快", "click UI_root/messageBox_input/button1", "frames 1",
                "click " + Setting + "/btnSave", "click UI_root/messageBox_doubleButton/button1", "frames 2", "click UI_root/messageBox_oneButton/button1")
                .Send(Quit).Run();
            Assert.Contains("推荐 toggle=on", o.Of("dump " + Setting + "/tgPanel"));
            // A slider set to 50 shows as weight 50 on the face mesh while the editor is still
            // open.
            Assert.Contains("lian dazui=50", o.Of("dump " + id));
            var role = Roles(game)["roles"].Single(r => (string)r["id"] == id);
            Assert.Equal(0.858824f, (float)role["skinColor"]["g"], 4);
            Assert.Equal(0.5686275f, (float)role["mouthColor"]["g"], 4);
            // Slider values are saved divided by 100: 30 becomes 0.3.
            Assert.Equal(0.3f, (float)role["skinWidth"], 4);
            // Renaming the only set also renames the current set.
            Assert.Equal("轻快", (string)role["curParam"]);
            Assert.Equal("轻快", (string)role["modelParams"].Single()["name"]);
            Assert.Equal(0.5f, (float)role["modelParams"][0]["mouth_1"], 4);
            Assert.Empty(Faults(o));
        }
    }

    [Fact]
    public void SeveralParameterSets_RenameTheRightClickedOne_EachKeepsItsEdits_RollBackAndDeleteKeepOne()
    {
        using (var game = new GameProcess())
        {
            string id = CreateRole(game);
            // a second set "b" with the mouth shape on
            var roles = Roles(game);
            // The role file is edited between runs, so the next run starts with both sets.
            var sets = (JArray)roles["roles"][0]["modelParams"];
            var b = (JObject)sets[0].DeepClone();
            b["name"] = "b";
            b["mouth_3"] = 1;
            b["mouth_4"] = 0.5f;
            sets.Add(b);
            File.WriteAllText(Path.Combine(game.UserData, "CustomRoleSet.json"), roles.ToString());
            string sliders = Setting + "/parameterDetail/", sets0 = Setting + "/tgPanel/", menu = "UI_root/Panel_MenuBackground/Panel_rightClickMenu/";

            var o = game.Send(OpenEditor(id)).Send("rightclick " + sets0 + "b", "click " + menu + "Button",
                "set UI_root/messageBox_input/InputField c", "click UI_root/messageBox_input/button1", "frames 1",
                "click " + sets0 + "c", "dump " + sliders + "tgMoxing", "set " + sliders + "mouth_1/slider 30",
                "click " + sets0 + "推荐", "set " + sliders + "mouth_1/slider 50",
                "click " + Setting + "/btnSave", "click UI_root/messageBox_doubleButton/button1", "frames 2", "click UI_root/messageBox_oneButton/button1")
                .Send(Quit).Run();
            // Set c is copied from b with mouth_3 at 1, so clicking it turns the mouth-shape
            // toggle on.
            Assert.Equal("tgMoxing toggle=on", o.Of("dump " + sliders + "tgMoxing"));
            var role = Roles(game)["roles"].Single();
            // The rename keeps the set's place in the list.
            Assert.Equal(new[] { "推荐", "c" }, role["modelParams"].Select(p => (string)p["name"]));
            // The current set is the one clicked last before saving.
            Assert.Equal("推荐", (string)role["curParam"]);
            Assert.Equal(0.5f, (float)role["modelParams"][0]["mouth_1"], 4);
            // c keeps the 0.3 set on it before 推荐 was clicked, along with the mouth values copied
            // from b.
            Assert.Equal((0.3f, 1, 0.5f), ((float)role["modelParams"][1]["mouth_1"], (int)role["modelParams"][1]["mouth_3"], (float)role["modelParams"][1]["mouth_4"]));

            // the default list holds one set: the second set goes back to it
            o = game.Send(OpenEditor(id)).Send("click " + sets0 + "c", "click " + Setting + "/btnRollBack", "click UI_root/messageBox_doubleButton/button1",
                "frames 1", "dump " + Setting + "/tgPanel", "click " + Setting + "/btnExit", "click UI_root/messageBox_doubleButton/button1", "frames 2").Send(Quit).Run();
            // No child named c is left on the set panel after the rollback.
            Assert.DoesNotContain("\n  c", o.Of("dump " + Setting + "/tgPanel"));
            Assert.Empty(Faults(o));

            // the default list holds two sets, the role's last set stays
            File.WriteAllText(Path.Combine(game.UserData, "ParamSet.json"), "{\"version\": 0, \"models\": [{\"name\": \"x\"}, {\"name\": \"y\"}, {\"name\": \"z\"}]}");
            // Button1 of the right-click menu deletes. Deleting c asks first; deleting the last
            // set left is refused with a one-button message.
            o = game.Send(OpenEditor(id)).Send("rightclick " + sets0 + "c", "click " + menu + "Button1", "dump UI_root/messageBox_doubleButton/content",
                "click UI_root/messageBox_doubleButton/button1", "frames 1", "rightclick " + sets0 + "推荐", "click " + menu + "Button1",
                "dump UI_root/messageBox_oneButton/content", "click UI_root/messageBox_oneButton/button1",
                "click " + Setting + "/btnSave", "click UI_root/messageBox_doubleButton/button1", "frames 2", "click UI_root/messageBox_oneButton/button1").Send(Quit).Run();
            Assert.Contains("删除【c】", o.Of("dump UI_root/messageBox_doubleButton/content"));
            Assert.Contains("至少保留一项", o.Of("dump UI_root/messageBox_oneButton/content"));
            // Only 推荐 survives, since the delete of the last set was refused.
            Assert.Equal(new[] { "推荐" }, Roles(game)["roles"].Single()["modelParams"].Select(p => (string)p["name"]));
        }
    }

    [Fact]
    public void ReplaceTheDrawing_LoadsTheNewModel_AndSaveDropsTheOldOne()
    {
        using (var game = new GameProcess())
        {
            string id = CreateRole(game);
            string before = (string)Roles(game)["roles"][0]["modelAddress"];
            // The same file name is picked again; only the model address shows that the model was
            // replaced.
            var o = game.Send(OpenEditor(id)).Send("pick " + WritePsd(game.DataDir), "click " + Setting + "/btnChangePsd", "frames 240", "dump " + id,
                "click " + Setting + "/btnSave", "click UI_root/messageBox_doubleButton/button1", "frames 2", "click UI_root/messageBox_oneButton/button1")
                .Send(Quit).Run();
            Assert.Contains("skeleton_root", o.Of("dump " + id));
            string after = (string)Roles(game)["roles"].Single()["modelAddress"];
            Assert.NotEqual(before, after);
            Assert.True(File.Exists(Path.Combine(game.UserData, "CustomRole", after, "model.fbx")));
            // Saving removes the old model's folder.
            Assert.False(Directory.Exists(Path.Combine(game.UserData, "CustomRole", before)));
            Assert.Empty(Faults(o));
        }
    }

    [Fact]
    public void AFileThatIsNotAPsd_IsRefused_AndNothingIsAdded()
    {
        using (var game = new GameProcess())
        {
            string file = Path.Combine(game.DataDir, "notes.psd");
            // The file has the .psd extension but not PSD content, so the check must look at the
            // content.
            File.WriteAllText(file, "not a drawing");
            var o = game.Send("frames 30", "click " + Window + "/Panel_left/tg_create", "frames 2", "pick " + file,
                "click " + Create1 + "/btnUpLoad", "frames 10", "dump UI_root/messageBox_upload").Send(Quit).Run();
            Assert.Contains("content text=\"文件不是PSD格式\"", o.Of("dump UI_root/messageBox_upload"));
            // The refusal leaves the saved role list empty.
            Assert.Empty(Roles(game)["roles"]);
        }
    }
}

/// <summary>The rules the PSD character rests on: the loader's naming rules and the parameter set's application.</summary>
[Collection("engine")]
public class PsdCharacterRuleTests
{
    /// <summary>A PSD character in a folder of the test's own, typed as a bundled one so that the bundled set can hold it.</summary>
    class Role : BundleCustomRole
    {
        readonly string folder;
        /// <summary>
        /// The id is the folder name, which is unique per test instance.
        /// </summary>
        public Role(string folder) : base("r", Path.GetFileName(folder)) { this.folder = folder; id = modelAddress; }
        public override string dir => folder;
    }

    readonly Role role;

    public PsdCharacterRuleTests()
    {
        EngineLoop.Reset();
        // A new GUID per instance gives every test its own folder, so edits to the files never
        // reach another test.
        role = new Role(Path.Combine(GameProcess.UseInProcessData(), "psdrole-" + Guid.NewGuid().ToString("N")));
        Directory.CreateDirectory(role.dir);
        // the service stand-in's placeholder character and blank textures
        string script = Path.Combine(role.dir, "make.py");
        File.WriteAllText(script, "import sys; sys.path.insert(0, sys.argv[1]); import psd\n" +
            "open(sys.argv[2] + '/model.fbx', 'w').write(psd.placeholder_fbx())\n" +
            "open(sys.argv[2] + '/face.png', 'wb').write(psd.blank_png(64, 64))\n" +
            "open(sys.argv[2] + '/body.png', 'wb').write(psd.blank_png(128, 64))\n");
        string servers = Path.Combine(GameProcess.Root, "stubs", "servers");
        // Needs python3 on the path. The wait makes sure the model and textures exist before any
        // test loads them.
        using (var p = Process.Start(new ProcessStartInfo("python3", $"\"{script}\" \"{servers}\" \"{role.dir}\"") { UseShellExecute = false }))
            p.WaitForExit();
    }

    static Transform Bone(GameObject model, string name) => model.GetComponentsInChildren<Transform>().Single(t => t.name == name);

    [Fact]
    public void TheLoader_HangsSpringsByBoneNameAndDepth_AndDrawsMeshesByTheirNames()
    {
        var model = CustomRoleLoader.loadmodel(role, out string result);
        Assert.Equal("succeed", result);
        // hair bones 7 to 9 levels below the first level under skeleton_root swing, stiffer nearer the root
        Assert.Null(Bone(model, "liuhai_4").GetComponent<SpringBone>());
        Assert.Equal(new[] { 0.5f, 0.2f, 0.1f }, new[] { "liuhai_5", "liuhai_6", "liuhai_7" }.Select(b => Bone(model, b).GetComponent<SpringBone>().stiffnessForce));
        Assert.Null(Bone(model, "liuhai_8").GetComponent<SpringBone>());
        // Each spring points at the next bone down the chain.
        Assert.Equal(Bone(model, "liuhai_6"), Bone(model, "liuhai_5").GetComponent<SpringBone>().child);
        // Exactly those three springs are registered on the manager.
        Assert.Equal(3, Bone(model, "skeleton_root").GetComponent<SpringManager>().springBones.Length);
        Assert.NotNull(Bone(model, "chest_2").GetComponent<VRM.ChestSpringBone>());
        Assert.NotNull(Bone(model, "chest_3").GetComponent<VRM.ChestSpringBone>());
        var handler = model.GetComponent<VirtualArchorHandler>();
        Assert.Equal(Bone(model, "skeleton_root").GetComponent<SpringManager>(), handler.springManager);
        // the face takes the face shader, "<name>_<n>" meshes draw in order n, "chest_<n>" take the chest texture
        Assert.Equal("Characters_AB_Face_Pupil", Bone(model, "lian").GetComponent<SkinnedMeshRenderer>().sharedMaterial.shader.name);
        // The render queue is 3000 plus the mesh's number: shenti_1 gives 3001 and chest_5 gives
        // 3005.
        Assert.Equal(3001, Bone(model, "shenti_1").GetComponent<Renderer>().sharedMaterial.renderQueue);
        Assert.Equal(3005, Bone(model, "chest_5").GetComponent<Renderer>().sharedMaterial.renderQueue);
        Assert.Contains(handler.runtimeConfigInfo.bsInfo, b => b.mesh_name == "lian" && b.bs_name == "dazui");
        // the importer's bindings read a face's vertex indices as the loader does
        using (var loader = new TriLib.AssetLoader())
        {
            loader.LoadFromMemory(File.ReadAllBytes(role.fbx), "model.fbx");
            // Reads the importer's non-public "scene" field by reflection, so renaming that field
            // breaks this line.
            var face = FbxHandler2.aiMesh_GetFace(FbxHandler2.aiScene_GetMesh((IntPtr)typeof(TriLib.AssetLoader).GetField("scene", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(loader), 0), 0);
            Assert.Equal(loader.MeshData[0].Mesh.triangles.Take(3), Enumerable.Range(0, FbxHandler2.aiFace_GetNumIndices(face)).Select(i => FbxHandler2.aiFace_GetIndex(face, i)));
        }

        // a body mesh without its "_<n>" cannot be drawn in order: the load fails and names it
        File.WriteAllText(role.fbx, File.ReadAllText(role.fbx).Replace("Model::shenti_1", "Model::shenti"));
        Assert.Null(CustomRoleLoader.loadmodel(role, out result));
        Assert.Contains("shenti", result);
    }

    [Fact]
    public void ACharacterWithoutItsBodyTexture_IsRefusedWithTheTextureMessage()
    {
        File.Delete(role.bodytex);
        Assert.Null(CustomRoleLoader.loadmodel(role, out string result));
        Assert.Equal("表情贴图错误", result);
    }

    [Fact]
    public void AModelWithKeyPoseClips_StillFollowsTheFace()
    {
        var model = CustomRoleLoader.loadmodel(role, out _);
        var anim = model.AddComponent<Animation>();
        // Six manual base clips, numbered 0 to 5, plus the base clip.
        foreach (var name in Enumerable.Range(0, 6).Select(VirtualArchorHandler.AnimElements.get_manual_base_anim_name).Append(VirtualArchorHandler.AnimElements.get_base_anim_name()))
            anim.AddClip(new AnimationClip(), name);
        AIHandler.cur_info[0] = new AIHandler.KsFaceInfo { expressions = new float[53], miscs = new float[18], extend_exps = new float[82] };
        // Worked number: 0.5 here becomes weight 50 on blend shape 3 of the face.
        AIHandler.cur_info[0].expressions[24] = 0.5f;
        foreach (var step in new[] { "Start", "LateUpdate" })
            typeof(VirtualArchorHandler).GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(model.GetComponent<VirtualArchorHandler>(), null);
        Assert.Equal(50f, Bone(model, "lian").GetComponent<SkinnedMeshRenderer>().GetBlendShapeWeight(3), 3);
    }

    [Fact]
    public void TheChosenParameterSet_AndTheColours_GoToTheFaceDriver()
    {
        RoleManager.roleCurrent = new GameObject("role");
        CustomRoleLoader.loadmodel(role, out _).transform.SetParent(RoleManager.roleCurrent.transform);
        role.skinColor = Color.green;
        role.skinWidth = 0.4f;
        role.mouthColor = Color.blue;
        role.modelParams.Add(new ModelParam("a") { mouth_1 = -0.3f, rotateLR = 7, swingLR = 9, leanForward = 3, leanBack = 4, hair_1 = 0.6f });
        role.modelParams.Add(new ModelParam("b") { mouth_1 = 0.5f, jawopen = 0.2f });
        role.curParam = "a";
        RoleManager.ParamApplyModel(role);
        var handler = RoleManager.roleCurrent.GetComponentInChildren<VirtualArchorHandler>();
        Assert.Equal(Color.green, handler.outlineColor);
        Assert.Equal(0.4f, handler.outlineWidth);
        Assert.Equal(Color.blue, handler.mouthColor);
        // A negative mouth_1 drives xiaozui by its size and leaves dazui at 0: -0.3 gives (0.3,
        // 0).
        Assert.Equal((0.3f, 0f), (handler.xiaozui, handler.dazui));
        // rotateLR goes to both yaw values, swingLR to both roll values, leanForward and leanBack
        // to the two pitch values, and hair_1 to shape.
        Assert.Equal((7f, 7f, 9f, 9f, 3f, 4f, 0.6f), (handler.yaw_zuocelian, handler.yaw_youcelian, handler.roll_zuowaitou, handler.roll_youwaitou,
            handler.pitch_ditou, handler.picch_yangtou, handler.shape));

        role.curParam = "b";
        RoleManager.ParamApplyModel(role);
        // Switching to b and applying again sets xiaozui back to 0, with dazui at 0.5 and jawopen
        // at 0.2.
        Assert.Equal((0f, 0.5f, 0.2f), (handler.xiaozui, handler.dazui, handler.jawopen));
    }

    [Fact]
    public void AnUploadAnsweredWithSomethingElseThanItsJson_IsReportedAsAFailure()
    {
        GameProcess.StartServices();
        FunCallTests.WireMainScene();
        var reported = new System.Threading.ManualResetEventSlim();
        string message = null;
        // Any result sets the event, so a missing report shows up as the timeout below.
        HttpHelper.OnDownLoadCompleted = (psd, msg) => { message = msg; reported.Set(); };
        try
        {
            // the register route answers "key:secret", not JSON. Sent from a thread of its own: on a thread that holds the
            // engine's main-thread context (this one, or a pool thread an engine test ran on), the request may go on in a
            // frame, and no frames turn here.
            var send = new System.Threading.Thread(() => HttpHelper.AsyncPostJson("https://ai-api.example/belridex/api/register", role.fbx, null));
            send.Start();
            send.Join();
            // Waits up to 60 seconds for the report.
            Assert.True(reported.Wait(60000));
            Assert.NotEqual("succeed", message);
        }
        finally
        {
            // Cleared so that later tests do not call into this test's handler.
            HttpHelper.OnDownLoadCompleted = null;
        }
    }

    [Fact]
    public void LeavingTheExpressionEditor_BringsBackTheBundledCharacterShownBefore()
    {
        FunCallTests.WireMainScene();
        RoleManager.InitRoles();
        // The role is added to the bundled list so that ActiveCustomDefault can find it by id.
        RoleManager.defaultCustomRoles.roles.Add(role);
        RoleManager.ActiveCustomDefault(role.id);
        RoleManager.ActiveEditRole();
        RoleManager.Clear();
        // After the editor is left and cleared, the current role is the bundled character again,
        // by id, type and object name.
        Assert.Equal(role.id, RoleManager.GetRoleInfo(out int type));
        Assert.Equal(RoleType.Custom, (RoleType)type);
        Assert.Equal(role.id, RoleManager.roleCurrent.name);
    }
}
