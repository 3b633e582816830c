/*
 * These tests cover the smaller behaviours and helper scripts. They include drag, touch and
 * press-and-hold gestures, the scan-frame sweep, animated buttons, and the Test_ scripts that log,
 * write or load. They also check CoroutineManager's limit on concurrent routines and
 * EasyEncryption's round trip. Components are created on bare GameObjects through Make. They are
 * driven by frame steps, simulated mouse or touch input and direct calls to their pointer
 * handlers. Steps is a coroutine that counts its own resumes in a shared array, so a test can tell
 * which routines ran and how far.
 */
using System.Collections;
using System.IO.Compression;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class ToolTests : AppTest
{
    class Host : MonoBehaviour { }

    static T Make<T>(string name) where T : Component { return new GameObject(name).AddComponent<T>(); }

    /// <summary>
    /// Steps increments its slot before each yield, so a routine moves its counter to 1 as soon as
    /// it starts. A routine given two frames finishes on its second resume.
    /// </summary>
    static IEnumerator Steps(int frames, int[] done, int i)
    {
        for (int n = 0; n < frames; n++) { done[i]++; yield return null; }
    }

    [Fact]
    public void GesturesRotateScrollSweepAndToggle()
    {
        OpenMain();
        var gimbal = Browser.GetComponent<GimbalRotation>();
        var before = Browser.transform.rotation;
        Player.Mouse(new Vector3(100, 100, 0), true);
        gimbal.OnPointerDown(new PointerEventData(null));
        Player.Mouse(new Vector3(110, 100, 0), true);
        gimbal.OnDrag(new PointerEventData(null));
        // A 10 px drag to the right turns the browser by -50 × 10 / 30 ≈ -16.67 degrees about the
        // y axis.
        Assert.True(Browser.transform.rotation == Quaternion.Euler(0, -50 * 10 / 30f, 0));
        var dragged = Browser.transform.rotation;
        Assert.True(dragged != before);
        // After the pointer is released, a further drag leaves the rotation unchanged.
        gimbal.OnPointerUp(new PointerEventData(null));
        Player.Mouse(new Vector3(150, 100, 0), true);
        gimbal.OnDrag(new PointerEventData(null));
        Assert.True(dragged == Browser.transform.rotation);

        var turned = Make<HorizonRotation>("Turned").transform;
        // A single touch moving 5 px turns the object by -5 degrees. With two touches in the same
        // frame, it does not turn at all.
        Player.Touch(new Vector2(100, 100), new Vector2(5, 0));
        Frames(1);
        Assert.True(turned.rotation == Quaternion.Euler(0, -5, 0));
        Player.Touch(new Vector2(100, 100), new Vector2(5, 0));
        Player.Touch(new Vector2(300, 100), new Vector2(5, 0));
        Frames(1);
        Assert.True(turned.rotation == Quaternion.Euler(0, -5, 0));

        var content = (RectTransform)Find("RecommendContent").transform;
        var left = Get<ScrollButton>("ScrollLeftButton");
        var right = Get<ScrollButton>("ScrollRightButton");
        // Holding the left button scrolls 10 units a frame: 3 frames reach -30. The scroll then
        // stops at -600 however long the button is held.
        left.OnPointerDown(null);
        Frames(3);
        Assert.Equal(-30f, content.anchoredPosition.x, 2);
        Frames(100);
        Assert.Equal(-600f, content.anchoredPosition.x, 2);
        left.OnPointerUp(null);
        // The right button moves 20 units back in 2 frames. After the pointer leaves it, 2 more
        // frames change nothing, which leaves -580.
        right.OnPointerDown(null);
        Frames(2);
        right.OnPointerExit(null);
        Frames(2);
        Assert.Equal(-580f, content.anchoredPosition.x, 2);

        // The scan frame moves down 2 units a frame. The loop steps frames until it jumps back up,
        // so the position checked is the one after the wrap.
        var frame = (RectTransform)Find("ScanFrame").transform;
        float y = frame.anchoredPosition.y;
        Frames(1);
        Assert.Equal(y - 2, frame.anchoredPosition.y, 2);
        for (int i = 0; i < 320 && frame.anchoredPosition.y <= y; i++) { y = frame.anchoredPosition.y; Frames(1); }
        Assert.Equal(312.6f, frame.anchoredPosition.y, 2);
        // The scan-frame button toggles the frame away and back.
        Tap("ScanFrameButton");
        Assert.Null(Find("ScanFrame"));
        Tap("ScanFrameButton");
        Assert.NotNull(Find("ScanFrame"));
    }

    [Fact]
    public void AnimatedButtonsPlayTheirClips()
    {
        OpenMain();
        Assert.False(Get<Animation>("AnimatedButton").IsPlaying("clickAnimation"));
        Tap("AnimatedButton");
        Assert.True(Get<Animation>("AnimatedButton").IsPlaying("clickAnimation"));
        Assert.False(Get<Animation>("OptionsButton").IsPlaying("OptionsClickAnimation"));
        Tap("OptionsButton");
        Assert.True(Get<Animation>("OptionsButton").IsPlaying("OptionsClickAnimation"));
    }

    /// <summary>
    /// The Test component writes the encrypted arItemJson resource to jjjjj.txt under the data path
    /// within one frame. The file is deleted in finally so nothing stays behind.
    /// </summary>
    [Fact]
    public void TestWritesTheEncryptedListIntoDataPath()
    {
        string file = Application.dataPath + "/jjjjj.txt";
        try
        {
            Make<Test>("Test");
            Frames(1);
            Assert.Equal(Resources.Load<TextAsset>("arItemJson").text, EasyEncryption.Decrypt(File.ReadAllText(file)));
        }
        finally { File.Delete(file); }
    }

    [Fact]
    public void TestLoadLogsTheBundlesJsonAndInstantiatesDuck()
    {
        Make<Test_Load>("Loader");
        Frames(1);
        // zodiac.ab is read as a zip archive so the test can compare the logged JSON with the
        // zodiacjson.json entry.
        using var zip = ZipFile.OpenRead(Application.streamingAssetsPath + "/AB/zodiac.ab");
        using var json = new StreamReader(zip.GetEntry("zodiacjson.json").Open());
        Assert.Contains(json.ReadToEnd(), Log);
        Assert.Contains("json load image:/targets/1.png", Log);
        Assert.NotNull(Find("duck01(Clone)"));
    }

    /// <summary>
    /// The test browser cycles between the two local items in both directions, and detail narration
    /// follows the shown item. LoadARItem starts again from the mouse. With both bundles deleted,
    /// turning logs 没有资源包 instead of showing a model.
    /// </summary>
    [Fact]
    public void TestBrowerShowsOneModelTurnsBothWaysAndStartsAgainOnALoad()
    {
        OpenMain();
        var detail = Make<ARItemDetail>("Detail");
        detail.audio = detail.gameObject.AddComponent<AudioSource>();
        var brower = Make<Test_Brower>("Brower");
        Frames(1);
        DownloadFromShop("小猫");
        Func<string> model = () => Player.Objects().Single(o => o.GetComponent<HorizonRotation>() != null).name;
        Assert.Equal("mouse(Clone)", model());
        detail.animalCh();
        Assert.Equal("mouse_cn", detail.audio.clip.name);
        brower.turnAnimaRight();
        Assert.Equal("cat(Clone)", model());
        detail.animalCh();
        Assert.Equal("cat_cn", detail.audio.clip.name);
        brower.turnAnimaRight();
        Assert.Equal("mouse(Clone)", model());
        brower.turnAnimalLef();
        Assert.Equal("cat(Clone)", model());
        Manager.LoadARItem();
        Assert.Equal("mouse(Clone)", model());
        Manager.DeleteARBundle(3);
        Manager.DeleteARBundle(1);
        brower.turnAnimaRight();
        brower.turnAnimalLef();
        Assert.Contains("没有资源包", Log);
    }

    [Fact]
    public void TestManagerLogsTheWebListsItems()
    {
        OpenMain();
        // The test manager's refresh logs one line per web item, ending with item 4.
        Make<Test_Manager>("Manager").RefreshARList();
        RunUntil(() => Log.Contains("arId:4 name:火车"));
        Assert.Contains("arId:3 name:小猫", Log);
        Assert.Contains("arId:2 name:小狗", Log);
    }

    [Fact]
    public void TestWebRequestLogsTheMethodAndUrl()
    {
        Make<Test_WebRequest>("Request");
        RunUntil(() => Log.Contains("ar-api.example/api/res/ar_list"));
        // Line endings are normalised so the logged method and URL compare the same on any
        // platform.
        Assert.Contains("GET\nhttp://ar-api.example/api/res/ar_list?name=老鼠老虎小龙\n", Log.Replace("\r", ""));
    }

    [Fact]
    public void TestEnumLogsHelloOnceASecond()
    {
        // HELLO is logged once when the test starts. A second HELLO appears between 20 and 35
        // frames later, and a third within the following 30 frames.
        Make<Test_Enum>("Enum").StartTest();
        Assert.Equal(1, Count(Log, "HELLO"));
        Frames(20);
        Assert.Equal(1, Count(Log, "HELLO"));
        Frames(15);
        Assert.Equal(2, Count(Log, "HELLO"));
        Frames(30);
        Assert.Equal(3, Count(Log, "HELLO"));
    }

    [Fact]
    public void TestTurnArleftLogsOncePerPress()
    {
        Make<Test_turnArleft>("Press");
        // Holding the button for three frames logs "1" only once. After a release, a new press
        // logs again.
        Player.Mouse(Vector3.zero, true);
        Frames(3);
        Assert.Equal(1, Count(Log, "1"));
        Player.Mouse(Vector3.zero, false);
        Frames(1);
        Player.Mouse(Vector3.zero, true);
        Frames(2);
        Assert.Equal(2, Count(Log, "1"));
    }

    [Fact]
    public void CoroutineManagerKeepsTheLimitAndQueuesTheRest()
    {
        // With a limit of 2, the first two routines start at once and each takes its first step.
        // The other two wait.
        var cm = new CoroutineManager(Make<Host>("Host"), 2);
        int starts = 0, ends = 0, stops = 0;
        cm.OnStartRoutine += () => starts++;
        cm.OnEndRoutine += r => ends++;
        cm.OnStopRoutine += r => stops++;
        var done = new int[5];
        cm.StartCoroutine(Steps(2, done, 0));
        int b = cm.StartCoroutine(Steps(100, done, 1));
        cm.StartCoroutine(Steps(100, done, 2));
        int d = cm.StartCoroutine(Steps(100, done, 3));
        Assert.True(cm.CurLoadingCount == 2 && cm.CurWaitingCount == 2 && starts == 2);
        Assert.Equal(new[] { 1, 1, 0, 0, 0 }, done);
        // Stopping a routine that is still waiting takes it out of the queue without raising
        // OnStopRoutine.
        cm.StopCoroutine(d);
        Assert.True(cm.CurWaitingCount == 1 && stops == 0);
        // After two frames the first routine finishes, and its slot goes to the third routine.
        // That gives one end, three starts and an empty queue, while the stopped fourth routine
        // never runs.
        Frames(2);
        Assert.True(ends == 1 && starts == 3 && cm.CurLoadingCount == 2 && cm.CurWaitingCount == 0);
        Assert.True(done[2] > 0 && done[3] == 0);
        // The fifth routine waits until the running second one is stopped. The stop raises
        // OnStopRoutine and freezes the second routine's counter.
        cm.StartCoroutine(Steps(100, done, 4));
        cm.StopCoroutine(b);
        int stopped = done[1];
        Frames(3);
        // The freed slot goes to the routine waiting in the queue.
        Assert.True(stops == 1 && starts == 4 && cm.CurLoadingCount == 2 && cm.CurWaitingCount == 0 && done[1] == stopped && done[4] > 0);
        // Stopping a routine that is already gone only logs that there is no such routine.
        cm.StopCoroutine(b);
        Assert.Contains("No " + b + " routine", Log);
    }

    [Fact]
    public void EncryptionRoundTripsChineseAndRejectsForeignText()
    {
        string text = "{\"name\":\"老鼠\",\"description\":\"十二生肖\"}";
        Assert.Equal(text, EasyEncryption.Decrypt(EasyEncryption.Encrypt(text)));
        // Input that is not Base64 raises FormatException. Text encrypted with AES-ECB and PKCS7
        // under another key raises a CryptographicException instead of returning garbage.
        Assert.Throws<FormatException>(() => EasyEncryption.Decrypt("不是 Base64!"));
        using var aes = Aes.Create();
        aes.Key = System.Text.Encoding.UTF8.GetBytes("another-key-of-thirty-two-chars!");
        string foreign = Convert.ToBase64String(aes.EncryptEcb(System.Text.Encoding.UTF8.GetBytes(text), PaddingMode.PKCS7));
        Assert.ThrowsAny<CryptographicException>(() => EasyEncryption.Decrypt(foreign));
    }
}
