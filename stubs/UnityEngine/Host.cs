// Stand-in for the Unity engine (UnityEngine), not Unity itself: the host's side of it, a name of the stand-in's own.
// It runs frames as Unity's player loop does, feeds the mouse and keys, clicks UI buttons and draws the screen as text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly HashSet<string> keys = new HashSet<string>();
        internal static bool pressed, released, held;
        internal static long frames;
        private static readonly List<Coroutine> routines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static GameObject downObject, overObject;
        private static int holding;

        internal static double now => frames / 60.0;

        /// <summary>
        /// Set by Application.Quit: the host's loop ends.
        /// </summary>
        public static bool quit;

        /// <summary>
        /// Runs one frame: pending Starts, the mouse messages, Update, then coroutine steps.
        /// </summary>
        public static void frame()
        {
            frames++;
            objects.RemoveAll(g => g.destroyed);
            foreach (var b in all<MonoBehaviour>().ToList())
            {
                if (live(b) && b.awoken && !b.started)
                {
                    b.started = true;
                    call(b, "Start");
                }
            }
            mouse();
            foreach (var b in all<MonoBehaviour>().ToList())
            {
                if (live(b) && b.started)
                {
                    call(b, "Update");
                }
            }
            foreach (var c in routines.ToList())
            {
                if (!c.stopped && c.frame < frames && now >= c.wakeAt - 1e-6)
                {
                    step(c);
                }
            }
            routines.RemoveAll(c => c.stopped);
            keys.Clear();
            pressed = released = false;
        }

        public static void run(float seconds)
        {
            for (int i = Math.Max(1, Mathf.RoundToInt(seconds * 60f)); i > 0; i--)
            {
                frame();
            }
        }

        public static void mouse(float x, float y) => Input.mousePosition = new Vector3(x, y, 0f);

        /// <summary>
        /// Presses or releases the mouse button; the next frame sends the messages.
        /// </summary>
        public static void button(bool down)
        {
            pressed = down && !held;
            released = !down && held;
            held = down;
        }

        /// <summary>
        /// Holds a key down for the next frame; a name that is no KeyCode still counts for Input.anyKeyDown.
        /// </summary>
        public static void key(string name) => keys.Add(name.ToLowerInvariant());

        /// <summary>
        /// Clicks the UI Button of that object's name, which runs its onClick only while it is interactable.
        /// </summary>
        public static void click(string name)
        {
            var button = all<Button>().FirstOrDefault(b => b.enabled && b.name == name);
            if (button && button.interactable)
            {
                button.onClick.Invoke();
            }
        }

        /// <summary>
        /// Builds a scene: Awake waits until every field is set, as at a scene load.
        /// </summary>
        public static void load(Action build)
        {
            holding++;
            build();
            holding--;
            foreach (var g in objects.Where(g => g.transform.parent == null).ToList())
            {
                wake(g);
            }
        }

        /// <summary>
        /// Clears the scene, the time and the scripts' static fields (lists emptied, the rest to their defaults), and restarts Random from the seed, so that a test starts afresh.
        /// </summary>
        public static void clear(int seed)
        {
            objects.ForEach(g => destroy(g));
            objects.Clear();
            routines.Clear();
            keys.Clear();
            frames = 0;
            pressed = released = held = quit = false;
            downObject = overObject = null;
            Input.mousePosition = Vector3.zero;
            Random.source = new System.Random(seed);
            var scripts = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(n => n.Name == "UnityEngine"));
            foreach (var t in scripts.SelectMany(a => a.GetTypes()).Where(t => t.IsSubclassOf(typeof(MonoBehaviour))))
            {
                foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsLiteral && !f.IsInitOnly))
                {
                    if (f.GetValue(null) is IList list)
                    {
                        list.Clear();
                    }
                    else
                    {
                        f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
                    }
                }
            }
        }

        /// <summary>
        /// The components of type T on live objects that are active in the hierarchy.
        /// </summary>
        public static IEnumerable<T> all<T>() => objects.Where(g => !g.destroyed && g.activeInHierarchy).SelectMany(g => g.components.OfType<T>());

        /// <summary>
        /// The screen as text: a line for each active UI element, then a map of the world, a character a cell.
        /// </summary>
        public static string screen()
        {
            var s = new StringBuilder();
            foreach (var c in all<Behaviour>().Where(c => c.enabled))
            {
                float alpha = 1f;
                for (var t = c.transform; t != null; t = t.parent)
                {
                    alpha *= t.GetComponent<CanvasGroup>()?.alpha ?? 1f;
                }
                var line = c switch
                {
                    Text t => t.name + ": " + t.text.Replace("\n", " / ") + (alpha < 1f ? $" (alpha {alpha:0.00})" : ""),
                    Image i => i.name,
                    Slider l => $"{l.name}: {l.value:0.00}",
                    Button b => b.name + (b.interactable ? ": can click" : ": cannot click"),
                    _ => null
                };
                if (line != null)
                {
                    s.AppendLine(line);
                }
            }
            var cells = new Dictionary<(int x, int y), (float z, char c)>();
            foreach (var r in all<MeshRenderer>().Where(r => r.enabled && r.material != null))
            {
                char c = letter(r.material.color);
                if (c == ' ')
                {
                    continue;
                }
                Vector3 p = r.transform.position, e = r.transform.lossyScale;
                float reach = (Mathf.Abs(e.x) + Mathf.Abs(e.y)) / 2;
                var covered = new List<(int, int)>();
                for (int x = (int)Math.Floor(p.x - reach); x <= p.x + reach; x++)
                {
                    for (int y = (int)Math.Floor(p.y - reach); y <= p.y + reach; y++)
                    {
                        if (covers(r.transform, new Vector3(x, y, p.z), new Vector3(1f, 1f, 0f)))
                        {
                            covered.Add((x, y));
                        }
                    }
                }
                if (covered.Count == 0)
                {
                    covered.Add((Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.y)));
                }
                foreach (var k in covered.Where(k => (!cells.ContainsKey(k) || p.z < cells[k].z)))
                {
                    cells[k] = (p.z, c);
                }
            }
            if (cells.Count > 0)
            {
                int minX = cells.Keys.Min(k => k.x), maxX = cells.Keys.Max(k => k.x);
                for (int y = cells.Keys.Max(k => k.y); y >= cells.Keys.Min(k => k.y); y--)
                {
                    s.Append($"{y,3} ");
                    for (int x = minX; x <= maxX; x++)
                    {
                        s.Append(cells.TryGetValue((x, y), out var v) ? v.c : ' ');
                    }
                    s.AppendLine();
                }
                s.Append("    ");
                for (int x = minX; x <= maxX; x++)
                {
                    s.Append(x < 0 ? '-' : x >= 10 ? (char)('0' + x / 10 % 10) : ' ');
                }
                s.AppendLine().Append("  x ");
                for (int x = minX; x <= maxX; x++)
                {
                    s.Append((char)('0' + Math.Abs(x) % 10));
                }
                s.AppendLine();
            }
            return s.ToString();
        }

        /// <summary>
        /// G green, Y yellow, B blue, . grey, R red, W white, # any other colour; lower case at half alpha or less, blank when clear.
        /// </summary>
        private static char letter(Color c)
        {
            if (c.a <= 0.01f)
            {
                return ' ';
            }
            var palette = new[] { ('G', Color.green), ('Y', Color.yellow), ('B', Color.blue), ('.', Color.grey), ('R', Color.red), ('W', Color.white) };
            var (l, p) = palette.OrderBy(k => distance(k.Item2, c)).First();
            char found = distance(p, c) < 0.05f ? l : '#';
            return c.a <= 0.501f ? char.ToLowerInvariant(found) : found;
        }

        // Compares the colour as it is before it fades.
        private static float distance(Color p, Color c) => (p.r - c.r / c.a) * (p.r - c.r / c.a) + (p.g - c.g / c.a) * (p.g - c.g / c.a) + (p.b - c.b / c.a) * (p.b - c.b / c.a);

        /// <summary>
        /// True when the point lies within a box of that size around the object, turned and scaled with it.
        /// </summary>
        private static bool covers(Transform t, Vector3 point, Vector3 size)
        {
            var local = t.InverseTransformPoint(point);
            return Mathf.Abs(local.x) <= size.x / 2 + 1e-4f && Mathf.Abs(local.y) <= size.y / 2 + 1e-4f;
        }

        /// <summary>
        /// The mouse messages: down, drag while held, up, then over and exit.
        /// </summary>
        private static void mouse()
        {
            var hit = all<BoxCollider>().Where(c => c.enabled && covers(c.transform, Input.mousePosition, c.size)).OrderBy(c => c.transform.position.z).FirstOrDefault()?.gameObject;
            if (pressed)
            {
                downObject = hit;
                send(hit, "OnMouseDown");
            }
            else if (held)
            {
                send(downObject, "OnMouseDrag");
            }
            if (released)
            {
                send(downObject, "OnMouseUp");
                downObject = null;
            }
            if (overObject != hit)
            {
                send(overObject, "OnMouseExit");
            }
            send(hit, "OnMouseOver");
            overObject = hit;
        }

        private static void send(GameObject g, string message)
        {
            if (g)
            {
                foreach (var b in g.components.OfType<MonoBehaviour>().ToList())
                {
                    if (b && g.activeInHierarchy)
                    {
                        call(b, message);
                    }
                }
            }
        }

        private static bool live(Behaviour b) => b && b.enabled && b.gameObject.activeInHierarchy;

        private static void call(MonoBehaviour b, string message)
        {
            var key = (b.GetType(), message);
            if (!messages.TryGetValue(key, out var m))
            {
                messages[key] = m = key.Item1.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            }
            m?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        /// <summary>
        /// Awake for each behaviour of the object and its children that is now active in the hierarchy and has not woken.
        /// </summary>
        internal static void wake(GameObject g)
        {
            if (holding > 0)
            {
                return;
            }
            foreach (var b in tree(g, true).SelectMany(x => x.components.OfType<MonoBehaviour>()).ToList())
            {
                if (b && !b.awoken && b.gameObject.activeInHierarchy)
                {
                    b.awoken = true;
                    call(b, "Awake");
                }
            }
        }

        internal static IEnumerable<GameObject> tree(GameObject g, bool activeOnly)
        {
            if (activeOnly && !g.activeSelf)
            {
                yield break;
            }
            yield return g;
            foreach (var child in g.transform.children.ToList())
            {
                foreach (var x in tree(child.gameObject, activeOnly))
                {
                    yield return x;
                }
            }
        }

        internal static GameObject gameObjectOf(Object o) => o as GameObject ?? ((Component)o).gameObject;

        /// <summary>
        /// Copies the whole hierarchy of the original's object, as Instantiate does, and returns the copy's counterpart of the original.
        /// </summary>
        internal static T copy<T>(T original, Transform parent, bool inPlace) where T : Object
        {
            var source = gameObjectOf(original);
            var map = new Dictionary<Object, Object>();
            holding++;
            var root = clone(source, parent, map);
            holding--;
            root.name = source.name + "(Clone)";
            if (inPlace)
            {
                root.transform.position = source.transform.position;
                root.transform.rotation = source.transform.rotation;
            }
            foreach (var (from, to) in map.Where(p => p.Key is Component && !(p.Key is Transform)))
            {
                for (var t = from.GetType(); t != typeof(Component); t = t.BaseType)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (t.Assembly == typeof(Host).Assembly || f.IsPublic || f.IsDefined(typeof(SerializeField)))
                        {
                            f.SetValue(to, remap(f.GetValue(from), map));
                        }
                    }
                }
            }
            wake(root);
            return (T)map[original];
        }

        private static GameObject clone(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var g = new GameObject(source.name);
            g.SetActive(source.activeSelf);
            map[source] = g;
            map[source.transform] = g.transform;
            g.transform.parent = parent;
            g.transform.localPosition = source.transform.localPosition;
            g.transform.localRotation = source.transform.localRotation;
            g.transform.localScale = source.transform.localScale;
            foreach (var c in source.components.Where(c => !(c is Transform)))
            {
                map[c] = g.add((Component)Activator.CreateInstance(c.GetType()));
            }
            foreach (var child in source.transform.children)
            {
                clone(child.gameObject, g.transform, map);
            }
            return g;
        }

        /// <summary>
        /// A reference into the copied hierarchy points at its counterpart; a copied material is the copy's own.
        /// </summary>
        private static object remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Material m)
            {
                return new Material(m);
            }
            if (value is Object o && map.TryGetValue(o, out var counterpart))
            {
                return counterpart;
            }
            if (value is Array a && a.Rank == 1)
            {
                var copy = (Array)a.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(remap(copy.GetValue(i), map), i);
                }
                return copy;
            }
            return value;
        }

        /// <summary>
        /// Destroys an object with all its children, or a single component.
        /// </summary>
        internal static void destroy(Object o)
        {
            if (o is GameObject g)
            {
                foreach (var x in tree(g, false).ToList())
                {
                    x.destroyed = true;
                    x.components.ForEach(c => c.destroyed = true);
                }
                g.transform.parent?.children.Remove(g.transform);
            }
            else if (o is Component c)
            {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
        }

        /// <summary>
        /// Runs the routine at once up to its first yield.
        /// </summary>
        internal static Coroutine start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            routines.Add(c);
            step(c);
            return c;
        }

        internal static void stop(MonoBehaviour owner) => routines.Where(c => c.owner == owner).ToList().ForEach(c => c.stopped = true);

        /// <summary>
        /// One step of a coroutine; it ends when its behaviour is destroyed or its object inactive.
        /// </summary>
        private static void step(Coroutine c)
        {
            c.frame = frames;
            if (!c.owner || !c.owner.gameObject.activeInHierarchy || !c.routine.MoveNext())
            {
                c.stopped = true;
                return;
            }
            c.wakeAt = c.routine.Current is WaitForSeconds w ? now + w.seconds : 0;
        }
    }
}
