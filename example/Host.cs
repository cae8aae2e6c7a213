using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Plays the engine's part: registers the build list, loads a scene, and runs typed commands.
    /// </summary>
    public static class Host
    {
        /// <summary>Starts the program afresh at a scene (default: the first of the build list).</summary>
        public static void Start(string scene = null)
        {
            Engine.Reset();
            Scenes.Register();
            Engine.LoadScene(scene ?? Engine.BuildList[0]);
        }

        /// <summary>Runs one command line; what it prints goes to the console.</summary>
        public static void Execute(string line)
        {
            int hash = line.IndexOf('#');
            if (hash >= 0) line = line.Substring(0, hash);
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            string verb = words[0].ToLowerInvariant();
            string arg = words.Length > 1 ? words[1] : null;
            switch (verb)
            {
                case "press": Engine.SetKey(Key(arg), true); break;
                case "release": Engine.SetKey(Key(arg), false); break;
                case "tap":
                    Engine.SetKey(Key(arg), true);
                    Engine.Frame();
                    Engine.SetKey(Key(arg), false);
                    Engine.Frame();
                    break;
                case "wait": Engine.Run(Number(arg)); break;
                case "click": PointerEvents.Send(Target(arg), PointerAction.Click, Vector2.zero); break;
                case "down": PointerEvents.Send(Target(arg), PointerAction.Down, Vector2.zero); break;
                case "up": PointerEvents.Send(Target(arg), PointerAction.Up, Vector2.zero); break;
                case "hover": PointerEvents.Send(Target(arg), PointerAction.Hover, Vector2.zero); break;
                case "drag": PointerEvents.Send(Target(arg), PointerAction.Drag, new Vector2(Number(words[2]), Number(words[3]))); break;
                case "send": Send(arg, words[2], words.Length > 3 ? string.Join(" ", words.Skip(3)) : null); break;
                case "show": Console.Write(Show()); break;
                case "scene": Engine.LoadScene(arg); break;
                case "quit": Application.Quit(); break;
                default: throw new ArgumentException("unknown command: " + verb);
            }
        }

        private static KeyCode Key(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);

        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        private static GameObject Target(string name) => GameObject.Find(name) ?? throw new ArgumentException("no active object " + name);

        /// <summary>
        /// Calls a public method on the object's scripts, as a wired UI event or a context-menu entry does,
        /// or on a static class of the game's scripts when no active object has that name; prints what it returns.
        /// </summary>
        private static void Send(string name, string method, string arg)
        {
            GameObject target = GameObject.Find(name);
            Type type = target == null ? typeof(PlayerColorManager).Assembly.GetType(name) : null;
            if (target == null && type == null) throw new ArgumentException("no active object or script class " + name);
            object[] owners = target != null ? target.GetComponents<MonoBehaviour>() : new object[] { null };
            int calls = 0;
            foreach (object b in owners)
            {
                BindingFlags flags = BindingFlags.Public | (b == null ? BindingFlags.Static : BindingFlags.Instance);
                foreach (MethodInfo m in (type ?? b.GetType()).GetMethods(flags))
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if (m.Name != method || ps.Length != (arg == null ? 0 : 1)) continue;
                    object[] args = arg == null ? null : new[] { Argument(arg, ps[0].ParameterType) };
                    object result = null;
                    Engine.Guard(() => result = m.Invoke(b, args));
                    if (m.ReturnType != typeof(void)) Console.WriteLine(result);
                    calls++;
                    break;
                }
            }
            if (calls == 0) throw new ArgumentException(name + " has no public " + method);
        }

        /// <summary>A typed argument: a number, a word, or a Vector2 written X,Y.</summary>
        private static object Argument(string text, Type type)
        {
            try
            {
                if (type != typeof(Vector2)) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                string[] xy = text.Split(',');
                return new Vector2(Number(xy[0]), Number(xy[1]));
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is IndexOutOfRangeException)
            {
                throw new ArgumentException("not a " + type.Name + ": " + text);
            }
        }

        /// <summary>Each active object of the loaded scenes with its position and what it shows.</summary>
        public static string Show()
        {
            var text = new StringBuilder();
            foreach (GameObject go in Engine.SceneObjects.Where(o => o.transform.parent == null))
                Describe(go, "", text);
            return text.ToString();
        }

        private static void Describe(GameObject go, string path, StringBuilder text)
        {
            if (!go.activeInHierarchy) return;
            path = path + go.name;
            Vector3 p = go.transform.position;
            text.Append(path).Append(string.Format(CultureInfo.InvariantCulture, " ({0:F2}, {1:F2})", p.x, p.y));
            float rot = go.transform.localEulerAngles.z;
            if (Math.Abs(rot) > 0.01f) text.Append(string.Format(CultureInfo.InvariantCulture, " rot={0:F0}", rot));
            foreach (Component c in go.GetComponents<Component>())
            {
                switch (c)
                {
                    case TMP_Text t: text.Append(" text=\"").Append(t.text.Replace("\n", "\\n")).Append("\" color=").Append(t.color); break;
                    case Text t: text.Append(" text=\"").Append(t.text).Append('"'); break;
                    case TMP_InputField f: text.Append(" field=\"").Append(f.text).Append('"'); break;
                    case InputField f: text.Append(" field=\"").Append(f.text).Append('"'); break;
                    case Slider s: text.Append(string.Format(CultureInfo.InvariantCulture, " value={0:F1}", s.value)); break;
                    case SpriteRenderer r: text.Append(" sprite=").Append(r.sprite != null ? r.sprite.name : "none").Append(" color=").Append(r.color).Append(" order=").Append(r.sortingOrder); break;
                    case Image i:
                        text.Append(" color=").Append(i.color);
                        if (i.sprite != null) text.Append(" sprite=").Append(i.sprite.name);
                        if (!i.enabled) text.Append(" (disabled)");
                        break;
                    case Selectable s when s.colors.normalColor != Color.white: text.Append(" tint=").Append(s.colors.normalColor); break;
                    case CanvasGroup g: text.Append(string.Format(CultureInfo.InvariantCulture, " alpha={0:F2}", g.alpha)); break;
                }
            }
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == go) text.Append(" [selected]");
            text.AppendLine();
            foreach (Transform child in go.transform)
                Describe(child.gameObject, path + "/", text);
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            Host.Start(args.Length > 0 ? args[0] : null);
            string line;
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
            {
                try
                {
                    Host.Execute(line);
                }
                catch (ArgumentException e)
                {
                    Console.WriteLine("? " + e.Message);
                }
            }
            if (Engine.QuitRequested) Console.WriteLine("(application quit)");
            return 0;
        }
    }
}
