/*
 * The player's hands: each typed line is one command run between frames.
 *   click <path> [link]        raises the pointer click on the object (a Button's onClick), or on a
 *                              <link> of its text; on a world object with a collider, the pointer
 *                              goes over it and clicks (OnMouseEnter/Over/Down/Up/UpAsButton)
 *   call <Component>.<Method> [args]   calls the method a scene would have wired
 *   type <path> <text>         types the text into the input field at the path
 *   drag <path> <path>         presses on the first object long enough to drag it, and drops it on
 *                              the second
 *   key <KeyCode>              holds the key for one frame
 *   wait <seconds>             runs frames for that long
 *   show [path]                prints the texts of the active objects (the screen)
 *   quit
 * Paths are GameObject names from the root, '/'-separated; "Name#2" is the second child so named.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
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
                    case "call": Call(rest); break;
                    case "type": Type(rest); break;
                    case "drag": Drag(rest); break;
                    case "key": Input.Press((KeyCode)Enum.Parse(typeof(KeyCode), rest, true)); UnityPlayer.Frame(); break;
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
            for (int i = 0; i < SceneManager.sceneCount; i++)
                foreach (var root in SceneManager.GetSceneAt(i).GetRootGameObjects())
                {
                    if (root.name != parts[0] || !root.activeInHierarchy) continue;
                    var t = Descend(root.transform, parts.Skip(1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
            foreach (var root in DontDestroyRoots())
                if (root.name == parts[0])
                {
                    var t = Descend(root.transform, parts.Skip(1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
            throw new ArgumentException("no active object at " + path);
        }

        private static Transform Descend(Transform t, IEnumerable<string> names)
        {
            foreach (var name in names)
            {
                int hash = name.LastIndexOf('#');
                if (t == null) return null;
                t = hash < 0 ? t.Find(name)
                    : t.Cast<Transform>().Where(c => c.name == name.Substring(0, hash)).ElementAtOrDefault(int.Parse(name.Substring(hash + 1)) - 1);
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

        /// <summary>A long press on the source, a drag onto the target, and the release there, in the event system's order.</summary>
        private void Drag(string args)
        {
            var parts = args.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var from = Find(parts[0]);
            var to = Find(parts[1]);
            var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, pointerDrag = from };
            ExecuteEvents.Execute(from, data, ExecuteEvents.pointerDownHandler);
            UnityPlayer.Run(0.5f);
            ExecuteEvents.Execute(from, data, ExecuteEvents.initializePotentialDrag);
            ExecuteEvents.Execute(from, data, ExecuteEvents.beginDragHandler);
            ExecuteEvents.Execute(from, data, ExecuteEvents.dragHandler);
            ExecuteEvents.Execute(from, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(to, data, ExecuteEvents.dropHandler);
            ExecuteEvents.Execute(from, data, ExecuteEvents.endDragHandler);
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
