using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using AppMain;
using Live2D.Cubism.Framework.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>Body actions, facial expressions and hotkeys, driven through the player's console on a Live2D character
/// (tests/Live2DModel: a mouth-form parameter the face drives and an arm parameter its one motion moves).</summary>
public class ActionsExpressionsTests
{
    const string Window = "UI_root/Panel_window";
    const string Actions = Window + "/Panel_display_action/ScrollView/Content/CustomToggle";
    const string Presets = Window + "/Panel_display_expression/Default_Panel/ScrollView/Content/CustomToggle";
    const string Made = Window + "/Panel_display_expression/Create_Panel";
    const string Editor = Window + "/Panel_display_editExp";
    const string HotKey = Window + "/Panel_display_hotkey";
    const string Mouth = "dump Live2D/main/Parameters/ParamMouthForm", Arm = "dump Live2D/main/Parameters/ParamArmLA";
    static readonly string[] Quit = { "quit", "click UI_root/messageBox_doubleButton/button1" };

    /// <summary>The user's data holds the test model as a Live2D character, and the last session ended on it.</summary>
    static GameProcess WithLive2DCharacter()
    {
        var game = new GameProcess();
        string dir = Path.Combine(game.UserData, "live2D", "test");
        Directory.CreateDirectory(Path.Combine(dir, "motions"));
        string model = Path.Combine(GameProcess.Root, "tests", "Live2DModel");
        foreach (string file in Directory.GetFiles(model, "*", SearchOption.AllDirectories))
            File.Copy(file, Path.Combine(dir, file.Substring(model.Length + 1)));
        File.WriteAllText(Path.Combine(game.UserData, "Live2DRoleSet.json"),
            "{\"version\":0,\"roles\":[{\"version\":0,\"id\":\"l2dtest\",\"name\":\"test\",\"modelAddress\":\"test\"}]}");
        var scenes = JObject.Parse(File.ReadAllText(Path.Combine(GameProcess.Root, "Assets", "StreamingAssets", "defaultRes", "SceneSet.json")));
        // The cache names the role to start on. roleIndex must equal the id written into
        // Live2DRoleSet.json above.
        scenes["cache"]["roleType"] = 2;
        scenes["cache"]["roleIndex"] = "l2dtest";
        File.WriteAllText(Path.Combine(game.UserData, "SceneSet.json"), scenes.ToString());
        return game;
    }

    [Fact]
    public void Live2DMotion_PlaysFromTheActionsList_AndStopReturnsThePose()
    {
        using (var game = WithLive2DCharacter())
        {
            // Thirty frames let the character load before the first click. Entry [1] plays the
            // motion and is read fifteen frames in; entry [0] stops it, and the arm returns to its
            // default pose.
            var o = game.Send("frames 30", "click " + Window + "/Panel_left/tg_action", "frames 2", "dump " + Window + "/Panel_display_action",
                "click " + Actions + "[1]", "frames 15", Arm, "click " + Actions + "[0]", "frames 5", Arm).Send(Quit).Run();
            Assert.Contains("InputField input=\"动作0\"", o.Of("dump " + Window + "/Panel_display_action"));
            Assert.Equal("ParamArmLA value=0.5", o.Of(Arm, 0));
            Assert.Equal("ParamArmLA value=0", o.Of(Arm, 1));
        }
    }

    [Fact]
    public void PresetExpression_HoldsTheFace_UntilNoneGivesItBackToTheTracker()
    {
        using (var game = WithLive2DCharacter())
        {
            // The mouth is read at five frames and again thirty frames later, so a preset must
            // keep holding the face. Only preset [0] returns it to the tracker, which leaves the
            // parameter at 0 here.
            var o = game.Send("frames 30", "click " + Window + "/Panel_left/tg_expression", "frames 2", "dump " + Presets + "[1]",
                "click " + Presets + "[1]", "frames 5", Mouth, "frames 30", Mouth, "click " + Presets + "[0]", "frames 2", Mouth).Send(Quit).Run();
            Assert.Contains("InputField input=\"微笑\"", o.Of("dump " + Presets + "[1]"));
            Assert.Equal("ParamMouthForm value=1.6", o.Of(Mouth, 0));
            Assert.Equal("ParamMouthForm value=1.6", o.Of(Mouth, 1));
            Assert.Equal("ParamMouthForm value=0", o.Of(Mouth, 2));
        }
    }

