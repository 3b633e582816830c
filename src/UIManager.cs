/*
 * Drives the AR item screen's interface around an ARItemBrowser. It plays per-item audio clips,
 * hides chosen UI after a stretch with no touch, switches the device camera, and toggles the
 * category panel. Four handlers run on each item switch in subscription order: stop audio,
 * autoplay the new item, collapse the category panel, close the introduction. Update shares timer
 * and isHideUI with touch input: touches reset the countdown and restore hidden graphics. Awake
 * passes this manager to the bundle and category panels before Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
public class UIManager : MonoBehaviour
{
    /// <summary>
    /// 当前场景道具浏览器
    /// </summary>
    public ARItemBrowser browser;
    /// <summary>
    /// 音频组件
    /// </summary>
    public AudioSource source;
    /// <summary>
    /// 背景图
    /// </summary>
    public GameObject bg;
    /// <summary>
    /// 摄像头
    /// </summary>
    public GameObject webCamera;
    /// <summary>
    /// AR道具面板脚本
    /// </summary>
    public ARBundlePanel arBundlePanel;
    /// <summary>
    /// AR道具分类面板
    /// </summary>
    public GameObject arTypePanel;
    /// <summary>
    /// 底部UI的父物体
    /// </summary>
    public GameObject btnGrond;
    /// <summary>
    /// 显示更多画面的Button
    /// </summary>
    public Button moreBtn;
    /// <summary>
    /// 下载进度UI
    /// </summary>
    public ARItemDownloadPanel downloadPanel;
    /// <summary>
    /// 介绍文本框
    /// </summary>
    public IntroducePanel introducePanel;
    /// <summary>
    /// 退出Unity后的面板
    /// </summary>
    public GameObject quitPanel;
    /// <summary>
    /// 会自动隐藏的UI
    /// </summary>
    public GameObject[] autoHiddenUI;
    /// <summary>
    /// 自动隐藏UI前的等待时间
    /// </summary>
    public float autoHideTime = 5f;
    /// <summary>
    /// Set through SetAutoHideUI. When false the countdown stops, but touches still restore and
    /// reset.
    /// </summary>
    private bool canHideUI = true;
    /// <summary>
    /// 是否在更多模式
    /// </summary>
    private bool isMoreMode;
    /// <summary>
    /// 是否在搜索模式
    /// </summary>
    private bool isSearchMode;
    /// <summary>
    /// 是否开启摄像头
    /// </summary>
    private bool isOpenCamera;
    /// <summary>
    /// Seconds left before auto-hide. Set to autoHideTime at Start and on every touch.
    /// </summary>
    private float timer;
    /// <summary>
    /// True while the autoHiddenUI graphics are disabled. It stops the countdown and gates the
    /// restore branch.
    /// </summary>
    private bool isHideUI = false;
    /// <summary>
    /// 搜索关键字
    /// </summary>
    public string searchKey;
    /// <summary>
    /// 搜索栏组件
    /// </summary>
    public InputField searchInputField;

    /// <summary>
    /// Read-only. Only SetSearchMode changes the value.
    /// </summary>
    public bool IsSearchMode
    {
        get { return isSearchMode; }
    }
    /// <summary>
    /// 绑定监听事件
    /// </summary>
    private void OnEnable()
    {
        // Multicast handlers run in subscription order, so the old clip is stopped before the new
        // item's clip is chosen and played.
        browser.OnARItemSwitch += StopAudio;
        browser.OnARItemSwitch += AutoPlayAudio;
        browser.OnARItemSwitch += LessBtn;
        browser.OnARItemSwitch += CloseIntroducePanel;
    }
    /// <summary>
    /// 移除监听事件
    /// </summary>
    private void OnDisable()
    {
        // The same four handlers must be removed, or a disabled manager would still react to the
        // browser's switches.
        browser.OnARItemSwitch -= StopAudio;
        browser.OnARItemSwitch -= AutoPlayAudio;
        browser.OnARItemSwitch -= LessBtn;
        browser.OnARItemSwitch -= CloseIntroducePanel;
    }
    /// <summary>
    /// 关闭音频
    /// </summary>
    /// <param name="item">要关闭的道具</param>
    private void StopAudio(ARItem item)
    {
        if (source.isPlaying)
        {
            source.Stop();
        }
    }

    /// <summary>
    /// Awake runs before every Start, so both panels hold this reference before they can call back
    /// into it.
    /// </summary>
    private void Awake()
    {
        if (arBundlePanel != null)
        {
            arBundlePanel.SetUiManager(this);
        }

        if (arTypePanel != null)
        {
            arTypePanel.GetComponent<ARTypePanel>().uiManager = this;
        }
        //不隐藏移动端的输入栏
        searchInputField.shouldHideMobileInput = false;
    }
    // Use this for initialization
    void Start()
    {
        // MoreBtn removes itself when clicked and LessBtn adds it back, so this first registration
        // is the only one made outside those two methods.
        if (moreBtn != null)
        {
            moreBtn.onClick.AddListener(MoreBtn);
        }
        //加载道具分类信息
        arTypePanel.GetComponent<ARTypePanel>().LoadTypeList();

        // The scene opens on the rear camera feed with the background hidden, and the countdown
        // starts from autoHideTime, e.g. 5 seconds.
        OpenCamera();
        timer = autoHideTime;
    }

    // Update is called once per frame
    void Update()
    {
        if (!introducePanel.IsActive)//只要介绍文本框没有打开的时候显示UI
        {
            if (canHideUI && !isHideUI)//如果要自动隐藏UI并且当前UI显示
            {
                // Frame time adds up to real time: at 60 fps about 300 frames pass before a
                // 5-second timer reaches zero.
                timer -= Time.deltaTime;//计时
                if (timer <= 0)//时间到
                {
                    isHideUI = true;
                    // Collapses the category panel first, which shows the bottom buttons again
                    // before they are hidden with the rest.
                    if (isMoreMode)
                    {
                        LessBtn();
                    }
                    for (int i = 0; i < autoHiddenUI.Length; i++)//隐藏数组里面的UI
                    {
                        // Only the graphic components are disabled and the GameObjects stay
                        // active, so their scripts keep running. GetComponentsInChildren skips
                        // inactive children by default, so children inactive at this moment stay
                        // untouched.
                        foreach (var item in autoHiddenUI[i].GetComponentsInChildren<Image>())//隐藏Image
                        {
                            item.enabled = false;
                        }
                        foreach (var item in autoHiddenUI[i].GetComponentsInChildren<RawImage>())//隐藏RawImage
                        {
                            item.enabled = false;
                        }
                        foreach (var item in autoHiddenUI[i].GetComponentsInChildren<Text>())//隐藏Text
                        {
                            item.enabled = false;
                        }
                    }
                }
            }
        }

        //手机只要手指触摸了屏幕UI就显示出来（触摸点需在屏幕宽度的80%以内）
        if (Input.touchCount > 0)
        {
            // Only touches in the left 80% restore the UI, e.g. at width 1080 a touch with x below
            // 864.
            if (Input.GetTouch(0).position.x < Screen.width * 0.8f && isHideUI)
            {
                isHideUI = false;
                for (int i = 0; i < autoHiddenUI.Length; i++)
                {
                    foreach (var item in autoHiddenUI[i].GetComponentsInChildren<Image>())
                    {
                        item.enabled = true;
                        //恢复显示按钮时，需要重置一下Button组件，以免按钮失灵
                        if (item.GetComponent<Button>() != null)
                        {
                            // Toggling the Button off and on refreshes its state after its Image
                            // was re-enabled.
                            item.GetComponent<Button>().enabled = false;
                            item.GetComponent<Button>().enabled = true;
                        }
                    }
                    foreach (var item in autoHiddenUI[i].GetComponentsInChildren<RawImage>())
                    {
                        item.enabled = true;
                    }
                    foreach (var item in autoHiddenUI[i].GetComponentsInChildren<Text>())
                    {
                        item.enabled = true;
                    }
                }
            }
            // Every touch, wherever it lands and even when nothing is hidden, restarts the
            // countdown, so the UI stays up while the user keeps touching.
            timer = autoHideTime;
        }
    }

    /// <summary>
    /// 设置UI以及按钮是否自动消失
    /// </summary>
    /// <param name="flag"></param>
    public void SetAutoHideUI(bool flag)
    {
        canHideUI = flag;
    }

    /// <summary>
    /// 自动播放音频（滑动道具后）
    /// </summary>
    /// <param name="item">要播放音频的道具</param>
    public void AutoPlayAudio(ARItem item)
    {
        // This overload matches the OnARItemSwitch handler signature. It ignores the item and
        // plays from browser.CurrentARItem.
        AutoPlayAudio();
    }
    /// <summary>
    /// 自动播放音频（滑动道具后）
    /// </summary>
    public void AutoPlayAudio()
    {
        // Nothing plays without an audio source, a browser and a current item.
        if (source == null || browser == null || browser.CurrentARItem == null)
        {
            return;
        }
        //添加了家长音频优先播放
        if (browser.CurrentARItem.AudioTap != null)
        {
            // The AudioTap clip is preferred; AudioCn is used only when the item has no AudioTap.
            source.clip = browser.CurrentARItem.AudioTap;
        }
        else { 
            source.clip = browser.CurrentARItem.AudioCn;
        }

        source.Play();
    }

    /// <summary>
    /// 播放/暂停 音频按钮 家长必读点击触发
    /// </summary>
    public void PlayAudioTap()
    {
        if (source == null || browser == null || browser.CurrentARItem == null)
        {
            return;
        }
        //正在播放的就暂停播放，不在播放的就播放
        if (source.isPlaying && (source.clip == browser.CurrentARItem.AudioTap))
        {
            source.Stop();
            return;
        }
        source.clip = browser.CurrentARItem.AudioTap;
        source.Play();
    }
    /// <summary>
    /// 播放/暂停 音频按钮 百科必读点击触发
    /// </summary>
    public void PlayAudioCyclopedia()
    {
        if (source == null || browser == null || browser.CurrentARItem == null)
        {
            return;
        }
        //正在播放的就暂停播放，不在播放的就播放
        if (source.isPlaying && (source.clip == browser.CurrentARItem.AudioCyclopedia))
        {
            source.Stop();
            return;
        }
        source.clip = browser.CurrentARItem.AudioCyclopedia;
        source.Play();
    }

    /// <summary>
    /// 播放/暂停 音频按钮
    /// </summary>
    public void PlayAudioCh()
    {
        if (source == null || browser == null || browser.CurrentARItem == null)
        {
            return;
        }
        //正在播放的就暂停播放，不在播放的就播放
        if (source.isPlaying && (source.clip == browser.CurrentARItem.AudioCn))
        {
            source.Stop();
            return;
        }
        source.clip = browser.CurrentARItem.AudioCn;
        source.Play();
    }

    /// <summary>
    /// 播放/暂停 音频按钮
    /// </summary>
    public void PlayAudioEn()
    {
        if (source == null || browser == null || browser.CurrentARItem == null)
        {
            return;
        }
        //正在播放的就暂停播放，不在播放的就播放
        if (source.isPlaying && (source.clip == browser.CurrentARItem.AudioEn))
        {
            source.Stop();
            return;
        }
        source.clip = browser.CurrentARItem.AudioEn;
        source.Play();
    }

    /// <summary>
    /// 播放/暂停 音频按钮 小百科点击触发
    /// </summary>
    public void PlayAudioCommon()
    {
        if (source == null || browser == null || browser.CurrentARItem == null)
        {
            return;
        }
        //正在播放的就暂停播放，不在播放的就播放
        if (source.isPlaying && (source.clip == browser.CurrentARItem.AudioCommon))
        {
            source.Stop();
            return;
        }
        source.clip = browser.CurrentARItem.AudioCommon;
        source.Play();
    }

    /// <summary>
    /// 播放/暂停 音频按钮 看图讲故事点击触发
    /// </summary>
    public void PlayAudioStory()
    {
        if (source == null || browser == null || browser.CurrentARItem == null)
        {
            return;
        }
        //正在播放的就暂停播放，不在播放的就播放
        if (source.isPlaying && (source.clip == browser.CurrentARItem.AudioStory))
        {
            source.Stop();
            return;
        }
        source.clip = browser.CurrentARItem.AudioStory;
        source.Play();
    }

    /// <summary>
    /// 打开介绍文本框
    /// </summary>
    public void OpenIntroducePanel()
    {
        if (introducePanel == null || browser.CurrentARItem == null)
        {
            return;
        }
        // The item's description is shown with a newline appended.
        introducePanel.Open(browser.CurrentARItem.description + "\n");
    }
    /// <summary>
    /// 关闭介绍文本框
    /// </summary>
    public void CloseIntroducePanel()
    {
        if (introducePanel == null || browser.CurrentARItem == null)
        {
            return;
        }
        introducePanel.Close();
    }
    public void CloseIntroducePanel(ARItem item)
    {
        // On a switch the panel closes only when the browser reports no deletion; otherwise it
        // stays open.
        if (!browser.IsDeleteARItem()) 
            CloseIntroducePanel();
    }
    /// <summary>
    /// 跳转到上一个道具
    /// </summary>
    public void PrevARItem()
    {
        if (browser == null)
        {
            return;
        }
        browser.PrevARItem();
    }
    /// <summary>
    /// 跳转到下一个道具
    /// </summary>
    public void NextARItem()
    {
        if (browser == null)
        {
            return;
        }
        browser.NextARItem();
    }
    /// <summary>
    /// 加载目标场景（字符串加载）
    /// </summary>
    /// <param name="sceneName"></param>
    public void LoadScene(string sceneName)
    {
        SceneManager.LoadScene(sceneName);
    }
    /// <summary>
    /// 重写加载上一级场景方法，发现浏览器标志为true时，返回ARBundle
    /// </summary>
    /// <param name="sceneName"></param>
    public void BackUpScene(string sceneName)
    {
        //如果处于浏览模式，那么就直接显示本地的模型浏览
        if (arBundlePanel != null && arBundlePanel.IsBrowseMode == true)
        {
            // In browse mode the back action returns to the local item list and skips the scene
            // change.
            arBundlePanel.ShowLocalARItem();
            return;
        }

        LoadScene(sceneName);
    }

    /// <summary>
    /// 按钮调用
    /// 切换摄像头
    /// </summary>
    public void SwitchCamera()
    {
        // The stored flag is passed as isFront: after Start it is true, so the first switch opens
        // the front camera and sets it false; the next switch opens the rear camera and sets it
        // true again.
        OpenCamera(isOpenCamera);
    }

    /// <summary>
    /// 打开摄像头---TRUE 前置摄像头 --FALSE 后置摄像头
    /// </summary>
    public void OpenCamera(bool isFront)
    {
        isOpenCamera = !isFront;
        // StopCamera deactivates the camera object, and PlayCamera reactivates it before starting
        // its coroutine.
        webCamera.GetComponent<WebCamera>().StopCamera();
        webCamera.GetComponent<WebCamera>().PlayCamera(isFront);
        bg.SetActive(false);
    }

    /// <summary>
    /// 开启摄像头，默认打开后置摄像头
    /// </summary>
    /// 
    public void OpenCamera()
    {
        isOpenCamera = true;
        // Unlike the other two openers this one does not stop a running feed before starting.
        webCamera.GetComponent<WebCamera>().PlayCamera(false);
        bg.SetActive(false);
    }

    public void OpenCameraByAndroid()
    {
        // Opens the rear camera like OpenCamera(), but stops any running feed first.
        isOpenCamera = true;
        webCamera.GetComponent<WebCamera>().StopCamera();
        webCamera.GetComponent<WebCamera>().PlayCamera(false);
        bg.SetActive(false);
    }
    /// <summary>
    /// 关闭摄像头，打开开场面板
    /// </summary>
    public void CloseCamera()
    {
        isOpenCamera = false;
        // The background panel is shown in place of the camera feed.
        bg.SetActive(true);
        webCamera.GetComponent<WebCamera>().StopCamera();
    }
    /// <summary>
    /// 显示所有本地模型（浏览模式）
    /// </summary>
    public void ShowLocalARItem()
    {
        arBundlePanel.ShowLocalARItem();
    }

    public void ShowARItemPanel(string title)
    {
        arBundlePanel.ShowPanel(false, title);
    }

    /// <summary>
    /// 加载进度面板
    /// </summary>
    /// <param name="item">要下载的道具</param>
    public void ShowDownloadPanel(ARItem item)
    {
        // When DisplayARItemById returns false, the item is downloaded and the callback displays
        // it by id once done. When it returns true, any pending download is cancelled.
        if (!browser.DisplayARItemById(item.arId, true))
        {
            downloadPanel.Download(item, (ar) =>
            {
                browser.DisplayARItemById(ar.arId, true);
            });
        }
        else
        {
            downloadPanel.CancelDownload();
        }
    }
    /// <summary>
    /// 设置进度搜索状态
    /// </summary>
    /// <param name="flag">是否进入搜索状态</param>
    public void SetSearchMode(bool flag)
    {
        this.isSearchMode = flag;
    }
    /// <summary>
    /// 点击更多按钮切换面板
    /// </summary>
    private void MoreBtn()
    {
        // Swaps the bottom buttons for the category panel and shows the local items. The click
        // listener is removed so further clicks do nothing until LessBtn adds it back.
        btnGrond.SetActive(false);
        arTypePanel.SetActive(true);
        arTypePanel.GetComponent<ARTypePanel>().ResetToggles();//重置Toggle状态
        moreBtn.onClick.RemoveListener(MoreBtn);
        ShowLocalARItem();
        isMoreMode = true;
    }
    /// <summary>
    /// 关闭道具分类面板，恢复底部按钮
    /// </summary>
    public void LessBtn()
    {
        btnGrond.SetActive(true);
        arTypePanel.SetActive(false);
        // LessBtn also runs on every item switch and auto-hide, so the listener is removed before
        // it is added and the button never holds two.
        moreBtn.onClick.RemoveListener(MoreBtn);
        moreBtn.onClick.AddListener(MoreBtn);
        isMoreMode = false;
    }

    public void LessBtn(ARItem item)
    {
        // This overload matches the item-switch handler signature; the item is unused.
        LessBtn();
    }
    /// <summary>
    /// 退出应用
    /// </summary>
    public void ExitUnityToApp()
    {
        // The quit panel is shown before the coroutine starts.
        quitPanel.SetActive(true);
        StartCoroutine(ExitAppView());
    }
    private IEnumerator ExitAppView()
    {
        //等待2帧，保证Y面板先执行，原因是onEnable优先级的问题
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        // Android finishes the current activity through UnityPlayer's currentActivity. On other
        // platforms only the quit panel appears.
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            jo.Call("finish");
        }
    }
}
