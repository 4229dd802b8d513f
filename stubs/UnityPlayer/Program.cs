// Stand-in for the Unity player: loads a scene file, runs frames, prints the log, watched values and the scene's objects.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace UnityPlayer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: UnityPlayer SCENE.json [--frames N] [--dt SECONDS] [--data DIR] [--watch Object/Component.member]...");
                return 2;
            }
            int frames = 300;
            var watches = new List<string>();
            for (int i = 1; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--frames":
                        frames = int.Parse(args[++i]);
                        break;
                    case "--dt":
                        Time.FrameStep = float.Parse(args[++i]);
                        break;
                    case "--data":
                        Application.DataFolder = System.IO.Path.GetFullPath(args[++i]);
                        break;
                    case "--watch":
                        watches.Add(args[++i]);
                        break;
                    default:
                        Console.Error.WriteLine("unknown option " + args[i]);
                        return 2;
                }
            }
            Assembly.Load("Assembly-CSharp");
            Assembly.Load("Assembly-CSharp-firstpass");
            SceneLoader.Start(args[0]);
            // Runs a fixed number of frames (300 unless --frames is given) or stops early when a
            // quit is requested, unlike the Unity player, which runs until it quits.
            for (int frame = 0; frame < frames && !Engine.QuitRequested; frame++)
            {
                Engine.Step();
            }
            Console.WriteLine("-- after " + Time.frameCount + " frames (" + Time.time.ToString("0.###") + " s)");
            foreach (string watch in watches)
            {
                Console.WriteLine("watch " + watch + " = " + Watch(watch));
            }
            foreach (GameObject root in Engine.LiveRoots())
            {
                Print(root.transform, 0);
            }
            Engine.Quit();
            return 0;
        }

        static string Watch(string path)
        {
            int dot = path.LastIndexOf('.');
            int slash = dot < 0 ? -1 : path.LastIndexOf('/', dot);
            if (dot < 0 || slash < 0)
            {
                return "(expected Object/Component.member)";
            }
            GameObject go = Engine.LiveObjects().FirstOrDefault(g => g.name == path.Substring(0, slash)) ?? GameObject.Find(path.Substring(0, slash));
            Type type = Engine.FindType(path.Substring(slash + 1, dot - slash - 1));
            object target = go == null || type == null ? null : (type == typeof(GameObject) ? go : (object)go.GetComponent(type));
            if (target == null)
            {
                return "(not found)";
            }
            string member = path.Substring(dot + 1);
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                FieldInfo field = t.GetField(member, flags);
                if (field != null)
                {
                    return Format(field.GetValue(target));
                }
                PropertyInfo property = t.GetProperty(member, flags);
                if (property != null)
                {
                    return Format(property.GetValue(target));
                }
            }
            return "(no member " + member + ")";
        }

        static string Format(object value)
        {
            return value == null ? "null" : value.ToString();
        }

        static void Print(Transform t, int depth)
        {
            Console.WriteLine(new string(' ', depth * 2) + t.name + " active=" + t.gameObject.activeInHierarchy + " position=" + t.position);
            foreach (Transform child in t.children)
            {
                Print(child, depth + 1);
            }
        }
    }
}
