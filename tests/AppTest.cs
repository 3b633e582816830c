using System.Net;
using EasyAR;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The project's singletons live as long as the process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Base of every test: one server stand-in for the run, reached through the proxy setting; a fresh
/// persistent folder, no objects and a captured log for each test.</summary>
public abstract class AppTest : IDisposable
{
    protected static readonly string Root = Path.Combine(Path.GetTempPath(), "ar-tests-" + Environment.ProcessId);
    protected static readonly string Saved = Root + "/AB/";
    protected static readonly string ServerFiles = Path.Combine(AppContext.BaseDirectory, "data", "files");
    static readonly TextWriter console = Console.Out;
    static StringWriter log = new StringWriter();

    static AppTest()
    {
        Application.persistentDataPath = Root;
        var server = ResourceServer.Start("http://127.0.0.1:0", Path.Combine(AppContext.BaseDirectory, "data"));
        HttpClient.DefaultProxy = new WebProxy(server.Urls.First());
        Scenes.Register();
    }

    protected AppTest()
    {
        Player.Reset();
        if (Directory.Exists(Root)) Directory.Delete(Root, true);
        Directory.CreateDirectory(Root);
        Application.platform = RuntimePlatform.LinuxPlayer;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        log = new StringWriter();
        Console.SetOut(log);
    }

    public void Dispose()
    {
        Player.Reset();
        Console.SetOut(console);
    }

    protected string Log { get { return log.ToString(); } }

    /// <summary>How many lines of the log are exactly this line.</summary>
    protected static int Count(string log, string line) { return log.Split('\n').Count(l => l.TrimEnd('\r') == line); }

    protected static ARBundleManager<ARItem> Manager { get { return ARBundleManager<ARItem>.Instance; } }

    protected static ARItemBrowser Browser { get { return UnityEngine.Object.FindObjectOfType<ARItemBrowser>(); } }

    /// <summary>The name of the model the browser shows.</summary>
    protected static string Model() { return Browser.transform.GetChild(0).name; }

    protected static AudioSource Audio { get { return Get<AudioSource>("UIManager"); } }

    /// <summary>Starts the app as a person does: the Start scene copies the list, its button opens Main, and
    /// the AR library loads and checks for updates.</summary>
    protected void OpenMain()
    {
        SceneManager.LoadScene("Start");
        RunUntil(() => File.Exists(Saved + "ARListJson.json"));
        Tap("StartButton");
        RunUntil(() => Log.Contains("need to be updated") && Browser.CurrentARItem != null);
    }

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Player.Frame();
    }

    /// <summary>Runs frames until the condition holds (the server answers in the background).</summary>
    protected static void RunUntil(Func<bool> condition, int seconds = 10)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < end, "timed out; log:\n" + log);
            Player.Frame();
            Thread.Sleep(2);
        }
    }

    /// <summary>The n-th active object of that name.</summary>
    protected static GameObject Find(string name, int n = 1)
    {
        return Player.Objects().Where(o => o.name == name && o.activeInHierarchy).Skip(n - 1).FirstOrDefault();
    }

    protected static GameObject[] FindAll(string name)
    {
        return Player.Objects().Where(o => o.name == name && o.activeInHierarchy).ToArray();
    }

    protected static T Get<T>(string name, int n = 1)
    {
        return Find(name, n).GetComponent<T>();
    }

    protected static string TextOf(string name, int n = 1) { return Get<Text>(name, n).text; }

    /// <summary>A person's tap: a button's onClick, or a toggle turned on.</summary>
    protected static void Tap(string name, int n = 1)
    {
        var go = Find(name, n);
        Assert.True(go != null, "no active " + name);
        if (go.GetComponent<Button>() != null) go.GetComponent<Button>().onClick.Invoke();
        else go.GetComponent<Toggle>().isOn = true;
    }

    /// <summary>Typing into a field and ending the edit.</summary>
    protected static void Type(string name, string text)
    {
        var field = Get<InputField>(name);
        field.text = text;
        field.onEndEdit.Invoke(text);
    }

    /// <summary>The names on the list panel's rows.</summary>
    protected static string[] RowNames()
    {
        return FindAll("RowName").Select(o => o.GetComponent<Text>().text).ToArray();
    }

    /// <summary>Downloads an item from the shop list by tapping its row's thumbnail, and waits until it is local.</summary>
    protected static void DownloadFromShop(string name)
    {
        Tap("ShopButton");
        RunUntil(() => RowNames().Contains(name));
        Frames(1);
        Tap("RowThumbnail", Array.IndexOf(RowNames(), name) + 1);
        RunUntil(() => Manager.ARItems.Any(i => i.name == name));
    }

    /// <summary>Any object of that name, active or not.</summary>
    protected static GameObject Any(string name) { return Player.Objects().First(o => o.name == name); }

    protected static string Title() { var t = Find("PanelTitle"); return t == null ? null : t.GetComponent<Text>().text; }

    protected static ARItemPanel Row(string name)
    {
        return FindAll("ARItemRow(Clone)").Select(o => o.GetComponent<ARItemPanel>()).First(p => p.nameText.text == name);
    }

    /// <summary>Main open, and both the update check and the recommendations answered.</summary>
    protected static void Settle() { RunUntil(() => FindAll("RecommendTile(Clone)").Length == 2); }

    protected static string[] ActivityCalls()
    {
        return new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity")
            .Calls.Select(c => c.Key).ToArray();
    }

    protected static List<ARItem> SavedList()
    {
        var json = EasyEncryption.Decrypt(File.ReadAllText(Saved + "ARListJson.json"));
        return JsonUtility.FromJson<ARList<ARItem>>(json).ARItemList;
    }
}
