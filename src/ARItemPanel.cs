/*
 * Displays one AR bundle entry with its thumbnail, name and download state, and routes taps to
 * downloading, cancelling, deleting or displaying that bundle through the ARBundleManager
 * singleton. SetProperty supplies id, mode and the owning ARBundlePanel, and must run before
 * Start, which reads them to pick the initial state. Local and Update modes set up fixed button
 * actions; otherwise the panel checks whether the bundle is already downloaded, then whether a
 * download is running, and if neither, arms the thumbnail to start one. While a download is
 * tracked, Update polls its progress, and the downloader's OnDownloaded or OnCancel events switch
 * the panel back to a displayable or downloadable state.
 */
using UnityEngine;
using UnityEngine.UI;

public class ARItemPanel : MonoBehaviour
{
    /// <summary>
    /// Start branches only on Local and Update; Default and Web both take the
    /// downloaded/downloading/not-downloaded path.
    /// </summary>
    public enum Mode
    {
        Default,
        Web,
        Local,
        Update
    }

    /// <summary>
    /// Key passed to every ARBundleManager call and to the ARBundlePanel callbacks; set through
    /// SetProperty.
    /// </summary>
    [HideInInspector]
    public int id;
    public RawImage thumbnail;
    public Text nameText;
    public Text leftText;
    public Button leftBtn;
    public Text rightText;
    public Button rightBtn;
    public Text progressText;
    public Slider progressSlider;
    public Button thumbnailBtn;

    /// <summary>
    /// Swapped between the downloaded and noDownloaded sprites as the bundle's state changes.
    /// </summary>
    public Image downloadIcon;
    public Sprite downloaded;
    public Sprite noDownloaded;

    private Mode mode;
    /// <summary>
    /// Non-null while this panel follows an active download for id; OnDownloaded sets it back to
    /// null, which stops the progress polling in Update.
    /// </summary>
    private ARBundleDownloader<ARItem> downloader;
    private ARBundlePanel arBundlePanel;
    private CoroutineManager cm;

    void Start()
    {
        if (mode == Mode.Local)
        {
            SetLocalMode();
            return;
        }
        if (mode == Mode.Update)
        {
            SetUpdateMode();
            return;
        }
        // The downloaded check comes first so that a finished bundle is never shown as in
        // progress.
        if (CheckDownloaded()) return;
        if (CheckDownloading()) return;

        // Reached only when the bundle is neither stored nor downloading: progress is hidden and a
        // thumbnail tap starts the download.
        leftBtn.interactable = false;
        if (thumbnailBtn != null)
        {
            // Listeners are cleared before adding so that repeated state switches never stack
            // several handlers on one click.
            thumbnailBtn.onClick.RemoveAllListeners();
            thumbnailBtn.onClick.AddListener(Download);
        }
        progressText.gameObject.SetActive(false);
        progressSlider.gameObject.SetActive(false);
    }

    private void Update()
    {
        // Example: a Progress of 0.374 shows "37%", because the cast truncates, and sets the
        // slider to 0.374.
        if (downloader != null && downloader.IsDownloading)
        {
            progressText.text = "" + (int)(downloader.Progress * 100f) + "%";
            progressSlider.value = downloader.Progress;
        }
    }

    /// <summary>
    /// 设置AR图片列表的属性
    /// </summary>
    public void SetProperty(int id, string name, Texture2D thumbnail, ARBundlePanel arBundlePanel, CoroutineManager cm, Mode mode)
    {
        // The thumbnail argument is assigned even when null; the loaded texture can replace it
        // later through OnThumbnailTextureLoaded.
        this.id = id;
        if (nameText != null)
        {
            nameText.text = name;
        }
        this.thumbnail.texture = thumbnail;
        this.arBundlePanel = arBundlePanel;
        this.cm = cm;
        this.mode = mode;
    }

    public void SetProperty(Transform parent, ARItem item, ARBundlePanel arBundlePanel, CoroutineManager cm, Mode mode)
    {
        // GetThumbnail returns the texture to show now, and the callback swaps in the loaded
        // texture once the coroutine manager finishes loading it.
        SetProperty(item.arId, item.name, item.GetThumbnail(cm, OnThumbnailTextureLoaded), arBundlePanel, cm, mode);
    }

    void OnThumbnailTextureLoaded(Texture2D tx)
    {
        if (thumbnail != null)
        {
            thumbnail.texture = tx;
        }
    }

    void Download()
    {
        DownloadCallback();
    }

    /// <summary>
    /// OnCancel is subscribed before cancelling so that the cancel notification reaches this panel
    /// and resets its UI.
    /// </summary>
    void CancelDownload()
    {
        if (downloader != null)
        {
            downloader.OnCancel += OnCancel;
            downloader.CancelDownload();
        }
    }

    /// <summary>
    /// Asks the manager to start the download, then calls CheckDownloading at once to attach to the
    /// new downloader and switch the panel into progress display.
    /// </summary>
    void DownloadCallback()
    {
        Debug.Log("开始下载：" + id);
        ARBundleManager<ARItem>.Instance.DownloadARBundle(id, true);
        CheckDownloading();
    }

