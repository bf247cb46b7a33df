// The start: does the engine player's part. It builds the root objects that the program's scenes held
// (the scenes themselves are not part of the scripts), runs the frame loop at 30 frames a second, or at the
// Application.targetFrameRate that the program sets, and feeds the user's input from the console, one command
// a line (see README.md).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Player
{
    static readonly BlockingCollection<string> commands = new BlockingCollection<string>();
    static int framesToRun;

    static int Main(string[] args)
    {
        Console.OutputEncoding = new UTF8Encoding(false);
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                commands.Add(line);
            commands.CompleteAdding();
        }) { IsBackground = true };
        reader.Start();

        SceneManager.sceneBuilder = index => { if (index == 1) { Scenes.BuildMain(); if (args.Contains("debug")) Scenes.BuildDebug(); } };
        if (args.Length > 0 && args[0] == "login")
            Scenes.BuildLogin();
        else if (!Scenes.BuildSplit())
            Scenes.BuildLoading();

        var clock = Stopwatch.StartNew();
        double due = 0;
        while (!EngineLoop.HasQuit)
        {
            if (framesToRun == 0 && commands.TryTake(out string command))
            {
                Console.WriteLine("> " + command);
                string result = Commands.Run(command, ref framesToRun);
                if (result != null)
                    Console.WriteLine(result);
                Console.Out.Flush();
                continue;
            }
            NativeConsole.Pump();
            EngineLoop.Step();
            due += EngineLoop.FrameStep * 1000;
            if (framesToRun > 0 && --framesToRun == 0)
            {
                Console.WriteLine("ok");
                Console.Out.Flush();
            }
            long wait = (long)due - clock.ElapsedMilliseconds;
            if (wait > 0)
                Thread.Sleep((int)wait);
            else if (wait < -1000)
                due = clock.ElapsedMilliseconds;
        }
        Console.Out.Flush();
        return 0;
    }
}

/// <summary>The console commands of README.md, run between frames.</summary>
static class Commands
{
    public static string Run(string line, ref int framesToRun)
    {
        string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return "";
        try
        {
            switch (words[0])
            {
                case "frames":
                    framesToRun = Math.Max(1, int.Parse(words[1]));
                    return null;
                case "wait":
                    framesToRun = Math.Max(1, (int)Math.Round(float.Parse(words[1], CultureInfo.InvariantCulture) / EngineLoop.FrameStep));
                    return null;
                case "click":
                case "rightclick":
                    return Done(UserInput.Click(Find(Rest(line, 1)), words[0] == "click" ? PointerEventData.InputButton.Left : PointerEventData.InputButton.Right));
                case "set":
                    return Done(UserInput.Set(Find(words[1]), Rest(line, 2)));
                case "drag":
                    return Done(UserInput.Drag(Find(words[1]), Find(words[2])));
                case "key":
                    NativeConsole.Key(words[1], words.Skip(2).ToArray());
                    return "ok";
                case "mouse":
                    float dx = float.Parse(words[2], CultureInfo.InvariantCulture), dy = float.Parse(words[3], CultureInfo.InvariantCulture);
                    // pressed on an object (the left button): the operating system sees the move while it is held
                    if (words.Length > 4 && words[1] == "0")
                        return Done(UserInput.Hold(Find(Rest(line, 4)), () => NativeConsole.Mouse(0, dx, dy, true)));
                    // over the 3D view, off the panels
                    UserInput.Hover(null);
                    Input.SetMouseMove(int.Parse(words[1]), dx, dy);
                    NativeConsole.Mouse(int.Parse(words[1]), dx, dy);
                    return "ok";
                case "wheel":
                    UserInput.Hover(null);
                    Input.SetScroll(float.Parse(words[1], CultureInfo.InvariantCulture));
                    return "ok";
                case "window":
                    return NativeConsole.Window(words);
                case "pick":
                    NativeConsole.Pick(Rest(line, 1));
                    return "ok";
                case "windows":
                    return NativeConsole.Windows();
                case "dump":
                    return Dump(words.Length > 1 ? Find(Rest(line, 1)) : null);
                case "quit":
                    Application.Quit();
                    return "ok";
                default:
                    return "unknown command: " + words[0];
            }
        }
        catch (Exception e)
        {
            return "error: " + e.Message;
        }
    }