    [Fact]
    public void MadeExpression_IsCreatedInTheEditor_Played_AndDeleted()
    {
        using (var game = WithLive2DCharacter())
        {
            game.Send("frames 30", "click " + Window + "/Panel_left/tg_expression", "frames 2", "set " + Window + "/Panel_display_expression/tabs/tg_create on",
                "click " + Made + "/btnCreateNew", "frames 2", "set " + Editor + "/ScrollView/Content/MouthSmileLeft/input 50",
                "set " + Editor + "/inputName 笑", "click " + Editor + "/btnSave", "frames 2").Send(Quit).Run();
            // Entry 0 is already in the set, so the made expression is the second. After its
            // deletion exactly one remains.
            var made = JObject.Parse(File.ReadAllText(Path.Combine(game.UserData, "ExpressionSet.json")))["createsExps"][1];
            Assert.Equal("笑", (string)made["name"]);
            string id = (string)made["id"], item = Made + "/ScrollView/Content/" + id;
            Assert.True(File.Exists(Path.Combine(game.UserData, "Expression", "Create", id, "icon.png")));

            // A second run on the same user data reads the made expression back from the saved
            // set. In its hover row BtnHover[0] deletes, behind a confirm dialog.
            var o = game.Send("frames 30", "click " + Window + "/Panel_left/tg_expression", "frames 2", "set " + Window + "/Panel_display_expression/tabs/tg_create on",
                "click " + item, "frames 5", Mouth, "click " + item + "/HoverMask/BotoomLayout/BtnHover[0]",
                "click UI_root/messageBox_doubleButton/button1", "frames 2", "dump " + Made).Send(Quit).Run();
            Assert.Equal("ParamMouthForm value=0.4", o.Of(Mouth));
            Assert.DoesNotContain(id, o.Of("dump " + Made));
            Assert.False(Directory.Exists(Path.Combine(game.UserData, "Expression", "Create", id)));
            Assert.Single(JObject.Parse(File.ReadAllText(Path.Combine(game.UserData, "ExpressionSet.json")))["createsExps"]);
        }
    }

    [Fact]
    public void MadeExpressionWithFewerChannelsThanSliders_IsSavedAs_AndSaved()
    {
        using (var game = WithLive2DCharacter())
        {
            var set = JObject.Parse(File.ReadAllText(Path.Combine(GameProcess.Root, "Assets", "StreamingAssets", "defaultRes", "ExpressionSet.json")));
            ((JArray)set["createsExps"]).Add(JObject.Parse("{\"id\": \"short\", \"name\": \"短\", \"type\": \"Create\", \"expbs\": [{\"bss\": [{\"name\": \"BrowDownLeft\", \"value\": 0.2}]}]}"));
            File.WriteAllText(Path.Combine(game.UserData, "ExpressionSet.json"), set.ToString());
            string item = Made + "/ScrollView/Content/short", edit = item + "/HoverMask/BotoomLayout/BtnHover[1]";
            // Save As on "short" gives the copy the id "short(1)". The later Save writes over
            // "short" and asks first, which button1 confirms.
            game.Send("frames 30", "click " + Window + "/Panel_left/tg_expression", "frames 2", "set " + Window + "/Panel_display_expression/tabs/tg_create on",
                "click " + item, "click " + edit, "frames 2", "set " + Editor + "/ScrollView/Content/MouthSmileLeft/input 50", "click " + Editor + "/btnSaveAs", "frames 2",
                "click " + item, "click " + edit, "frames 2", "set " + Editor + "/ScrollView/Content/MouthSmileLeft/input 30", "click " + Editor + "/btnSave",
                "click UI_root/messageBox_doubleButton/button1", "frames 2").Send(Quit).Run();
            // Skip(1) passes over the set's own first entry. The copy from Save As comes before
            // the original.
            var made = JObject.Parse(File.ReadAllText(Path.Combine(game.UserData, "ExpressionSet.json")))["createsExps"].Skip(1).ToDictionary(e => (string)e["id"]);
            Assert.Equal(new[] { "short(1)", "short" }, made.Keys);
            foreach (var (id, smile) in new[] { ("short(1)", 0.5f), ("short", 0.3f) })
            {
                var bss = made[id]["expbs"][0]["bss"];
                Assert.Equal(52, bss.Count());
                // 50 is saved as 0.5 and 30 as 0.3, compared to four places since the file holds
                // floats.
                Assert.Equal(smile, (float)bss.Single(b => (string)b["name"] == "MouthSmileLeft")["value"], 4);
            }
        }
    }

