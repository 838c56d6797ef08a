// Host program: the user's actions on the running game (click, type, toggle, slide, choose, press, release, drag, wait, screen, quit).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Parses one text command into an action on the live scene, finds its target by hierarchy path
    /// and advances frames through Player; the input actions end with exactly one Player.Frame,
    /// while "screen", "wait" and "quit" return early.
    /// </summary>
    public static class Host
    {
        // When set (the start command), "wait" lets the same real time pass, so the servers' answers come in.
        public static bool realTime;

        // Does one action, then runs a frame; returns what the action prints (the screen for "screen").
        public static string Do(string line)
        {
            // Sets the player's context as current before anything runs, so code that awaits
            // during this call posts its continuations to that context.
            System.Threading.SynchronizationContext.SetSynchronizationContext(Player.mainThreadContext);
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return "";
            // The command word is split off first, then the rest splits once more: "type
            // Login/Email a b" gives args[0] "Login/Email" and value "a b", with spaces kept in
            // the value.
            string rest = words.Length > 1 ? words[1] : "";
            string[] args = rest.Split(' ', 2);
            string value = args.Length > 1 ? args[1] : "";
            switch (words[0])
            {
                case "screen":
                    return Screen();
                case "wait":
                    if (!realTime)
                    {
                        Player.Run(Number(rest));
                        return "";
                    }
                    // The same frames as Player.Run, each once its real time has come.
                    DateTime begin = DateTime.UtcNow;
                    // Frame n is the one that starts at (n-1) frame times. With a frame time of
                    // 0.02, "wait 0.05" runs three frames, at 0, 0.02 and 0.04. The 1e-6 keeps
                    // rounding from adding a frame at exact multiples: "wait 0.04" runs two.
                    for (int n = 1; (n - 1) * Player.frameTime < Number(rest) - 1e-6; n++)
                    {
                        Player.Frame();
                        // A slow frame leaves due negative, so there is no sleep and the next
                        // frames catch up to the schedule.
                        TimeSpan due = begin.AddSeconds(n * Player.frameTime) - DateTime.UtcNow;
                        if (due > TimeSpan.Zero)
                            System.Threading.Thread.Sleep(due);
                    }
                    return "";
                case "quit":
                    Application.Quit();
                    return "";
                case "click":
                    // Only handlers on the found object itself get the click, through a fresh
                    // event that carries no position.
                    foreach (IPointerClickHandler handler in Find(rest).GetComponents<IPointerClickHandler>())
                        handler.OnPointerClick(new PointerEventData(EventSystem.current));
                    break;
                case "type":
                    // "\n" at the end is the Enter key.
                    Find(args[0]).GetComponent<TMP_InputField>().text = value.Replace("\\n", "\n");
                    break;
                case "toggle":
                    // Any value other than "on" switches the toggle off.
                    Find(args[0]).GetComponent<Toggle>().isOn = value == "on";
                    break;
                case "slide":
                    Find(args[0]).GetComponent<Slider>().value = Number(value);
                    break;
                case "choose":
                    Find(args[0]).GetComponent<TMP_Dropdown>().value = int.Parse(value);
                    break;
                case "press":
                    // "x,y" sets a two-axis control, a single number sets one axis, and no value
                    // presses fully (1).
                    if (value.Contains(','))
                    {
                        string[] xy = value.Split(',');
                        InputSystem.Set(args[0], new Vector2(Number(xy[0]), Number(xy[1])));
                    }
                    else
                        InputSystem.Set(args[0], value == "" ? 1f : Number(value));
                    break;
                case "release":
                    InputSystem.Set(args[0], 0f);
                    break;
                case "drag":
                    Drag(Find(args[0]), Find(value));
                    break;
                default:
                    // An unknown action throws before any frame runs; Program prints it as an
                    // error line.
                    throw new ArgumentException("Unknown action: " + words[0]);
            }
            // One frame after the action lets its effects show before the next command or
            // "screen".
            Player.Frame();
            return "";
        }

        // Every visible text with its path, one a line, in the order of the hierarchy.
        public static string Screen()
        {
            // By default FindObjectsOfType skips inactive objects, so closed panels drop out.
            // Newlines are escaped so that each text stays on one line.
            var lines = UnityEngine.Object.FindObjectsOfType<TMP_Text>()
                .Where(t => t.enabled && !string.IsNullOrEmpty(t.text))
                .OrderBy(t => Key(t.transform), StringComparer.Ordinal)
                .Select(t => Path(t.transform) + ": " + t.text.Replace("\n", "\\n"));
            return string.Concat(lines.Select(l => l + "\n"));
        }

        // Object names from a scene root; list rows (clones under a list) by their index.
        static string Path(Transform t)
        {
            var parts = new List<string>();
            for (; t != null; t = t.parent)
                parts.Insert(0, t.parent != null && t.name.EndsWith("(Clone)") ? t.GetSiblingIndex().ToString() : t.name);
            return string.Join("/", parts);
        }

        /// <summary>
        /// Zero-padded sibling indices, from the root down, make ordinal order match hierarchy
        /// order. For example, "00001.00003." sorts before "00001.00012.", whereas unpadded "12"
        /// would sort before "3".
        /// </summary>
        static string Key(Transform t)
        {
            string key = "";
            for (; t != null; t = t.parent)
                key = t.GetSiblingIndex().ToString("D5") + "." + key;
            return key;
        }

        static GameObject Find(string path)
        {
            string[] parts = path.Split('/');
            // The first segment names a root. Later segments are either a child index, as Path
            // prints list rows, or the name of an active child.
            Transform t = UnityEngine.Object.FindObjectsOfType<Transform>().FirstOrDefault(r => r.parent == null && r.name == parts[0]);
            foreach (string part in parts.Skip(1))
            {
                if (t == null)
                    break;
                t = int.TryParse(part, out int i)
                    ? (i < t.childCount ? t.GetChild(i) : null)
                    : t.Cast<Transform>().FirstOrDefault(c => c.name == part && c.gameObject.activeInHierarchy);
            }
            // A missing segment ends the walk with t null, so this one error covers both absent
            // and hidden targets.
            if (t == null || !t.gameObject.activeInHierarchy)
                throw new ArgumentException("Nothing visible at " + path);
            return t.gameObject;
        }

        // The event system's pointer: it enters PATH and presses, moves over what lies between (the rows of one list)
        // onto TOPATH and lets go.
        static void Drag(GameObject from, GameObject to)
        {
            var pointer = new PointerEventData(EventSystem.current);
            Enter(from, pointer);
            Player.Frame();
            var drag = from.GetComponentInParent<IBeginDragHandler>();
            drag?.OnBeginDrag(pointer);
            Transform row = (drag as Component)?.transform, target = to.GetComponentInParent<IPointerEnterHandler>() is Component c ? c.transform : to.transform;
            // For rows of one list, each sibling from the dragged row toward the target is entered
            // in turn: from index 1 to 4 this enters 2, 3 and 4, and from 4 to 1 it enters 3, 2
            // and 1.
            if (row != null && target.parent == row.parent)
                for (int i = row.GetSiblingIndex(), end = target.GetSiblingIndex(); i != end;)
                    Enter(row.parent.GetChild(i += Math.Sign(end - i)).gameObject, pointer);
            else
                Enter(to, pointer);
            (drag as IEndDragHandler)?.OnEndDrag(pointer);
        }

        /// <summary>
        /// Sends pointer-enter to the object and then to every ancestor, nearest first.
        /// </summary>
        static void Enter(GameObject go, PointerEventData pointer)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
                foreach (IPointerEnterHandler handler in t.GetComponents<IPointerEnterHandler>())
                    handler.OnPointerEnter(pointer);
        }

        /// <summary>
        /// Invariant culture makes "0.5" parse the same under any system locale.
        /// </summary>
        static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    }
}
