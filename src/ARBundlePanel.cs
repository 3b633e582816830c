/*
 * Drives the resource-list panel. It listens to ARBundleManager<ARItem> for web lists, local lists
 * and update lists, and keeps the latest of each in fields. It rebuilds one ARItemPanel clone per
 * item under whichever scroll content is current. The mode field and the panel title decide how a
 * newly arrived list is shown, so the order of ShowLocalARItem, ShowWebARItem and the manager
 * events matters. SetUiManager must run before Start, because Start and most handlers read
 * UiManager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 资源下载界面
/// </summary>
public class ARBundlePanel : MonoBehaviour
{
    #region Inspector 参数设置
    public Transform content;
    public ScrollRect scrollRect;

    public Transform content2;
    public ScrollRect scrollRect2;

    public GameObject arItemPanel;
    public GameObject confirmWindow; // 确认窗口
    public Button Yes;
    public Button No;

    public Button LocalBtn; // 本地
    public Button shopBtn; // 在线

    public GameObject btnGroup;

    public Text messageBox;

    public Button closeBtn; // 关闭按钮

    public GameObject showARBundlePanel;
    public Text panelTitle;

    public GameObject sandFilter;

    public GameObject upperMsgGround;
    public Text upperMsg;
    #endregion

    /// <summary>
    /// Which list is being shown (Local, Web or Update); the load handlers read it to decide
    /// whether an incoming list should be displayed.
    /// </summary>
    private ARItemPanel.Mode mode;

    private bool isBrowseMode;
    public bool IsBrowseMode { get { return isBrowseMode; } }

    private List<GameObject> arItemPanelList = new List<GameObject>();

    /// <summary>
    /// Holds the single callback awaiting confirmation; a later PopupConfirmWindow replaces it.
    /// </summary>
    private System.Action waitingAction;

    private UIManager UiManager;

    private ARItemBrowser arItemBrowser;

    private CoroutineManager cm; // 协同器

    /// <summary>
    /// Spawned item panels are parented here; SwitchViewport points it at content or content2.
    /// </summary>
    private Transform curContent;

    void OnEnable()
    {
        // Subscribing only while enabled keeps a disabled panel from reacting to manager events;
        // OnDisable removes the same three handlers.
        ARBundleManager<ARItem>.Instance.OnWebARItemLoaded += OnWebArItemLoaded;
        ARBundleManager<ARItem>.Instance.OnARItemLoaded += OnArItemLoaded;
        ARBundleManager<ARItem>.Instance.OnARItemNeedUpdate += OnArItemNeedUpdate;
    }

    void OnDisable()
    {
        ARBundleManager<ARItem>.Instance.OnWebARItemLoaded -= OnWebArItemLoaded;
        ARBundleManager<ARItem>.Instance.OnARItemLoaded -= OnArItemLoaded;
        ARBundleManager<ARItem>.Instance.OnARItemNeedUpdate -= OnArItemNeedUpdate;
    }

    private void Start()
    {
        // This CoroutineManager is handed to every spawned ARItemPanel, so its events also reflect
        // routines started by the items.
        cm = new CoroutineManager(this, 4);
        cm.OnStartRoutine += OnStartRoutine;
        cm.OnStopRoutine += OnStopRoutine;
        cm.OnEndRoutine += OnEndRoutine;

        confirmWindow.SetActive(false);
        Yes.onClick.AddListener(YesAction);
        No.onClick.AddListener(NoAction);

        if (LocalBtn != null)
        {
            LocalBtn.onClick.AddListener(ShowLocalARItem);
        }

        if (shopBtn != null)
        {
            shopBtn.onClick.AddListener(ShowWebARItem);
        }

        if (closeBtn != null)
        {
            closeBtn.onClick.AddListener(ClosePanel);
            closeBtn.onClick.AddListener(UiManager.LessBtn);
        }

        curContent = content;
    }

    private void OnEndRoutine(int remain)
    {
        // sandFilter stays up until the remaining count reaches zero, whether routines end or are
        // stopped.
        if (remain <= 0) sandFilter.SetActive(false);
    }

    private void OnStopRoutine(int remain)
    {
        if (remain <= 0) sandFilter.SetActive(false);
    }

    private void OnStartRoutine()
    {
        sandFilter.SetActive(true);
    }

    void OnDestroy()
    {
        cm.OnStartRoutine -= OnStartRoutine;
        cm.OnStopRoutine -= OnStopRoutine;
        cm.OnEndRoutine -= OnEndRoutine;
    }

    void Update()
    {
    }

    public void SetUiManager(UIManager um)
    {
        UiManager = um;
        arItemBrowser = UiManager.browser;
    }

    List<ARItem> localARItem = new List<ARItem>();
    List<ARItem> currentARItems = new List<ARItem>();

    /// <summary>
    /// 显示从网络获取的ARItem资源
    /// </summary>
    /// <param name="arList"></param>
    public void OnWebArItemLoaded(ARList<ARItem> arList)
    {
        mode = ARItemPanel.Mode.Web;
        currentARItems = arList.ARItemList;

        // Kept so that an empty list can show the server message when the code is not 200.
        sysCode = arList.code;
        sysMsg = arList.message;

        SwitchViewport(1);

        // In search mode, exactly one hit closes the panel and opens the download panel. No hits
        // but some recommendations shows those in the second viewport. Anything else opens the
        // results panel, which the block below then fills.
        if (UiManager.IsSearchMode)
        {
            if (currentARItems.Count == 1)
            {
                ClosePanel();
                UiManager.ShowDownloadPanel(currentARItems[0]);
            }
            else if (currentARItems.Count <= 0 && arList.reARItemList.Count > 0)
            {
                currentARItems = arList.reARItemList;
                ShowPanel(true, "搜索结果");
                // ShowPanel has just spawned into content; after this switch the block below
                // spawns again into content2, and its clear removes the first batch.
                SwitchViewport(2);
            }
            else
            {
                ShowPanel(false, "搜索结果");
                upperMsgGround.SetActive(true);
            }
        }

        if (showARBundlePanel.activeInHierarchy)
        {
            // While the update list is open, an arriving web list does not replace it, and mode
            // goes back to Update.
            if (panelTitle.text == "可更新资源")
            {
                mode = ARItemPanel.Mode.Update;
            }
            else
            {
                SpawnARItemPanel(currentARItems, ARItemPanel.Mode.Web);
                mode = ARItemPanel.Mode.Web;
            }
        }
    }

    string sysMsg;
    int sysCode = 200;

    /// <summary>
    /// 显示本地已有的ARItem资源
    /// </summary>
    /// <param name="arItems"></param>
    public void OnArItemLoaded(List<ARItem> arItems)
    {
        localARItem = arItems;

        // During a search with the panel open, the current web results are spawned again.
        // Otherwise the local list is shown only if Local mode was chosen.
        if (UiManager.IsSearchMode && showARBundlePanel.activeInHierarchy)
        {
            SpawnARItemPanel(currentARItems, ARItemPanel.Mode.Web);
            mode = ARItemPanel.Mode.Web;
        }
        else
        {
            SwitchViewport(1);
            if (mode == ARItemPanel.Mode.Local)
            {
                currentARItems = localARItem;
                if (showARBundlePanel.activeInHierarchy)
                {
                    SpawnARItemPanel(currentARItems, ARItemPanel.Mode.Local);
                }
            }
            else if (arItems.Count <= 0)
            {
                ShowPanel(true, "推荐资源");
            }
        }
    }

    private void SwitchViewport(int index)
    {
        // Index 1 shows the main list scrolled to the top. Index 2 shows the recommendation list
        // with a not-found message built from UiManager.searchKey. Any other value changes
        // nothing.
        switch (index)
        {
            case 1:
                upperMsgGround.SetActive(false);
                upperMsg.gameObject.SetActive(false);
                scrollRect.gameObject.SetActive(true);
                scrollRect2.gameObject.SetActive(false);
                scrollRect.verticalNormalizedPosition = 1;
                curContent = content;
                break;
            case 2:
                upperMsgGround.SetActive(true);
                upperMsg.gameObject.SetActive(true);
                upperMsg.text = "没有搜索到“" + UiManager.searchKey + "”资源\n\n相关资源推荐:";
                scrollRect.gameObject.SetActive(false);
                scrollRect2.gameObject.SetActive(true);
                scrollRect2.verticalNormalizedPosition = 1;
                curContent = content2;
                break;
        }
    }

    private void OnArItemNeedUpdate(List<ARItem> arItems)
    {
        ShowPanel(true, "可更新资源");
        currentARItems = arItems;

        if (showARBundlePanel.activeInHierarchy)
        {
            SpawnARItemPanel(currentARItems, ARItemPanel.Mode.Update);
        }
    }

    /// <summary>
    /// The mode parameter hides the field; items get the value passed in.
    /// </summary>
    void SpawnARItemPanel(List<ARItem> arList, ARItemPanel.Mode mode)
    {
        ClearARItemPanel();

        if (arList.Count > 0)
        {
            if (messageBox != null)
            {
                messageBox.gameObject.SetActive(false);
                messageBox.text = string.Empty;
            }

            foreach (ARItem arItem in arList)
            {
                GameObject go = Instantiate(arItemPanel);
                go.transform.SetParent(curContent, false);
                go.SetActive(true);
                go.GetComponent<ARItemPanel>().SetProperty(curContent, arItem, this, cm, mode);
                arItemPanelList.Add(go);
            }
        }
        else if (messageBox != null)
        {
            messageBox.gameObject.SetActive(true);
            if (sysCode != 200)
            {
                messageBox.text = sysMsg;
            }
            else
            {
                messageBox.text = "没有找到对应的AR资源包！";
            }
        }
    }

    void ClearARItemPanel()
    {
        foreach (GameObject go in arItemPanelList)
        {
            // Destroy takes effect at the end of the frame, but the list is cleared now so the
            // next spawn starts empty.
            Destroy(go);
        }
        arItemPanelList.Clear();
    }

    public void ShowLocalARItem()
    {
        mode = ARItemPanel.Mode.Local;
        currentARItems = localARItem;
        // Reset so that an empty local list shows the default text rather than an old server
        // message.
        sysCode = 200;
        SwitchViewport(1);
        ShowPanel(true, "已下载资源");
    }

    public void ShowWebARItem()
    {
        mode = ARItemPanel.Mode.Web;
        // Only requests a refresh; the list appears when the manager raises OnWebARItemLoaded.
        ARBundleManager<ARItem>.Instance.RefreshWebARList(-1);
    }

    public void PopupConfirmWindow(int id, System.Action callback)
    {
        confirmWindow.SetActive(true);
        waitingAction = callback;
    }

    void YesAction()
    {
        if (waitingAction != null)
        {
            waitingAction();
            // Cleared after running so a repeated Yes does nothing. No closes the window but keeps
            // the callback until the next popup replaces it.
            waitingAction = null;
        }
        confirmWindow.SetActive(false);
    }

    void NoAction()
    {
        confirmWindow.SetActive(false);
    }

    public void DisplayARItem(int id)
    {
        // Does nothing until SetUiManager has supplied a browser.
        if (arItemBrowser == null) return;

        ClosePanel();
        arItemBrowser.DisplayARItemById(id, true);
    }

    public void ShowPanel(bool isShowARItem, string title)
    {
        showARBundlePanel.gameObject.SetActive(true);
        // UI auto-hide is turned off while the panel is open; ClosePanel turns it back on and
        // leaves search mode.
        UiManager.SetAutoHideUI(false);
        panelTitle.text = title;
        if (isShowARItem)
        {
            SpawnARItemPanel(currentARItems, mode);
        }
    }

    void ClosePanel()
    {
        showARBundlePanel.gameObject.SetActive(false);
        UiManager.SetAutoHideUI(true);
        UiManager.SetSearchMode(false);
    }
}