    [Fact]
    public void HotKeysBoundByDrag_FireByKey()
    {
        using (var game = WithLive2DCharacter())
        {
            // With tgExpand off, the slot settings are shown for dragging. Slot0 answers Alt+Q and
            // slot1 Alt+W.
            var o = game.Send("frames 30", "click " + Window + "/Panel_left/tg_expression", "frames 2", "set " + HotKey + "/tgExpand off",
                "drag " + Presets + "[1] " + HotKey + "/panelHotKeySetting/slot0", "click " + Window + "/Panel_left/tg_action", "frames 2",
                "drag " + Actions + "[1] " + HotKey + "/panelHotKeySetting/slot1", "dump " + HotKey + "/panelHotKeySetting",
                "key Q Alt", "frames 2", Mouth, "key W Alt", "frames 15", Arm).Send(Quit).Run();
            string slots = o.Of("dump " + HotKey + "/panelHotKeySetting");
            Assert.Contains("slot0\n    icon image=8x8\n    label text=\"微笑\"", slots);
            Assert.Contains("slot1\n    icon image=4x4\n    label text=\"动作0\"", slots);
            Assert.Equal("ParamMouthForm value=1.6", o.Of(Mouth));
            Assert.Equal("ParamArmLA value=0.5", o.Of(Arm));
            // An action is stored as the role id and its index, so the binding belongs to this
            // character.
            Assert.Contains("\"mapId\": \"l2dtest:0\"", File.ReadAllText(Path.Combine(game.UserData, "HotKeySet.json")));
        }
    }

    [Fact]
    public void ModifierKeyChange_AndClearedSlot_AreSavedAndObeyed()
    {
        using (var game = WithLive2DCharacter())
        {
            string slot = HotKey + "/panelHotKeySetting/slot0";
            // Switching the modifier to Ctrl takes effect at once: Alt+Q then leaves the mouth at
            // 0 and Ctrl+Q plays the smile. Clearing the slot empties its label and saved mapId,
            // while the key label keeps the new modifier.
            var o = game.Send("frames 30", "click " + Window + "/Panel_left/tg_expression", "frames 2", "set " + HotKey + "/tgExpand off",
                "drag " + Presets + "[1] " + slot, "set " + HotKey + "/panelHotKeySetting/mainKeySetting/tgCtrl on",
                "key Q Alt", "frames 2", Mouth, "key Q Ctrl", "frames 2", Mouth, "click " + slot + "/btnClear", "dump " + slot,
                "set " + HotKey + "/tgExpand on", "dump " + HotKey + "/panelHotKey/hotkey1").Send(Quit).Run();
            Assert.Equal("ParamMouthForm value=0", o.Of(Mouth, 0));
            Assert.Equal("ParamMouthForm value=1.6", o.Of(Mouth, 1));
            Assert.Contains("label text=\"\"", o.Of("dump " + slot));
            Assert.Contains("label text=\"Ctrl + Q\"", o.Of("dump " + HotKey + "/panelHotKey/hotkey1"));
            var saved = JObject.Parse(File.ReadAllText(Path.Combine(game.UserData, "HotKeySet.json")));
            Assert.Equal("Ctrl", (string)saved["mainKey"]);
            Assert.Equal("", (string)saved["models"][0]["mapId"]);
        }
    }
}

/// <summary>
/// These facts share static state (the handler, the hotkey and expression sets, the engine loop),
/// so they must not run side by side.
/// </summary>
[CollectionDefinition(nameof(ActionsExpressionsRules), DisableParallelization = true)]
public class ActionsExpressionsRulesCollection { }

