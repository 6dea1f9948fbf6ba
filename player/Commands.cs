/*
 * The player's hands: each typed line is one command run between frames.
 *   click <path> [link]        raises the pointer click on the object (a Button's onClick), or on a
 *                              <link> of its text; on a world object with a collider, the pointer
 *                              goes over it and clicks (OnMouseEnter/Over/Down/Up/UpAsButton)
 *   drag <path> <path>         presses the first object, holds it for a long press, drags it onto
 *                              the second and lets go there (drop)
 *   call <Component>.<Method> [args]   calls the method a scene would have wired
 *   type <path> <text>         types the text into the input field at the path
 *   key <KeyCode> [seconds]    holds the key for one frame (or for the seconds given)
 *   scroll <y>                 turns the mouse wheel for one frame (up > 0)
 *   wait <seconds>             runs frames for that long
 *   show [path]                prints the texts of the active objects (the screen)
 *   quit
 * Paths are GameObject names from the root, '/'-separated; "name[2]" is the third of several so named,
 * "name*" any name that begins so (character__bob__*).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Player
{
    public class Commands
    {
        private readonly TextWriter m_Out;
        public Commands(TextWriter output) { m_Out = output; }

        public void Run(string line)
        {
            line = line?.Trim();
            if (string.IsNullOrEmpty(line) || line.StartsWith("#")) return;
            string verb = line.Split(' ')[0].ToLowerInvariant();
            string rest = line.Length > verb.Length ? line.Substring(verb.Length).Trim() : "";
            try
            {
                switch (verb)
                {
                    case "click": Click(rest); break;
                    case "drag": Drag(rest); break;
                    case "call": Call(rest); break;
                    case "type": Type(rest); break;
                    case "key": Key(rest); break;
                    case "scroll": Input.mouseScrollDelta = new Vector2(0, float.Parse(rest, CultureInfo.InvariantCulture)); UnityPlayer.Frame(); Input.mouseScrollDelta = Vector2.zero; break;
                    case "wait": UnityPlayer.Run(float.Parse(rest, CultureInfo.InvariantCulture)); break;
                    case "show": m_Out.WriteLine(Show(rest)); break;
                    case "quit": Application.Quit(); break;
                    default: m_Out.WriteLine("? unknown command: " + verb); break;
                }
            }
            catch (Exception e) { m_Out.WriteLine("? " + verb + ": " + (e.InnerException ?? e).Message); }
        }

        /// <summary>The active object at a '/'-separated path of names from a scene root.</summary>
        public static GameObject Find(string path)
        {
            var parts = path.Trim('/').Split('/');
            var roots = Enumerable.Range(0, SceneManager.sceneCount).SelectMany(i => SceneManager.GetSceneAt(i).GetRootGameObjects())
                .Where(r => r.activeInHierarchy).Concat(DontDestroyRoots()).Distinct();
            foreach (var root in Nth(roots, parts[0]))
            {
                var t = Descend(root.transform, parts.Skip(1));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            throw new ArgumentException("no active object at " + path);
        }

        /// <summary>The objects of that name; "name*" is any name that begins so, "name[2]" keeps only the third of them.</summary>
        private static IEnumerable<GameObject> Nth(IEnumerable<GameObject> objects, string name)
        {
            var m = Regex.Match(name, @"^(.*?)(\*?)(?:\[(\d+)\])?$");
            string start = m.Groups[1].Value;
            var named = objects.Where(o => m.Groups[2].Length > 0 ? o.name.StartsWith(start, StringComparison.Ordinal) : o.name == start);
            return m.Groups[3].Success ? named.Skip(int.Parse(m.Groups[3].Value)).Take(1) : named;
        }

        /// <summary>Walks the names below t (see Nth).</summary>
        private static Transform Descend(Transform t, IEnumerable<string> names)
        {
            foreach (var name in names)
            {
                t = name.EndsWith("]") || name.EndsWith("*") ? Nth(t.Cast<Transform>().Select(c => c.gameObject), name).FirstOrDefault()?.transform : t.Find(name);
                if (t == null) return null;
            }
            return t;
        }

        private static IEnumerable<GameObject> DontDestroyRoots()
            => UnityEngine.Object.FindObjectsByType<Transform>().Where(t => t.parent == null).Select(t => t.gameObject);

        private void Click(string args)
        {
            var parts = args.Split(new[] { ' ' }, 2);
            var go = Find(parts[0]);
            var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
            if (parts.Length > 1)
            {
                var text = go.GetComponentsInChildren<TMP_Text>().FirstOrDefault() ?? throw new ArgumentException("no text at " + parts[0]);
                var info = text.textInfo;
                var link = info.linkInfo.FirstOrDefault(l => l.GetLinkID() == parts[1]);
                if (link.GetLinkID() != parts[1]) throw new ArgumentException("no link " + parts[1]);
                var ch = info.characterInfo[link.linkTextfirstCharacterIndex];
                data.position = text.transform.TransformPoint((ch.bottomLeft + ch.topRight) / 2f);
                Input.mousePosition = data.position;
            }
            ExecuteEvents.Execute(go, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(go, data, ExecuteEvents.pointerUpHandler);
            if (!ExecuteEvents.Execute(go, data, ExecuteEvents.pointerClickHandler) && !ClickInWorld(go))
                throw new ArgumentException("nothing to click at " + parts[0]);
            UnityPlayer.Frame();
        }

        /// <summary>A world object with a collider: the pointer goes over it and clicks, as Unity's OnMouse messages tell it.</summary>
        private static bool ClickInWorld(GameObject go)
        {
            if (go.GetComponents<Collider2D>().Length == 0 && go.GetComponents<Collider>().Length == 0) return false;
            if (Camera.main != null) Input.mousePosition = Camera.main.WorldToScreenPoint(go.transform.position);
            foreach (var message in new[] { "OnMouseEnter", "OnMouseOver", "OnMouseDown", "OnMouseUp", "OnMouseUpAsButton" })
                go.SendMessage(message);
            return true;
        }

        /// <summary>The event system's press, long hold, drag and release over another object.</summary>
        private void Drag(string args)
        {
            var parts = args.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            GameObject from = Find(parts[0]), to = Find(parts[1]);
            var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, position = from.transform.position };
            var press = ExecuteEvents.ExecuteHierarchy(from, data, ExecuteEvents.pointerDownHandler);
            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(from) ?? throw new ArgumentException("nothing to drag at " + parts[0]);
            ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
            UnityPlayer.Run(0.5f);
            ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
            data.position = to.transform.position;
            ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
            UnityPlayer.Frame();
            ExecuteEvents.Execute(press, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.ExecuteHierarchy(to, data, ExecuteEvents.dropHandler);
            ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
            UnityPlayer.Frame();
        }

        private void Call(string args)
        {
            var parts = args.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            int dot = parts[0].LastIndexOf('.');
            string typeName = parts[0].Substring(0, dot), method = parts[0].Substring(dot + 1);
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null)
                ?? throw new ArgumentException("no type " + typeName);
            var m = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                .Where(x => x.Name == method && x.GetParameters().Count(p => !p.HasDefaultValue) <= parts.Length - 1 && x.GetParameters().Length >= parts.Length - 1)
                .OrderBy(x => x.GetParameters().Length).FirstOrDefault() ?? throw new ArgumentException("no method " + parts[0]);
            object target = null;
            if (!m.IsStatic)
                target = UnityEngine.Object.FindObjectsByType(type, FindObjectsSortMode.None).FirstOrDefault() ?? throw new ArgumentException("no active " + typeName);
            var ps = m.GetParameters();
            var values = ps.Select((p, i) => i + 1 < parts.Length ? Convert(parts[i + 1], p.ParameterType) : p.DefaultValue).ToArray();
            var result = m.Invoke(target, values);
            if (result is System.Collections.IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            else if (m.ReturnType != typeof(void)) m_Out.WriteLine("= " + result);
            UnityPlayer.Frame();
        }

        private static object Convert(string s, System.Type t)
        {
            if (t == typeof(string)) return s;
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t == typeof(GameObject)) return Find(s);
            return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }

        private static void Key(string args)
        {
            var parts = args.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var key = (KeyCode)Enum.Parse(typeof(KeyCode), parts[0], true);
            if (parts.Length == 1) { Input.Press(key); UnityPlayer.Frame(); return; }
            float seconds = float.Parse(parts[1], CultureInfo.InvariantCulture);
            Input.Hold(key, seconds);
            UnityPlayer.Run(seconds + 0.05f);
        }

        private void Type(string args)
        {
            var parts = args.Split(new[] { ' ' }, 2);
            var go = Find(parts[0]);
            string text = parts.Length > 1 ? parts[1] : "";
            var tmp = go.GetComponentsInChildren<TMP_InputField>().FirstOrDefault();
            var legacy = go.GetComponentsInChildren<InputField>().FirstOrDefault();
            if (tmp != null) { tmp.ActivateInputField(); tmp.text = text; }
            else if (legacy != null) { legacy.ActivateInputField(); legacy.text = text; }
            else throw new ArgumentException("no input field at " + parts[0]);
            UnityPlayer.Frame();
        }

        /// <summary>The texts of the active, visible objects under the path (or of every scene).</summary>
        public static string Show(string path)
        {
            var roots = string.IsNullOrEmpty(path)
                ? Enumerable.Range(0, SceneManager.sceneCount).SelectMany(i => SceneManager.GetSceneAt(i).GetRootGameObjects()).Concat(DontDestroyRoots()).Distinct()
                : new[] { Find(path) };
            var lines = new List<string>();
            foreach (var root in roots) Collect(root.transform, root.name, lines);
            return string.Join(Environment.NewLine, lines);
        }

        private static void Collect(Transform t, string path, List<string> lines)
        {
            if (!t.gameObject.activeInHierarchy) return;
            // GetComponents, not GetComponent: reading the screen must not add blanks to placeholders.
            var group = t.GetComponents<CanvasGroup>().FirstOrDefault();
            if (group != null && group.enabled && group.alpha <= 0f) return;
            var canvas = t.GetComponents<Canvas>().FirstOrDefault();
            if (canvas != null && !canvas.enabled) return;
            string text = t.GetComponents<TMP_InputField>().FirstOrDefault()?.text ?? t.GetComponents<InputField>().FirstOrDefault()?.text
                ?? (t.GetComponents<TMP_Text>().FirstOrDefault() is TMP_Text tt && tt.enabled ? tt.GetParsedText() : null)
                ?? (t.GetComponents<Text>().FirstOrDefault() is Text lt && lt.enabled ? lt.text : null);
            if (!string.IsNullOrWhiteSpace(text)) lines.Add(path + ": " + text.Trim());
            foreach (Transform c in t) Collect(c, path + "/" + c.name, lines);
        }
    }
}
