// Stand-in for the engine's player: runs the workshop scene at a fixed step and turns typed
// commands into aim, keys and mouse, as a person at the keyboard would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace UnityPlayer
{
    public sealed class Player
    {
        public Workshop Workshop { get; }
        private readonly TextWriter output;

        public Player(int seed, TextWriter output)
        {
            this.output = output;
            Workshop = Workshop.Load(seed);
            Scene.Run(0.1f);
        }

        public static int Main(string[] args)
        {
            int seed = 1;
            for (int i = 0; i + 1 < args.Length; i++)
                if (args[i] == "--seed") seed = int.Parse(args[i + 1], CultureInfo.InvariantCulture);
            var player = new Player(seed, Console.Out);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit") break;
                player.Run(line);
            }
            return 0;
        }

        /// <summary>Runs one command line; unknown commands and names are reported, not thrown.</summary>
        public void Run(string line)
        {
            string[] parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#")) return;
            string arg = parts.Length > 1 ? parts[1].Trim() : "";
            output.WriteLine("> " + line.Trim());
            try
            {
                switch (parts[0])
                {
                    case "look": Look(arg); break;
                    case "press": Press(arg, 0f); break;
                    case "hold":
                        string[] hold = arg.Split(' ');
                        Press(hold[0], float.Parse(hold[1], CultureInfo.InvariantCulture));
                        break;
                    case "rmb": InputState.Press(Mouse.current.rightButton); Frames(2); break;
                    case "lmb": InputState.Press(Mouse.current.leftButton); Frames(2); break;
                    case "wheel": InputState.Scroll(float.Parse(arg, CultureInfo.InvariantCulture)); Frames(2); break;
                    case "mouse":
                        string[] d = arg.Split(' ');
                        InputState.MoveMouse(new Vector2(float.Parse(d[0], CultureInfo.InvariantCulture), float.Parse(d[1], CultureInfo.InvariantCulture)));
                        Frames(2);
                        break;
                    case "wait": Scene.Run(float.Parse(arg, CultureInfo.InvariantCulture)); break;
                    case "hud": output.Write(Hud()); break;
                    case "click": Click(arg); break;
                    case "menu": Menu(arg); break;
                    case "list": output.WriteLine(string.Join(" ", Targets().Select(g => g.name).Distinct())); break;
                    case "set": Set(arg); break;
                    default: output.WriteLine("unknown command: " + parts[0]); break;
                }
            }
            catch (Exception e)
            {
                output.WriteLine($"cannot run {line.Trim()}: {e.Message}");
            }
        }

        private static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Scene.Tick();
        }

        private static void Press(string keyName, float seconds)
        {
            if (!Enum.TryParse(keyName, true, out Key key)) throw new ArgumentException("unknown key: " + keyName);
            InputState.Press(key, seconds);
            Scene.Run(Mathf.Max(seconds, Scene.FixedStep * 2f) + Scene.FixedStep);
        }

        private static IEnumerable<GameObject> Targets()
            => Scene.AllObjects().Where(g => g.activeInHierarchy && g.GetComponent<Collider>() != null && g.name != "Floor" && g.name != "Player");

        /// <summary>Steps in front of the named object and aims the camera at its centre.</summary>
        public void Look(string name)
        {
            GameObject target = Targets().FirstOrDefault(g => g.name == name)
                ?? Targets().FirstOrDefault(g => g.name.StartsWith(name, StringComparison.Ordinal));
            if (target == null)
            {
                output.WriteLine("nothing named " + name);
                return;
            }
            BoxCollider box = target.GetComponent<BoxCollider>();
            Vector3 aim = box != null ? target.transform.TransformPoint(box.center) : target.transform.position;
            Transform player = Workshop.Player.transform;
            player.position = new Vector3(aim.x, player.position.y, aim.z - Workshop.LookStandOff);
            player.rotation = Quaternion.identity;
            Transform camera = Camera.main.transform;
            Vector3 toAim = aim - camera.position;
            float pitch = -MathF.Atan2(toAim.y, new Vector2(toAim.x, toAim.z).magnitude) * Mathf.Rad2Deg;
            Workshop.Set(Workshop.Player.GetComponent<SimpleFirstPersonController>(), "cameraPitch", pitch);
            camera.localRotation = Quaternion.Euler(pitch, 0f, 0f);
            Frames(2);
        }

        public void Click(string label)
        {
            Button button = Object.FindObjectsByType<Button>(FindObjectsSortMode.None)
                .FirstOrDefault(b => b.name == label || b.GetComponentsInChildren<TMP_Text>().Any(t => t.text.Trim() == label || t.text.Trim().EndsWith(". " + label)));
            if (button == null) output.WriteLine("no button " + label);
            else button.Click();
            Frames(2);
        }

        /// <summary>Moves the named slider to a value, or picks the named dropdown's option, as a drag or a click does.</summary>
        public void Set(string arg)
        {
            string[] parts = arg.Split(' ');
            float value = float.Parse(parts[1], CultureInfo.InvariantCulture);
            Selectable control = Object.FindObjectsByType<Selectable>(FindObjectsSortMode.None).FirstOrDefault(s => s.name == parts[0] && s.isActiveAndEnabled);
            if (control is Slider slider) slider.value = value;
            else if (control is TMP_Dropdown dropdown) dropdown.value = (int)value;
            else output.WriteLine("no control " + parts[0]);
            Frames(2);
        }

        /// <summary>Runs an object's [ContextMenu] item, as the editor does.</summary>
        public void Menu(string arg)
        {
            foreach (GameObject go in Scene.AllObjects().Where(g => arg.StartsWith(g.name + " ", StringComparison.Ordinal)).OrderByDescending(g => g.name.Length))
            {
                string item = arg.Substring(go.name.Length + 1).Trim();
                foreach (MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>())
                    for (Type t = behaviour.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                        foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            if (m.GetCustomAttributes<ContextMenu>().Any(c => c.menuItem == item))
                            {
                                m.Invoke(behaviour, null);
                                Frames(2);
                                return;
                            }
            }
            output.WriteLine("no menu " + arg);
        }

        /// <summary>Every text now on screen, with the settings sliders.</summary>
        public string Hud()
        {
            var lines = new List<string>();
            foreach (TMP_Text text in Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.None))
                if (text.isActiveAndEnabled && !string.IsNullOrWhiteSpace(text.text))
                    lines.Add($"[{text.name}] {text.text.Replace("\n", " | ")}");
            foreach (Slider slider in Object.FindObjectsByType<Slider>(FindObjectsSortMode.None))
                if (slider.isActiveAndEnabled)
                    lines.Add($"[{slider.name}] {slider.value.ToString("0.00", CultureInfo.InvariantCulture)}");
            return string.Join("\n", lines) + "\n";
        }
    }
}