/// <summary>The rules under those jobs, calling the scripts' classes in this process.</summary>
[Collection(nameof(ActionsExpressionsRules))]
public class ActionsExpressionsRules
{
    /// <summary>
    /// This runs before each fact. AppMain must exist because FilePath finds its paths through it.
    /// </summary>
    public ActionsExpressionsRules()
    {
        GameProcess.UseInProcessData();
        EngineLoop.Reset();
        new GameObject("AppMain").AddComponent<AppMain.AppMain>();
        Directory.CreateDirectory(FilePath.DataPath);
    }

    /// <summary>
    /// Sets whether a virtual key is held, for the key-state reads of the hotkey manager.
    /// </summary>
    [DllImport("user32.dll")]
    static extern int stub_key(int vk, int down);

    [Fact]
    public void HotKeys_FireOncePerPress_OnlyWithTheModifierHeld()
    {
        new GameObject("AIHandler").AddComponent<AIHandler>();
        // Long enough for the index the smile preset writes.
        AIHandler.cur_info[0].expressions = new float[53];
        ExpressionData.Reset();
        ExpressionData.Json2Instance();
        HotKeyData.data = new ModelHotKeySet
        {
            models = new List<ModelHotKey>
            {
                new ModelHotKey("smile") { type = HotKeyType.Expression.ToString(), mapId = "Smile" },
                new ModelHotKey("none") { type = HotKeyType.Expression.ToString(), mapId = "None" },
            },
        };
        var manager = new GameObject("HotKeyManager").AddComponent<HotKeyManager>();
        const int Alt = 0x12, Q = 0x51, W = 0x57, E = 0x45;
        // Each key change is followed by one hook call, as a real key event would bring.
        void Key(int vk, bool down) { stub_key(vk, down ? 1 : 0); manager.OnKeyPress(default(KeyboardHook.HookStruct), out _); }

        AIHandler.driveExp = true;
        // Q with no modifier held must fire nothing.
        Key(Q, true); Key(Q, false);
        Assert.True(AIHandler.driveExp);
        Key(Alt, true);
        Key(Q, true);
        Assert.False(AIHandler.driveExp);
        Assert.Equal(1f, AIHandler.cur_info[0].expressions[43]);
        // Reset so that a second firing would show.
        AIHandler.driveExp = true;
        // A second down without an up is a key repeat and must not fire again. Only a fresh press
        // after the up does.
        Key(Q, true);
        Assert.True(AIHandler.driveExp);
        Key(Q, false); Key(Q, true);
        Assert.False(AIHandler.driveExp);
        Key(Q, false);
        // W is bound to None, which gives the face back and sets driveExp again.
        Key(W, true); Key(W, false);
        Assert.True(AIHandler.driveExp);
        // a listened key past the models fires nothing, also on the empty set of a hotkey file that does not load
        Key(E, true); Key(E, false);
        HotKeyData.data = new ModelHotKeySet();
        Key(Q, true); Key(Q, false);
        Assert.True(AIHandler.driveExp);
        // Alt is released so its held state does not carry into later facts.
        Key(Alt, false);
    }

    /// <summary>A quit releases the actions twice (AppQuit, then OnApplicationQuit); the next init makes the graph again.</summary>
    [Fact]
    public void Action3D_PlaysAgainAfterTheReleaseAndTheNextInit()
    {
        ActionManager.init();
        ActionManager.Release();
        ActionManager.Release();
        ActionManager.init();
        // Playing must work on the graph made by the second init, after both releases.
        ActionManager.playAction(new GameObject("role").AddComponent<Animator>(), 1);
    }