    bool CheckDownloaded()
    {
        if (ARBundleManager<ARItem>.Instance.IsDownloadedARBundle(id))
        {
            // Null is passed because the handler never reads its argument; it only switches the UI
            // to the downloaded state.
            OnDownloaded(null);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns true when the manager has a downloader for id; in that case it subscribes to
    /// completion, turns the right button into the cancel control, disables thumbnail taps and
    /// shows the progress widgets.
    /// </summary>
    bool CheckDownloading()
    {
        downloader = ARBundleManager<ARItem>.Instance.GetARBundleDownloader(id);
        if (downloader != null)
        {
            downloader.OnDownloaded += OnDownloaded;

            if (leftText != null)
            {
                leftText.gameObject.SetActive(false);
            }
            if (rightText != null)
            {
                rightText.text = "取消";
            }
            if (rightBtn != null)
            {
                rightBtn.gameObject.SetActive(true);
                rightBtn.onClick.RemoveAllListeners();
                rightBtn.onClick.AddListener(CancelDownload);
                // While a download runs the right button sits at x 77.45; Local and Update modes
                // move it to x 0.
                rightBtn.transform.localPosition = new Vector3(77.45f, rightBtn.transform.localPosition.y, rightBtn.transform.localPosition.z);
            }
            if (thumbnailBtn != null)
            {
                thumbnailBtn.onClick.RemoveAllListeners();
            }
            if (leftBtn != null)
            {
                leftBtn.gameObject.SetActive(true);
            }
            if (progressText != null)
                progressText.gameObject.SetActive(true);
            if (progressSlider != null)
                progressSlider.gameObject.SetActive(true);

            return true;
        }
        return false;
    }

    /// <summary>
    /// Hides the buttons and progress, and rebinds the thumbnail so a tap asks arBundlePanel to
    /// display this item.
    /// </summary>
    private void OnDownloaded(ARItem arItem)
    {
        if (rightText != null)
        {
        }
        if (rightBtn != null)
        {
            rightBtn.gameObject.SetActive(false);
            rightBtn.onClick.RemoveListener(CancelDownload);
        }
        if (leftBtn != null)
        {
            leftBtn.gameObject.SetActive(false);
        }
        downloadIcon.sprite = downloaded;
        if (thumbnailBtn != null)
        {
            thumbnailBtn.onClick.RemoveAllListeners();
            thumbnailBtn.onClick.AddListener(() => { arBundlePanel.DisplayARItem(id); });
        }
        if (progressText != null)
            progressText.gameObject.SetActive(false);
        if (progressSlider != null)
            progressSlider.gameObject.SetActive(false);
        downloader = null;
    }

    /// <summary>
    /// Returns the panel to the not-downloaded state; progress is reset to 0 so that a later
    /// download starts its display from zero.
    /// </summary>
    private void OnCancel(string obj)
    {
        if (rightBtn != null)
        {
            rightBtn.gameObject.SetActive(false);
            rightBtn.onClick.RemoveListener(CancelDownload);
        }

        downloadIcon.sprite = noDownloaded;
        if (thumbnailBtn != null)
        {
            thumbnailBtn.onClick.RemoveAllListeners();
            thumbnailBtn.onClick.AddListener(Download);
        }
        if (leftBtn != null)
        {
            leftBtn.gameObject.SetActive(false);
        }
        if (progressText != null)
            progressText.text = "0%";
        if (progressSlider != null)
            progressSlider.value = 0;
        if (progressText != null)
            progressText.gameObject.SetActive(false);
        if (progressSlider != null)
            progressSlider.gameObject.SetActive(false);
        Debug.Log("Cancel arId: " + id + " Download:" + obj);
    }

    /// <summary>
    /// The right button opens arBundlePanel's confirm window with Delete as the confirm action, and
    /// the thumbnail displays the stored item.
    /// </summary>
    void SetLocalMode() 
    {
        if (progressText != null)
            progressText.gameObject.SetActive(false);
        if (progressSlider != null)
            progressSlider.gameObject.SetActive(false);
        if (rightText != null)
        {
            rightBtn.gameObject.SetActive(true);
            rightText.text = "删除";
            rightBtn.transform.localPosition = new Vector3(0f, rightBtn.transform.localPosition.y, rightBtn.transform.localPosition.z);
        }
        if (rightBtn != null)
        {
            rightBtn.onClick.AddListener(() => { arBundlePanel.PopupConfirmWindow(id, Delete); });
        }
        downloadIcon.sprite = downloaded;
        if (thumbnailBtn != null)
        {
            thumbnailBtn.onClick.RemoveAllListeners();
            thumbnailBtn.onClick.AddListener(() => { arBundlePanel.DisplayARItem(id); });
        }
    }

    /// <summary>
    /// Both the right button and the thumbnail delete the stored bundle and then start a fresh
    /// download of the same id.
    /// </summary>
    void SetUpdateMode()
    {
        if (progressText != null)
            progressText.gameObject.SetActive(false);
        if (progressSlider != null)
            progressSlider.gameObject.SetActive(false);
        if (rightText != null)
        {
            rightBtn.gameObject.SetActive(true);
            rightText.text = "更新";
            rightBtn.transform.localPosition = new Vector3(0f, rightBtn.transform.localPosition.y, rightBtn.transform.localPosition.z);
        }
        if (rightBtn != null)
        {
            rightBtn.onClick.AddListener(() => { Delete(); Download(); }); // 删除 + 下载
        }
        downloadIcon.sprite = noDownloaded;
        if (thumbnailBtn != null)
        {
            thumbnailBtn.onClick.RemoveAllListeners();
            thumbnailBtn.onClick.AddListener(() => { Delete(); Download(); });
        }
    }

  

    /// <summary>
    /// Only asks the manager to delete; this method changes no UI itself.
    /// </summary>
    void Delete()
    {
        Debug.Log("删除AR资源包："+id);
        ARBundleManager<ARItem>.Instance.DeleteARBundle(id);
    }
}
