// Stand-in for the Unity engine (UnityEngine), not Unity itself: time, input, components and services that Choozy calls.
// Nothing is rendered or heard: Host.screen() draws the scene as text, and AudioSource.Play prints the clip's name.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        // Fixed frames of 1/60 s.
        public static float deltaTime => 1f / 60f;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public enum KeyCode
    {
        None,
        Escape,
        R
    }

    public static class Input
    {
        // The stand-in's screen is measured in world units.
        public static Vector3 mousePosition { get; internal set; }
        public static bool anyKeyDown => Host.keys.Count > 0 || Host.pressed;

        public static bool GetKeyDown(KeyCode key) => Host.keys.Contains(key.ToString().ToLowerInvariant());
    }

    public class Camera : Behaviour
    {
        public static Camera main => Host.all<Camera>().FirstOrDefault(c => c.enabled);

        public Vector3 ScreenToWorldPoint(Vector3 position) => new Vector3(position.x, position.y, transform.position.z + position.z);
    }

    public class Collider : Behaviour
    {
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
    }

    /// <summary>
    /// Draws a quad of one unit square, placed, turned and scaled with its object.
    /// </summary>
    public class MeshRenderer : Behaviour
    {
        public Material material;
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Vector2 mainTextureScale = new Vector2(1f, 1f);

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTextureScale = source.mainTextureScale;
        }
    }

    public class CanvasGroup : Behaviour
    {
        private float opacity = 1f;

        // Kept within 0..1, as in Unity.
        public float alpha { get => opacity; set => opacity = Mathf.Clamp01(value); }
        public bool blocksRaycasts = true;
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;

        // The stand-in's speaker.
        public void Play()
        {
            if (clip)
            {
                Console.WriteLine("sound: " + clip.name);
            }
        }
    }

    public class ParticleSystem : Component
    {
        public int particleCount { get; private set; }

        public void Emit(int count) => particleCount += count;
    }

    /// <summary>
    /// Keeps its whole numbers in PlayerPrefs.txt in the working folder.
    /// </summary>
    public static class PlayerPrefs
    {
        private const string file = "PlayerPrefs.txt";

        private static System.Collections.Generic.Dictionary<string, int> read() => File.Exists(file)
            ? File.ReadAllLines(file).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
            : new System.Collections.Generic.Dictionary<string, int>();

        private static void write(System.Collections.Generic.Dictionary<string, int> values) => File.WriteAllLines(file, values.Select(p => p.Key + "=" + p.Value));

        public static int GetInt(string key, int defaultValue) => read().TryGetValue(key, out var v) ? v : defaultValue;

        public static void SetInt(string key, int value)
        {
            var values = read();
            values[key] = value;
            write(values);
        }

        public static void DeleteKey(string key)
        {
            var values = read();
            values.Remove(key);
            write(values);
        }
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;

        // Ends the host's loop.
        public static void Quit() => Host.quit = true;
    }

    public static class Screen
    {
        public static bool fullScreen { get; set; } = true;
    }

    public static class Debug
    {
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class ScreenCapture
    {
        // Saves the screen as text.
        public static void CaptureScreenshot(string filename) => File.WriteAllText(filename, Host.screen());
    }

    public static class Gizmos
    {
        // Gizmos are drawn only in Unity's editor.
        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }

    public class SerializeField : Attribute
    {
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }
}