    [Fact]
    public void ADraggedPanel_StaysWhollyOnScreen_OnACanvasScaledTwice()
    {
        // the engine gives a screen canvas its scale factor as its scale; the panel is 400x200 on screen
        var canvas = new GameObject("Canvas", typeof(RectTransform));
        canvas.transform.localScale = new Vector3(2, 2, 1);
        var panel = new GameObject("Panel", typeof(RectTransform));
        panel.transform.SetParent(canvas.transform, false);
        var rt = (RectTransform)panel.transform;
        rt.sizeDelta = new Vector2(200, 100);
        var e = new UnityEngine.EventSystems.PointerEventData(null) { position = Vector2.zero };
        var drag = panel.AddComponent<DragUI>();
        drag.OnPointerDown(e);
        // The pointer went down at the panel's centre, so dragging to 10 px from the bottom-right
        // corner would push half the panel off screen. At 400x200 on screen, its centre is held
        // 200 from the right edge and 100 from the bottom.
        e.position = new Vector2(Screen.width - 10, 10);
        drag.OnDrag(e);
        Assert.Equal(new Vector3(Screen.width - 200, 100, 0), rt.position);

        rt.position = Vector3.zero;
        // Given the same event, this places the panel where the drag did.
        DragUI.ModifyDragPosition(rt, e);
        Assert.Equal(new Vector3(Screen.width - 200, 100, 0), rt.position);
    }

    [Fact]
    public void ExpressionSet_StartsWithThePresets_KeepsAnAddedExpression_AndRemovesItWithItsFolder()
    {
        ExpressionData.Reset();
        ExpressionData.Json2Instance();
        Assert.Equal(new[] { "None", "Smile" }, ExpressionData.data.exps.Select(e => e.id));
        Assert.True(File.Exists(ExpressionData.data.exps[1].icon));

        var made = new Expression { name = "made", type = ExpressionType.Create.ToString() };
        // Index 0 is already taken in the reset set, so the made one goes second.
        ExpressionData.data.createsExps.Insert(1, made);
        // The folder exists so its removal with the item can be seen.
        Directory.CreateDirectory(made.resDir);
        ExpressionData.Instance2Json();
        ExpressionData.Json2Instance();
        Assert.Equal("made", ExpressionData.data.createsExps[1].name);

        ExpressionData.data.RemoveCreateExpItem(1);
        Assert.Single(ExpressionData.data.createsExps);
        Assert.False(Directory.Exists(made.resDir));
        // A preset keeps its folder on disk when removed; only made expressions lose theirs.
        ExpressionData.data.RemoveDefaultExpItem(1);
        Assert.Single(ExpressionData.data.exps);
        Assert.True(Directory.Exists(Path.Combine(FilePath.DataPath, "Expression", "Default", "Smile")));
    }

    [Fact]
    public void Live2DAction_ReplacesTheOnePlaying_FromTheDefaultPose_AndMinusOneStops()
    {
        string dir = Path.Combine(GameProcess.Root, "tests", "Live2DModel");
        Transform model = Live2DRoleLoader.loadModel(Path.Combine(dir, "main.model3.json"));
        var animation = model.gameObject.AddComponent<Animation>();
        var drive = model.GetComponent<live2Ddrive>();
        var arm = model.Find("Parameters/ParamArmLA").GetComponent<Live2D.Cubism.Core.CubismParameter>();
        ActionManager.clips.Clear();
        // Two copies of one clip, so only Assert.Same tells which index is playing.
        for (int i = 0; i < 2; i++)
        {
            AnimationClip clip = CubismMotion3Json.LoadFrom(File.ReadAllText(Path.Combine(dir, "motions", "wave.motion3.json"))).ToAnimationClip(true, false, true, null);
            clip.name = "lxq";
            ActionManager.clips.Add(clip);
        }

        ActionManager.playAction(animation, drive, 0);
        // Moved off its default so the reset on switching to clip 1 can be seen.
        arm.Value = 0.7f;
        ActionManager.playAction(animation, drive, 1);
        Assert.Same(ActionManager.clips[1], animation.clip);
        Assert.True(animation.isPlaying);
        Assert.Equal(0f, arm.Value);

        // An index past the two clips leaves the current motion playing.
        ActionManager.playAction(animation, drive, 5);
        Assert.True(animation.isPlaying);
        arm.Value = 0.7f;
        // -1 stops the motion and puts the arm back at 0.
        ActionManager.playAction(animation, drive, -1);
        Assert.False(animation.isPlaying);
        Assert.Equal(0f, arm.Value);
    }
}
