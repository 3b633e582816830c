// The host's part: the app's two scenes, built and wired as the editor's inspector would.
using EasyAR;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds each scene's objects in code and wires components to each other and to button handlers.
/// UIManager is the hub that most panels and buttons are handed to.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Maps scene names to their builders. Program calls this before loading "Start".
    /// </summary>
    public static void Register()
    {
        Player.RegisterScene("Start", BuildStart);
        Player.RegisterScene("Main", BuildMain);
    }

    /// <summary>
    /// Passing false to SetParent keeps the new object's local position rather than its world one,
    /// and a null parent makes it a root. Objects made inactive are skipped by Program's tap and
    /// screen commands.
    /// </summary>
    static GameObject Make(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    static T Add<T>(string name, Transform parent, bool active = true) where T : Component
    {
        return Make(name, parent, active).AddComponent<T>();
    }

    static Text Label(string name, Transform parent, string text = "")
    {
        var t = Add<Text>(name, parent);
        t.text = text;
        return t;
    }

    /// <summary>
    /// A button is an Image plus a Button on one object, with its label as a child Text named after
    /// it. So "tap NextButton" works by object name, and screen shows the label one level below.
    /// </summary>
    static Button Btn(string name, Transform parent, UnityAction onClick = null, string label = null)
    {
        var b = Add<Image>(name, parent).gameObject.AddComponent<Button>();
        if (onClick != null) b.onClick.AddListener(onClick);
        if (label != null) Label(name + "Text", b.transform, label);
        return b;
    }

    /// <summary>
    /// Builds the start screen. The button calls CopyARBundle.LoadScene; that component is given
    /// "Main" as its next scene and the Message text as its msg.
    /// </summary>
    static void BuildStart()
    {
        var canvas = Make("Canvas", null).transform;
        var copy = Add<CopyARBundle>("CopyARBundle", canvas);
        copy.nextScene = "Main";
        copy.msg = Label("Message", canvas);
        Btn("StartButton", canvas, copy.LoadScene, "开始");
    }

    /// <summary>
    /// Builds the AR roots first and then the Canvas UI, handing almost every UI piece to UIManager
    /// or to the panel that holds it. Buttons made with a null handler, such as More, Search,
    /// Close, Yes and No, get no listener here.
    /// </summary>
    static void BuildMain()
    {
        var ar = Make("ARBundle", null);
        ar.AddComponent<ARBundleBehaviour>().AutoLoadARItem = true;
        ar.AddComponent<ARTargetConstructor>();
        var easyAR = Make("EasyAR", null);
        easyAR.AddComponent<EasyARBehaviour>().Key = "";
        easyAR.AddComponent<ImageTrackerBehaviour>();
        var browser = Add<ARItemBrowser>("Browser", null);
        browser.AutoLoadARItem = true;
        browser.gameObject.AddComponent<GimbalRotation>().sensitivity = 50;
        var tools = Make("SceneTools", null);
        var loadScene = tools.AddComponent<LoadScene>();
        var reload = tools.AddComponent<ReloadScene>();

        var canvas = Make("Canvas", null).transform;
        var ui = Add<UIManager>("UIManager", canvas);
        // AndroidBackAction, the AudioSource and later TakePhoto all sit on the UIManager object
        // itself.
        ui.gameObject.AddComponent<AndroidBackAction>();
        ui.source = ui.gameObject.AddComponent<AudioSource>();
        ui.browser = browser;
        ui.bg = Add<RawImage>("Background", canvas).gameObject;
        var cam = Add<RawImage>("WebCamera", canvas);
        cam.gameObject.AddComponent<WebCamera>();
        ui.webCamera = cam.gameObject;
        Label("Title", canvas).gameObject.AddComponent<TitleTxt>().browser = browser;
        Label("NetworkNotice", canvas).gameObject.AddComponent<InternetChecker>();
        var scanFrame = Add<Image>("ScanFrame", canvas);
        scanFrame.gameObject.AddComponent<ScanningFrame>();

        // The bottom controls.
        var bottom = Make("BottomUI", canvas).transform;
        // The bottom bar's object is UIManager's btnGrond and, further down, the bundle panel's
        // btnGroup. It is also listed in TakePhoto.hiddenUI and UIManager.autoHiddenUI, so every
        // button under it is affected together.
        ui.btnGrond = bottom.gameObject;
        Btn("PrevButton", bottom, ui.PrevARItem, "上一个");
        Btn("NextButton", bottom, ui.NextARItem, "下一个");
        ui.moreBtn = Btn("MoreButton", bottom, null, "更多");
        Btn("ChineseButton", bottom, ui.PlayAudioCh, "中文");
        Btn("EnglishButton", bottom, ui.PlayAudioEn, "英文");
        var parents = Btn("ParentsButton", bottom, ui.PlayAudioTap, "家长必读");
        // DynamicBtn sits on the bar and gets the browser, plus the Parents button as its tapBtn.
        var dynamicBtn = bottom.gameObject.AddComponent<DynamicBtn>();
        dynamicBtn.browser = browser;
        dynamicBtn.tapBtn = parents.gameObject;
        Btn("CyclopediaButton", bottom, ui.PlayAudioCyclopedia, "百科");
        Btn("CommonButton", bottom, ui.PlayAudioCommon, "常识");
        Btn("StoryButton", bottom, ui.PlayAudioStory, "故事");
        Btn("DescriptionButton", bottom, ui.OpenIntroducePanel, "介绍");
        Btn("SwitchCameraButton", bottom, ui.SwitchCamera, "切换摄像头");
        Btn("CloseCameraButton", bottom, ui.CloseCamera, "关闭摄像头");
        Btn("OpenCameraButton", bottom, ui.OpenCameraByAndroid, "打开摄像头");
        // scanFrame is not public, so it is set by reflection. If the field is renamed, GetField
        // returns null and building Main throws here.
        var scanToggle = bottom.gameObject.AddComponent<ShowOrHideScanFrame>();
        typeof(ShowOrHideScanFrame).GetField("scanFrame", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(scanToggle, scanFrame.gameObject);
        Btn("ScanFrameButton", bottom, scanToggle.onButtonClick, "扫描框");
        Btn("ExitButton", bottom, ui.ExitUnityToApp, "退出");
        // Lambdas supply the fixed argument that these handlers take.
        Btn("BackButton", bottom, () => ui.BackUpScene("Start"), "返回");
        Btn("ReloadButton", bottom, () => reload.ResetScene(""), "重置");
        Btn("HomeButton", bottom, loadScene.toMainScene, "主页");
        // The listener is added only after the component exists, because it must bind to that
        // instance's OnClick. Clip gives the script an Animation that holds a clip under the given
        // name.
        var click = Btn("AnimatedButton", bottom, null, "动画");
        click.gameObject.AddComponent<playAnimation>().ani = Clip(click.gameObject, "clickAnimation");
        click.onClick.AddListener(click.GetComponent<playAnimation>().OnClick);
        var options = Btn("OptionsButton", bottom, null, "选项");
        options.gameObject.AddComponent<playFiveButtonsAnimation>().ani = Clip(options.gameObject, "OptionsClickAnimation");
        options.onClick.AddListener(options.GetComponent<playFiveButtonsAnimation>().OnClick);

        // Search.
        var field = Add<InputField>("SearchField", canvas);
        ui.searchInputField = field;
        var search = field.gameObject.AddComponent<ARSearchField>();
        search.uiManager = ui;
        search.browser = browser;
        // The search button is a child of the Canvas, not of the bottom bar or the field, so it is
        // outside both autoHiddenUI entries.
        search.searchBtn = Btn("SearchButton", canvas, null, "搜索");

        // The category panel.
        var typePanel = Add<ARTypePanel>("TypePanel", canvas);
        ui.arTypePanel = typePanel.gameObject;
        var typeContent = Make("TypeContent", typePanel.transform).transform;
        typePanel.content = typeContent;
        // LocalToggle joins the group on the content object, so only one toggle in that group can
        // be on at a time.
        typePanel.toggleGroup = typeContent.gameObject.AddComponent<ToggleGroup>();
        typePanel.localToggle = Add<Toggle>("LocalToggle", typeContent);
        typePanel.localToggle.group = typePanel.toggleGroup;
        Label("LocalToggleText", typePanel.localToggle.transform, "本地");
        // TypeItem is made inactive and given to the panel as arTypeItem, with its sub-objects
        // already wired to its fields.
        var typeItem = Add<ARTypeItem>("TypeItem", typePanel.transform, false);
        typeItem.typeName = Label("TypeName", typeItem.transform);
        typeItem.shadow = Label("TypeShadow", typeItem.transform);
        typeItem.thumbnail = Add<RawImage>("TypeThumbnail", typeItem.transform);
        typeItem.toggle = typeItem.gameObject.AddComponent<Toggle>();
        typePanel.arTypeItem = typeItem.gameObject;

        // The list panel and its row template.
        var panel = Add<ARBundlePanel>("ARBundlePanel", canvas);
        ui.arBundlePanel = panel;
        // These two buttons belong to the bundle panel but are placed on the bottom bar, which is
        // also the panel's btnGroup.
        panel.LocalBtn = Btn("LocalButton", bottom, null, "已下载");
        panel.shopBtn = Btn("ShopButton", bottom, () => ui.ShowARItemPanel("在线资源"), "商店");
        panel.btnGroup = bottom.gameObject;
        // ShowPanel starts inactive, with the title, both scroll views, the messages and Close
        // under it. ScrollView2 and UpperMsgGround start inactive too.
        var shown = Make("ShowPanel", panel.transform, false).transform;
        panel.showARBundlePanel = shown.gameObject;
        panel.panelTitle = Label("PanelTitle", shown);
        panel.scrollRect = Add<ScrollRect>("ScrollView", shown);
        panel.content = Make("Content", panel.scrollRect.transform).transform;
        panel.scrollRect2 = Add<ScrollRect>("ScrollView2", shown, false);
        panel.content2 = Make("Content2", panel.scrollRect2.transform).transform;
        panel.upperMsgGround = Make("UpperMsgGround", shown, false);
        panel.upperMsg = Label("UpperMsg", panel.upperMsgGround.transform);
        panel.messageBox = Label("MessageBox", shown);
        panel.closeBtn = Btn("CloseButton", shown, null, "关闭");
        panel.sandFilter = Make("SandFilter", panel.transform, false);
        // ConfirmWindow is active from the start, and Yes and No get no listeners here.
        panel.confirmWindow = Make("ConfirmWindow", panel.transform);
        panel.Yes = Btn("YesButton", panel.confirmWindow.transform, null, "是");
        panel.No = Btn("NoButton", panel.confirmWindow.transform, null, "否");
        // The row template starts inactive. Each row has a clickable thumbnail, two labelled
        // buttons, a progress text and slider, and an icon with two sprites that differ only by
        // name.
        var row = Add<ARItemPanel>("ARItemRow", panel.transform, false);
        row.thumbnail = Add<RawImage>("RowThumbnail", row.transform);
        row.thumbnailBtn = row.thumbnail.gameObject.AddComponent<Button>();
        row.nameText = Label("RowName", row.transform);
        row.leftBtn = Btn("RowLeftButton", row.transform);
        row.leftText = Label("RowLeftText", row.leftBtn.transform);
        row.rightBtn = Btn("RowRightButton", row.transform);
        row.rightText = Label("RowRightText", row.rightBtn.transform);
        row.progressText = Label("RowProgress", row.transform);
        row.progressSlider = Add<Slider>("RowSlider", row.transform);
        row.downloadIcon = Add<Image>("RowIcon", row.transform);
        row.downloaded = new Sprite { name = "downloaded" };
        row.noDownloaded = new Sprite { name = "noDownloaded" };
        panel.arItemPanel = row.gameObject;

        var download = Add<ARItemDownloadPanel>("DownloadPanel", canvas);
        ui.downloadPanel = download;
        download.thumbnail = Add<RawImage>("DownloadThumbnail", download.transform);
        download.cancelBtn = Btn("DownloadCancelButton", download.transform, null, "取消");
        download.progressText = Label("DownloadProgress", download.transform);
        download.progressSlider = Add<Slider>("DownloadSlider", download.transform);

        // The introduce panel starts inactive, and its close button calls
        // UIManager.CloseIntroducePanel.
        var intro = Add<IntroducePanel>("IntroducePanel", canvas, false);
        ui.introducePanel = intro;
        intro.content = Label("IntroduceText", intro.transform);
        Btn("IntroduceCloseButton", intro.transform, ui.CloseIntroducePanel, "关闭");

        var recommend = Add<ARRecommendPanel>("RecommendPanel", canvas);
        recommend.UiManager = ui;
        recommend.content = Make("RecommendContent", recommend.transform).transform;
        // An inactive tile template with a Button but no listener.
        var tile = Add<RawImage>("RecommendTile", recommend.transform, false);
        tile.gameObject.AddComponent<Button>();
        recommend.recommendItem = tile.gameObject;
        var left = Add<ScrollButton>("ScrollLeftButton", canvas);
        var right = Add<ScrollButton>("ScrollRightButton", canvas);
        right.direction = ScrollButton.Direction.Right;
        // Both scroll buttons share the recommend panel as view and its content as content; only
        // the right one is set to Right.
        foreach (var s in new[] { left, right })
        {
            s.scrollView = (RectTransform)recommend.transform;
            s.content = (RectTransform)recommend.content;
            s.speed = 10;
        }
        ((RectTransform)recommend.content).sizeDelta = new Vector2(1000, 100);
        ((RectTransform)recommend.transform).sizeDelta = new Vector2(400, 100);

        // The photo button and its popups.
        var photo = ui.gameObject.AddComponent<TakePhoto>();
        photo.hiddenUI = new[] { bottom.gameObject, recommend.gameObject };
        photo.androidWin = Make("AndroidPhotoWindow", canvas, false);
        photo.iOSWin = Make("PhotoWindow", canvas, false);
        photo.noAuthorityWin = Make("NoAuthorityWindow", canvas, false);
        // Each window gets an OK button named after it, such as PhotoWindowOK, and all of them
        // call HideWin.
        foreach (var win in new[] { photo.androidWin, photo.iOSWin, photo.noAuthorityWin })
            Btn(win.name + "OK", win.transform, photo.HideWin, "确定");
        Btn("PhotoButton", bottom, photo.Take, "拍照");

        // QuitPanel starts inactive, and autoHiddenUI lists the bottom bar and the search field.
        ui.quitPanel = Make("QuitPanel", canvas, false);
        ui.autoHiddenUI = new[] { bottom.gameObject, field.gameObject };
    }

    /// <summary>
    /// Adds an Animation holding one empty clip under the given name and returns it for a script's
    /// ani field.
    /// </summary>
    static Animation Clip(GameObject go, string clip)
    {
        var ani = go.AddComponent<Animation>();
        ani.AddClip(new AnimationClip(), clip);
        return ani;
    }
}
