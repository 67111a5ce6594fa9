// The user's side of the start: commands read from standard input, carried out on the main thread between frames.
//   list                 what is on screen: active buttons, toggles, input fields and texts, by name (NAME#2 for the
//                        second object of a name, and so on; every command takes that form)
//   click NAME           a click on the named object (pointer down, up, click)
//   type NAME TEXT       types TEXT into the named input field and leaves it, or sets the named slider to the number TEXT
//   choose NAME OPTION   picks the option of that text in the named dropdown
//   scroll NAME          scrolls the named scroll view to its end
//   drag X Y X2 Y2 [right|middle]   a mouse drag between two screen points (the 3D player's camera and parts)
//   quit                 ends the program
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    public sealed class UserInput
    {
        readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        public bool quit;

        public UserInput()
        {
            new Thread(() => { string line; while ((line = System.Console.ReadLine()) != null) lines.Add(line); lines.Add("quit"); }) { IsBackground = true }.Start();
        }

        public void Poll()
        {
            while (lines.TryTake(out string line)) Run(line.Trim());
        }

        public void Run(string line)
        {
            string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            switch (words[0])
            {
                case "list": foreach (string item in List()) System.Console.WriteLine(item); break;
                case "click" when words.Length > 1: Click(Find(string.Join(" ", words.Skip(1)))); break;
                case "type" when words.Length > 1: Type(Find(words[1]), words.Length > 2 ? words[2] : ""); break;
                case "choose" when words.Length > 2: Choose(Find(words[1]), words[2]); break;
                case "scroll" when words.Length > 1: Scroll(Find(words[1])); break;
                case "drag" when line.Split(' ', StringSplitOptions.RemoveEmptyEntries) is string[] d && d.Length > 4:
                    Drag(new Vector3(float.Parse(d[1]), float.Parse(d[2])), new Vector3(float.Parse(d[3]), float.Parse(d[4])), KeyCode.Mouse0 + Array.IndexOf(new[] { "right", "middle" }, d.ElementAtOrDefault(5)) + 1);
                    break;
                case "quit": quit = true; break;
                default: System.Console.WriteLine("commands: list | click NAME | type NAME TEXT | choose NAME OPTION | scroll NAME | drag X Y X2 Y2 [right|middle] | quit"); break;
            }
        }

        /// <summary>The first active object of that name, or with NAME#N the Nth of them in the order `list` shows.</summary>
        public static GameObject Find(string name)
        {
            int hash = name.LastIndexOf('#'), nth = hash > 0 && int.TryParse(name[(hash + 1)..], out int n) && n > 0 ? n : 0;
            GameObject found = Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.name == (nth > 0 ? name[..hash] : name)).ElementAtOrDefault(Math.Max(nth, 1) - 1);
            if (found == null) System.Console.WriteLine($"nothing named '{name}' is on screen");
            return found;
        }

        public static void Click(GameObject target)
        {
            if (target == null) return;
            var pointer = new PointerEventData(EventSystem.current);
            EventSystem.current?.SetSelectedGameObject(target);
            ExecuteEvents.Execute(target, pointer, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(target, pointer, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(target, pointer, ExecuteEvents.pointerClickHandler);
        }

        public static void Type(GameObject target, string text)
        {
            if (target == null) return;
            EventSystem.current?.SetSelectedGameObject(target);
            if (target.GetComponent<TMP_InputField>() is TMP_InputField tmp) tmp.text = text;
            else if (target.GetComponent<InputField>() is InputField field) field.text = text;
            else if (target.GetComponent<Slider>() is Slider slider && float.TryParse(text, out float value)) slider.value = value;
            else { System.Console.WriteLine($"'{target.name}' is not an input field or a slider set to a number"); return; }
            EventSystem.current?.SetSelectedGameObject(null);
        }

        public static void Choose(GameObject target, string option)
        {
            if (target?.GetComponent<TMP_Dropdown>() is not TMP_Dropdown dropdown) return;
            int index = dropdown.options.FindIndex(o => o.text == option);
            if (index < 0) System.Console.WriteLine($"'{target.name}' has no option '{option}'");
            else dropdown.value = index;
        }

        public static void Scroll(GameObject target)
        {
            if (target?.GetComponent<ScrollRect>() is ScrollRect view) view.verticalNormalizedPosition = 0f;
        }

        /// <summary>Presses the mouse button at one screen point, moves to the other over a few frames and releases it.</summary>
        public static void Drag(Vector3 from, Vector3 to, KeyCode button = KeyCode.Mouse0)
        {
            Input.mousePosition = from;
            Input.SetKey(button, true);
            for (int i = 0; i <= 4; i++)
            {
                Input.mousePosition = Vector3.Lerp(from, to, i / 4f);
                EngineLoop.Frame();
            }
            Input.SetKey(button, false);
            EngineLoop.Frame();
        }

        /// <summary>What is on screen, one line each; the second and later objects of a name are NAME#2, NAME#3...</summary>
        public static IEnumerable<string> List()
        {
            var seen = new Dictionary<string, int>();
            foreach (Transform t in Object.FindObjectsOfType<Transform>())
            {
                GameObject g = t.gameObject;
                int nth = seen[g.name] = seen.GetValueOrDefault(g.name) + 1;
                string what = g.GetComponent<TMP_InputField>() is TMP_InputField tf ? $"input  '{tf.text}'"
                    : g.GetComponent<InputField>() is InputField f ? $"input  '{f.text}'"
                    : g.GetComponent<Toggle>() is Toggle tg ? $"toggle {(tg.isOn ? "on" : "off")}"
                    : g.GetComponent<TMP_Dropdown>() is TMP_Dropdown d ? $"choice {string.Join(" | ", d.options.Select(o => o.text))}"
                    : g.GetComponent<ScrollRect>() is ScrollRect ? "scroll view"
                    : g.GetComponent<Slider>() is Slider sl ? $"slider {sl.value}"
                    : g.GetComponent<Button>() is Button b ? (b.interactable ? "button" : "button (disabled)")
                    : g.GetComponent<TMP_Text>() is TMP_Text tx && !string.IsNullOrWhiteSpace(tx.text) && g.GetComponentInParent<TMP_InputField>() == null ? $"text   {tx.text}"
                    : g.GetComponent<Text>() is Text lt && !string.IsNullOrWhiteSpace(lt.text) ? $"text   {lt.text}"
                    : null;
                if (what != null) yield return $"{(nth > 1 ? $"{g.name}#{nth}" : g.name),-28} {what}";
            }
        }
    }
}
