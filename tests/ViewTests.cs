/*
 * These tests check the on-screen views of the main scene. They cover the description panel, the
 * bottom UI's auto-hide countdown and what touches and panels do to it, and camera opening,
 * switching and closing. They also cover image targets without a tracking licence, the engine's
 * pause, resume and quit messages, photo capture, the scene buttons, the exit path and the network
 * notice. The helpers read the bottom UI's graphics as all shown or all hidden, and count "finish"
 * calls made on the Android activity.
 */
using EasyAR;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class ViewTests : AppTest
{
    /// <summary>
    /// Shown and Hidden need every graphic under BottomUI to agree, so a half-hidden bar counts as
    /// neither.
    /// </summary>
    static Graphic[] BottomGraphics() { return Find("BottomUI").GetComponentsInChildren<Graphic>(); }
    static bool Shown() { return BottomGraphics().All(g => g.enabled); }
    static bool Hidden() { return BottomGraphics().All(g => !g.enabled); }
    static int Finishes() { return ActivityCalls().Count(c => c == "finish"); }

    [Fact]
    public void DescriptionPanelOpensWithTheItemsTextAndCloses()
    {
        OpenMain();
        Assert.Null(Find("IntroducePanel"));
        Tap("DescriptionButton");
        Assert.Equal("老鼠是十二生肖里的第一位，个子小小，跑得飞快。\n", TextOf("IntroduceText"));
        Tap("IntroduceCloseButton");
        Assert.Null(Find("IntroducePanel"));
    }

    /// <summary>
    /// After the close button and a touch, the bottom UI is still shown at 140 frames and hidden by
    /// 160, including the Next button's text. A touch at x = 800 shows it again within a frame.
    /// </summary>
    [Fact]
    public void BottomUIHidesAfterAutoHideTimeAndATouchBringsItBack()
    {
        OpenMain();
        Tap("CloseButton");
        Player.Touch(new Vector2(100, 500));
        Frames(140);
        Assert.True(Shown());
        Frames(20);
        Assert.True(Hidden());
        Assert.False(Get<Text>("NextButtonText").enabled);
        Player.Touch(new Vector2(800, 500));
        Frames(1);
        Assert.True(Shown());
    }

    [Fact]
    public void CountdownPausesWhileTheDescriptionIsOpenAndARightEdgeTouchOnlyRestartsIt()
    {
        OpenMain();
        Tap("CloseButton");
        Player.Touch(new Vector2(100, 500));
        // Ninety frames in, opening the description holds the countdown. The UI is still shown
        // after 200 more frames, then hides within 70 frames of closing the panel.
        Frames(90);
        Tap("DescriptionButton");
        Frames(200);
        Assert.True(Shown());
        Tap("IntroduceCloseButton");
        Frames(70);
        Assert.True(Hidden());
        // A touch at the right edge, x = 1000, does not show a hidden UI.
        Player.Touch(new Vector2(1000, 500));
        Frames(1);
        Assert.True(Hidden());
        // While the UI is shown, a right-edge touch restarts the countdown. After the restart the
        // UI is still shown 60 frames later, where 120 + 60 frames would have passed the hiding
        // point, and it hides within 100 more.
        Player.Touch(new Vector2(100, 500));
        Frames(120);
        Player.Touch(new Vector2(1000, 500));
        Frames(60);
        Assert.True(Shown());
        Frames(100);
        Assert.True(Hidden());
    }

    [Fact]
    public void CameraStartsRearSwitchesMirroredFrontClosesAndReopens()
    {
        OpenMain();
        var cam = Find("WebCamera");
        var first = (WebCamTexture)cam.GetComponent<RawImage>().texture;
        // Opening puts a new playing texture for the rear camera on the RawImage and removes
        // Background.
        Tap("OpenCameraButton");
        Frames(1);
        var rear = (WebCamTexture)cam.GetComponent<RawImage>().texture;
        Assert.True(rear.deviceName == "Rear Camera" && rear.isPlaying);
        // Opening again releases the camera that was playing.
        Assert.True(!first.isPlaying && first == null);
        Assert.Null(Find("Background"));
        // Switching to the front camera mirrors the image with an x scale of -1 and stops the rear
        // texture. Switching back restores a scale of 1.
        Tap("SwitchCameraButton");
        Frames(1);
        var front = (WebCamTexture)cam.GetComponent<RawImage>().texture;
        Assert.True(front.deviceName == "Front Camera" && front.isPlaying && !rear.isPlaying);
        Assert.Equal(-1f, cam.transform.localScale.x);
        Tap("SwitchCameraButton");
        Frames(1);
        var back = (WebCamTexture)cam.GetComponent<RawImage>().texture;
        Assert.True(back.deviceName == "Rear Camera" && back.isPlaying && !front.isPlaying);
        Assert.Equal(1f, cam.transform.localScale.x);
        // Closing deactivates the camera object, stops its texture and brings Background back.
        // Opening again starts a new rear texture.
        Tap("CloseCameraButton");
        Assert.True(Find("Background") != null && !cam.activeSelf && !back.isPlaying);
        Tap("OpenCameraButton");
        Frames(1);
        var again = (WebCamTexture)cam.GetComponent<RawImage>().texture;
        Assert.True(cam.activeSelf && again.deviceName == "Rear Camera" && again.isPlaying);
        Assert.Null(Find("Background"));
    }

    [Fact]
    public void ImageTargetsAreBoundPerLocalItemAndFindingOneIsRefusedWithoutALicence()
    {
        OpenMain();
        DownloadFromShop("小猫");
        Frames(1);
        // One image target is made for each local item, in list order and named after it.
        var targets = UnityEngine.Object.FindObjectOfType<ImageTrackerBehaviour>().targets.Cast<ARImageTargetBehaviour>().ToArray();
        Assert.Equal(new[] { "老鼠", "小猫" }, targets.Select(t => t.name));
        Assert.Equal(new[] { 1, 3 }, targets.Select(t => t.GetARItem().arId));
        // Finding a target without a licence only logs the refusal. No model is placed on the
        // target and the current item stays 老鼠.
        targets[1].Found();
        Frames(1);
        Assert.Contains("no tracking without a licensed engine", Log);
        Assert.DoesNotContain("Found: ", Log);
        Assert.Equal(0, targets[1].transform.childCount);
        Assert.Equal("老鼠", Browser.CurrentARItem.name);
    }

    [Fact]
    public void EasyARStartIsRefusedAndPauseResumeQuitReachTheEngine()
    {
        OpenMain();
        // Building AR fails at start. Pausing, resuming and quitting the player still reach the
        // engine and are logged.
        Assert.Contains("Error: fail to build AR", Log);
        Player.Pause(true);
        Assert.Contains("EasyAR: engine paused", Log);
        Player.Pause(false);
        Assert.Contains("EasyAR: engine resumed", Log);
        Player.Quit();
        Assert.Contains("EasyAR: engine stopped", Log);
    }

    [Fact]
    public void PhotoHidesTheUISavesAScreenPngAndShowsThePermissionPopup()
    {
        // On iPhone, the photo button hides the bottom UI and the recommend panel. One frame later
        // a PNG is saved under ScreenCapture, the UI comes back and the no-permission window
        // opens.
        Application.platform = RuntimePlatform.IPhonePlayer;
        OpenMain();
        Frames(1);
        var recommend = Find("RecommendPanel");
        Tap("PhotoButton");
        Assert.True(Hidden() && recommend.GetComponentsInChildren<Graphic>().All(g => !g.enabled));
        Frames(1);
        var png = File.ReadAllBytes(Directory.GetFiles(Root + "/ScreenCapture", "ARphoto-*.png").Single());
        // The first eight bytes must be the PNG signature and the first chunk must be IHDR. Bytes
        // 16 to 23 are that chunk's big-endian width and height fields.
        Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, png.Take(8));
        Assert.Equal("IHDR", System.Text.Encoding.ASCII.GetString(png, 12, 4));
        Assert.Equal(new byte[] { 0, 0, 4, 56, 0, 0, 7, 128 }, png.Skip(16).Take(8));
        Assert.True(Shown());
        Assert.True(Find("NoAuthorityWindow") != null && Find("PhotoWindow") == null);
        // A "true" save result opens the photo window. The OK button closes both windows.
        Get<TakePhoto>("UIManager").ShowSaveResult("true");
        Assert.NotNull(Find("PhotoWindow"));
        Tap("NoAuthorityWindowOK");
        Assert.True(Find("NoAuthorityWindow") == null && Find("PhotoWindow") == null);
        // On Android the saved photo is handed to the gallery's media scanner as an intent.
        Application.platform = RuntimePlatform.Android;
        Tap("PhotoButton");
        Frames(1);
        // The saved photo is picked out by the file URL in the log and deleted so no photo stays
        // on disk.
        string saved = Directory.GetFiles("/sdcard/DCIM/ARphoto", "ARphoto-*.png").Single(f => Log.Contains("file://" + f + ")"));
        File.Delete(saved);
        Assert.Contains("Android: sendBroadcast(android.content.Intent(android.intent.action.MEDIA_SCANNER_SCAN_FILE, android.net.Uri.parse(file://" + saved + ")))", Log);
    }

    [Fact]
    public void SceneButtonsReloadMainAndOpenStartAndAnUnknownSceneChangesNothing()
    {
        OpenMain();
        // Home and Reload both load Main again, so the old UIManager is gone and a new one exists.
        foreach (var button in new[] { "HomeButton", "ReloadButton" })
        {
            var old = Find("UIManager");
            Tap(button);
            Assert.True(old == null && Find("UIManager") != null && Find("UIManager") != old);
            Assert.Equal("Main", SceneManager.GetActiveScene().name);
        }
        var tools = Get<LoadScene>("SceneTools");
        var ui = Find("UIManager");
        // Asking for the Help scene only logs a load error, and the same UIManager stays.
        tools.toHelpScene();
        Assert.Contains("Error: Scene 'Help' couldn't be loaded", Log);
        Assert.True(ui != null && ui == Find("UIManager"));
        // Back opens Start. UIManager.LoadScene also reaches Start.
        Tap("BackButton");
        Assert.True(SceneManager.GetActiveScene().name == "Start" && Find("StartButton") != null);
        Tap("StartButton");
        Get<UIManager>("UIManager").LoadScene("Start");
        Assert.Equal("Start", SceneManager.GetActiveScene().name);
        Tap("StartButton");
        tools = Get<LoadScene>("SceneTools");
        // With mGoScene set to "Start", toGoScene shows Main first. One frame later the active
        // scene is Start and no UIManager remains.
        tools.mGoScene = "Start";
        tools.toGoScene();
        Assert.Equal("Main", SceneManager.GetActiveScene().name);
        Frames(1);
        Assert.True(SceneManager.GetActiveScene().name == "Start" && Find("UIManager") == null);
    }

    [Fact]
    public void ExitShowsTheQuitPanelAndFinishesTheAndroidActivityAsTheBackKeyDoes()
    {
        OpenMain();
        int finishes = Finishes();
        // The back key does nothing when not on Android.
        Player.KeyDown(KeyCode.Escape);
        Frames(3);
        Assert.Null(Find("QuitPanel"));
        Application.platform = RuntimePlatform.Android;
        // On Android, the exit button shows the quit panel at once. The activity is finished only
        // on the second frame after the tap.
        Tap("ExitButton");
        var quit = Find("QuitPanel");
        Assert.NotNull(quit);
        Frames(1);
        Assert.Equal(finishes, Finishes());
        Frames(1);
        Assert.Equal(finishes + 1, Finishes());
        quit.SetActive(false);
        // The back key shows the hidden quit panel again and finishes the activity within two
        // frames.
        Player.KeyDown(KeyCode.Escape);
        Frames(2);
        Assert.True(quit.activeSelf);
        Assert.Equal(finishes + 2, Finishes());
    }

    [Fact]
    public void NetworkNoticeFollowsReachability()
    {
        OpenMain();
        Assert.Equal("", TextOf("NetworkNotice"));
        // After 100 frames at each reachability state, the notice reads "当前网络不可用！" when there is
        // no connection and is empty again over a carrier network.
        Application.internetReachability = NetworkReachability.NotReachable;
        Frames(100);
        Assert.Equal("当前网络不可用！", TextOf("NetworkNotice"));
        Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
        Frames(100);
        Assert.Equal("", TextOf("NetworkNotice"));
    }
}