    static string Done(bool handled) => handled ? "ok" : "not handled";

    static string Rest(string line, int skip)
    {
        string s = line.Trim();
        for (int i = 0; i < skip; i++)
        {
            int sp = s.IndexOf(' ');
            s = sp < 0 ? "" : s.Substring(sp + 1).TrimStart();
        }
        return s;
    }

    static string Plain(string name) => name.EndsWith("(Clone)") ? name.Substring(0, name.Length - 7) : name;

    /// <summary>
    /// An object by its path from its root. A name matches with or without the engine's "(Clone)";
    /// among siblings of one name, active ones come first, and NAME[N] picks the N-th (from 0).
    /// </summary>
    public static GameObject Find(string path)
    {
        Transform t = null;
        var level = UnityEngine.Object.FindObjectsOfType<Transform>().Where(x => x.parent == null).ToList();
        foreach (string part in path.Trim('/').Split('/'))
        {
            int n = 0, b = part.LastIndexOf('[');
            string name = part;
            if (b > 0 && part.EndsWith("]") && int.TryParse(part.Substring(b + 1, part.Length - b - 2), out n))
                name = part.Substring(0, b);
            t = level.Where(x => x.name == name || Plain(x.name) == name)
                .OrderBy(x => x.gameObject.activeSelf ? 0 : 1).Skip(n).FirstOrDefault();
            if (t == null)
                throw new ArgumentException("no object " + path);
            level = t.Cast<Transform>().ToList();
        }
        return t.gameObject;
    }

    static string Dump(GameObject root)
    {
        var sb = new StringBuilder();
        if (root != null)
            Dump(root.transform, "", sb);
        else
            foreach (var t in UnityEngine.Object.FindObjectsOfType<Transform>().Where(x => x.parent == null))
                Dump(t, "", sb);
        return sb.ToString().TrimEnd('\n');
    }

    static string Num(float v) => Math.Round(v, 1).ToString(CultureInfo.InvariantCulture);

    static void Dump(Transform t, string indent, StringBuilder sb)
    {
        if (!t.gameObject.activeInHierarchy)
            return;
        sb.Append(indent).Append(Plain(t.name));
        if (t.localRotation != Quaternion.identity)
            sb.Append(" rot=").Append(Num(t.localEulerAngles.x)).Append(',').Append(Num(t.localEulerAngles.y)).Append(',').Append(Num(t.localEulerAngles.z));
        foreach (var c in t.GetComponents<Component>())
        {
            switch (c)
            {
                case Text x: sb.Append(" text=\"").Append(x.text).Append('"'); break;
                case InputField x: sb.Append(" input=\"").Append(x.text).Append('"'); break;
                case Toggle x: sb.Append(" toggle=").Append(x.isOn ? "on" : "off"); break;
                case Slider x: sb.Append(" slider=").Append(x.value.ToString(CultureInfo.InvariantCulture)); break;
                case Dropdown x: sb.Append(" dropdown=").Append(x.value).Append(x.options.Count > x.value && x.value >= 0 ? ":" + x.options[x.value].text : ""); break;
                case Image x when x.sprite != null:
                    sb.Append(" image=").Append(x.sprite.texture != null ? x.sprite.texture.width + "x" + x.sprite.texture.height : "sprite");
                    if (x.color != Color.white) sb.Append(" color=").Append(Num(x.color.r)).Append(',').Append(Num(x.color.g)).Append(',').Append(Num(x.color.b));
                    break;
                case RawImage x when x.texture != null: sb.Append(" rawimage=").Append(x.texture.width).Append('x').Append(x.texture.height); break;
                case Selectable x when !x.interactable: sb.Append(" disabled"); break;
                case SkinnedMeshRenderer x when x.sharedMesh != null:
                    for (int i = 0; i < x.sharedMesh.blendShapeCount; i++)
                        if (x.GetBlendShapeWeight(i) != 0) sb.Append(' ').Append(x.sharedMesh.GetBlendShapeName(i)).Append('=').Append(Num(x.GetBlendShapeWeight(i)));
                    break;
                case Live2D.Cubism.Core.CubismParameter x: sb.Append(" value=").Append(Num(x.Value)); break;
            }
        }
        sb.Append('\n');
        foreach (Transform c in t)
            Dump(c, indent + "  ", sb);
    }
}
