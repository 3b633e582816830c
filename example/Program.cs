// The host's part: sets the paths, registers the scenes and loads "Start", runs frames at about 30 a second
// and reads typed commands, one a line: tap NAME [N], type NAME TEXT, touch X Y, back, pause, resume,
// network off|on, wait SECONDS, screen, quit.
// Usage: Example [PERSISTENT_DATA_DIR] [--android]
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Drives the app without a screen: scenes are built in code, frames are stepped by hand, and each
/// typed line is one command that acts on objects found by name.
/// </summary>
static class Program
{
    /// <summary>
    /// Sets up the paths and platform and loads the first scene, then loops. Each pass may run one
    /// queued command and then steps one frame. The loop ends on quit, or once input has ended and
    /// the queue is empty.
    /// </summary>
    static int Main(string[] args)
    {
        Console.OutputEncoding = Encoding.UTF8;
        // The first argument not starting with "--" is the data folder, so "Example --android"
        // alone still uses the per-user default.
        Application.persistentDataPath = args.FirstOrDefault(a => !a.StartsWith("--"))
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ar-picture-book");
        Directory.CreateDirectory(Application.persistentDataPath);
        if (args.Contains("--android")) Application.platform = RuntimePlatform.Android;
        Scenes.Register();
        SceneManager.LoadScene("Start");

        // Console reads block, so a background thread fills this queue. CompleteAdding at the end
        // of input lets the loop stop once it has drained every line.
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        float waitUntil = 0;
        while (true)
        {
            // While a wait is pending no command is taken, but frames keep running, so game time
            // moves toward the deadline.
            if (Time.time >= waitUntil)
            {
                // At most one command is taken per frame, so one command's effects are stepped
                // before the next is read.
                if (lines.TryTake(out string line))
                {
                    if (!Run(line.Trim(), ref waitUntil)) break;
                }
                else if (lines.IsCompleted) break;
            }
            // Game time advances a fixed 1/30 s per pass, however long the real sleep took.
            Player.Frame(1f / 30f);
            Thread.Sleep(33);
        }
        Player.Quit();
        return 0;
    }

    /// <summary>
    /// Runs one trimmed command line and returns false only for quit. Bad input prints a message
    /// and the loop goes on.
    /// </summary>
    static bool Run(string line, ref float waitUntil)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        Console.WriteLine("> " + line);
        try
        {
            switch (words[0])
            {
                case "tap":
                    // N counts from 1 among active objects of that name, so "tap NextButton 2"
                    // takes the second. A Button wins over a Toggle, and a Toggle is only ever
                    // switched on.
                    GameObject go = Find(words[1], words.Length > 2 ? int.Parse(words[2]) : 1);
                    if (go == null) Console.WriteLine("no active object " + words[1]);
                    else if (go.GetComponent<Button>() != null) go.GetComponent<Button>().onClick.Invoke();
                    else if (go.GetComponent<Toggle>() != null) go.GetComponent<Toggle>().isOn = true;
                    break;
                case "type":
                    var field = Find(words[1], 1)?.GetComponent<InputField>();
                    // The text is the rest of the line after the name, with inner spaces kept:
                    // "type SearchField red  fox" gives "red  fox". Searching from index 4 skips
                    // the command word itself.
                    string text = words.Length > 2 ? line.Substring(line.IndexOf(words[1], 4) + words[1].Length).Trim() : "";
                    if (field == null) Console.WriteLine("no active input field " + words[1]);
                    else
                    {
                        field.text = text;
                        // Setting text does not raise onEndEdit, so it is invoked by hand as if
                        // editing had ended.
                        field.onEndEdit.Invoke(text);
                    }
                    break;
                case "touch":
                    Player.Touch(new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture)));
                    break;
                case "back":
                    Player.KeyDown(KeyCode.Escape);
                    break;
                case "pause":
                case "resume":
                    Player.Pause(words[0] == "pause");
                    break;
                case "network":
                    if (words[1] != "off" && words[1] != "on") throw new FormatException();
                    Application.internetReachability = words[1] == "off" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
                    break;
                case "wait":
                    waitUntil = Time.time + float.Parse(words[1], CultureInfo.InvariantCulture);
                    break;
                case "screen":
                    foreach (var root in Player.Objects().Where(o => o.transform.parent == null && o.activeSelf)) Print(root.transform, 0);
                    break;
                case "quit":
                    return false;
                default:
                    Console.WriteLine("unknown command: " + words[0]);
                    break;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
        {
            // Missing words raise IndexOutOfRangeException, and bad numbers or network arguments
            // raise FormatException; both print the usage.
            Console.WriteLine("usage: tap NAME [N] | type NAME TEXT | touch X Y | back | pause | resume | network off|on | wait SECONDS | screen | quit");
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        return true;
    }

    /// <summary>
    /// Returns the n-th object, in Player.Objects order, whose name matches and which is active in
    /// the hierarchy, or null. An n of 0 or less gives the first match.
    /// </summary>
    static GameObject Find(string name, int n)
    {
        return Player.Objects().Where(o => o.name == name && o.activeInHierarchy).Skip(n - 1).FirstOrDefault();
    }

    /// <summary>
    /// Writes one line per object with two spaces of indent per level, adding any shown text,
    /// texture size, toggle state or playing clip. It then recurses only into children that are
    /// themselves active.
    /// </summary>
    static void Print(Transform t, int depth)
    {
        var line = new StringBuilder(new string(' ', depth * 2) + t.name);
        var text = t.GetComponent<Text>();
        // Newlines are escaped so each object stays on one line.
        if (text != null && text.enabled && text.text != "") line.Append(" \"" + text.text.Replace("\n", "\\n") + "\"");
        var raw = t.GetComponent<RawImage>();
        if (raw != null && raw.enabled && raw.texture != null) line.Append(" [texture " + raw.texture.name + " " + raw.texture.width + "x" + raw.texture.height + "]");
        var toggle = t.GetComponent<Toggle>();
        if (toggle != null && toggle.isOn) line.Append(" (on)");
        var audio = t.GetComponent<AudioSource>();
        if (audio != null && audio.isPlaying) line.Append(" (playing " + audio.clip.name + ")");
        Console.WriteLine(line);
        for (int i = 0; i < t.childCount; i++)
            if (t.GetChild(i).gameObject.activeSelf) Print(t.GetChild(i), depth + 1);
    }
}
