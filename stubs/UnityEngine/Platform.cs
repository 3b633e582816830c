// Stand-in for Unity's platform services: Debug, Application, PlayerPrefs, Screen, Resources, AssetBundle,
// audio, Animation, WebCamTexture and the Android bridge (AndroidJavaObject stands for the Android app around
// the player: its currentActivity records each call and answers default values; a Java object reads as its
// class and arguments).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXPlayer, WindowsPlayer, LinuxPlayer, IPhonePlayer, Android }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum UserAuthorization { WebCam = 1 }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
    }

    public static class Application
    {
        public static RuntimePlatform platform { get; set; } =
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-persistent");
        public static string dataPath { get { return Path.Combine(AppContext.BaseDirectory, "Assets"); } }
        public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>
        /// Always grants at once here; Unity may ask the user, and HasUserAuthorization then
        /// reports false if access was refused.
        /// </summary>
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) { return new AsyncOperation { done = true }; }

        public static bool HasUserAuthorization(UserAuthorization mode) { return true; }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in memory for this run, whereas Unity's PlayerPrefs are kept on disk
        /// between sessions.
        /// </summary>
        static readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        public static void SetInt(string key, int value) { ints[key] = value; }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed portrait size here; Unity reports the actual screen or window size.
        /// </summary>
        public static int width { get; } = 1080;
        public static int height { get; } = 1920;
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        internal TextAsset(byte[] data) { this.data = data; }
        public string text { get { return Encoding.UTF8.GetString(data); } }
    }

    public class Sprite : Object { }

    public static class Resources
    {
        /// <summary>Reads Assets/Resources/path.* as a Texture2D (png, jpg) or a TextAsset; null when missing.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string dir = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            foreach (string file in Directory.GetFiles(dir, Path.GetFileName(path) + ".*"))
            {
                Object asset = Asset(Path.GetFileNameWithoutExtension(file), Path.GetExtension(file), File.ReadAllBytes(file), typeof(T));
                if (asset is T found) return found;
            }
            return null;
        }

        /// <summary>
        /// Completes at once and frees nothing, unlike Unity, which unloads assets that are no
        /// longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { done = true }; }

        internal static Object Asset(string name, string extension, byte[] data, Type wanted)
        {
            extension = extension.ToLowerInvariant();
            Object asset;
            if (extension == ".png" || extension == ".jpg")
            {
                var tex = new Texture2D(2, 2);
                tex.LoadImage(data);
                asset = tex;
            }
            else if (wanted == typeof(GameObject) || extension == ".prefab") asset = new GameObject(name, true);
            else if (wanted == typeof(AudioClip) || extension == ".wav" || extension == ".mp3") asset = new AudioClip(data);
            else asset = new TextAsset(data);
            asset.name = name;
            return wanted.IsInstanceOfType(asset) ? asset : null;
        }
    }

    /// <summary>The stand-in's bundle format: a zip archive, one entry an asset, found by its name without extension.</summary>
    public class AssetBundle : Object
    {
        readonly Dictionary<string, ZipEntryData> entries = new Dictionary<string, ZipEntryData>(StringComparer.OrdinalIgnoreCase);

        struct ZipEntryData
        {
            public string extension;
            public byte[] data;
        }

        public static AssetBundle LoadFromFile(string path)
        {
            try
            {
                var bundle = new AssetBundle { name = Path.GetFileName(path) };
                using (ZipArchive zip = ZipFile.OpenRead(path))
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        var data = new MemoryStream();
                        using (Stream s = entry.Open()) s.CopyTo(data);
                        bundle.entries[Path.GetFileNameWithoutExtension(entry.Name)] =
                            new ZipEntryData { extension = Path.GetExtension(entry.Name), data = data.ToArray() };
                    }
                return bundle;
            }
            catch (Exception e) when (e is IOException || e is InvalidDataException || e is UnauthorizedAccessException)
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return entries.TryGetValue(name, out var e) ? (T)Resources.Asset(name, e.extension, e.data, typeof(T)) : null;
        }

        /// <summary>
        /// The argument is ignored and only the stored entries go, while Unity with true also
        /// destroys objects already loaded from the bundle.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { entries.Clear(); }
    }

    public class AudioClip : Object
    {
        internal readonly byte[] data;
        internal AudioClip(byte[] data) { this.data = data; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// No sound plays, and isPlaying stays true until Stop, whereas Unity turns it false when a
        /// non-looping clip ends.
        /// </summary>
        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
    }

    public class AnimationClip : Object { }

    public class Animation : Behaviour
    {
        readonly HashSet<string> clips = new HashSet<string>();
        string playing;

        public void AddClip(AnimationClip clip, string newName) { clips.Add(newName); }

        /// <summary>
        /// Playing never finishes here, so IsPlaying stays true for the last clip played, whereas
        /// in Unity it turns false once a non-looping clip ends.
        /// </summary>
        public bool Play(string animation)
        {
            if (!clips.Contains(animation)) return false;
            playing = animation;
            return true;
        }

        public bool IsPlaying(string name) { return playing == name; }
    }

    public struct WebCamDevice
    {
        public string name { get; internal set; }
        public bool isFrontFacing { get; internal set; }
    }

    public class WebCamTexture : Texture
    {
        readonly int requestedWidth, requestedHeight;

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight)
        {
            this.deviceName = name = deviceName;
            this.requestedWidth = requestedWidth;
            this.requestedHeight = requestedHeight;
        }

        public static WebCamDevice[] devices
        {
            get { return new[] { new WebCamDevice { name = "Rear Camera" }, new WebCamDevice { name = "Front Camera", isFrontFacing = true } }; }
        }

        public string deviceName { get; private set; }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// The requested size is echoed back, whereas Unity reports the resolution the camera
        /// actually delivers.
        /// </summary>
        public override int width { get { return requestedWidth; } }
        public override int height { get { return requestedHeight; } }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class AndroidJavaObject
    {
        static readonly AndroidJavaObject currentActivity = new AndroidJavaObject();

        /// <summary>Every Call made on this object, in order: the method name and its arguments. Each is logged too.</summary>
        public readonly List<KeyValuePair<string, object[]>> Calls = new List<KeyValuePair<string, object[]>>();

        readonly string description = "currentActivity";

        AndroidJavaObject() { }

        /// <summary>A Java object of that class, made with these arguments; it reads as "class(arguments)".</summary>
        public AndroidJavaObject(string className, params object[] args)
        {
            description = args.Length == 0 ? className : className + "(" + string.Join(", ", args) + ")";
        }

        public override string ToString() { return description; }

        public T GetStatic<T>(string fieldName)
        {
            return fieldName == "currentActivity" ? (T)(object)currentActivity : default(T);
        }

        public void Call(string methodName, params object[] args)
        {
            Debug.Log("Android: " + methodName + "(" + string.Join(", ", args) + ")");
            Calls.Add(new KeyValuePair<string, object[]>(methodName, args));
        }

        public T Call<T>(string methodName, params object[] args)
        {
            Call(methodName, args);
            return default(T);
        }

        /// <summary>A static method's result: an object that reads as "class.method(arguments)", else the default value.</summary>
        public T CallStatic<T>(string methodName, params object[] args)
        {
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(description + "." + methodName, args) : default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
