/*
 * Shows one bundle download with a thumbnail, a percentage and a slider, and hides itself when the
 * download finishes or is cancelled. Download starts the transfer through ARBundleManager<ARItem>,
 * fetches that bundle's downloader and subscribes to its completion. Update then polls the
 * downloader's progress each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class ARItemDownloadPanel : MonoBehaviour
{
    public RawImage thumbnail;

    public Button cancelBtn;

    public Text progressText;

    public Slider progressSlider;

    private int id;

    void Start()
    {
        cm = new CoroutineManager(this, 4);

        // The panel stays hidden after its first activation until Download shows it.
        gameObject.SetActive(false);
    }

    void Update()
    {
        if (downloader != null && downloader.IsDownloading)
        {
            // Progress is a fraction from 0 to 1, truncated to a whole percent; for example, 0.374
            // becomes "37%".
            progressText.text = string.Empty + (int)(downloader.Progress * 100) + "%";
            progressSlider.value = downloader.Progress;
        }
    }

    private bool isDownloading;
    private ARBundleDownloader<ARItem> downloader;
    private System.Action<ARItem> OnDownloadCallback;

    private CoroutineManager cm;

    public void Download(ARItem item, System.Action<ARItem> OnDownloadCallback)
    {
        if (isDownloading)
        {
            cancelBtn.onClick.RemoveAllListeners();
            CancelDownload();
        }

        gameObject.SetActive(true);
        id = item.arId;
        thumbnail.texture = item.GetThumbnail(cm, OnThumbnailTextureLoaded);
        this.OnDownloadCallback = OnDownloadCallback;
        progressText.text = "0%";
        progressSlider.value = 0;
        ARBundleManager<ARItem>.Instance.DownloadARBundle(id, true);
        // The downloader is looked up only after DownloadARBundle. If it is null, no completion
        // handler is attached.
        downloader = ARBundleManager<ARItem>.Instance.GetARBundleDownloader(id);
        cancelBtn.onClick.AddListener(CancelDownload);

        if (downloader != null)
        {
            downloader.OnDownloaded += OnDownloaded;
        }

        isDownloading = true;
    }

    void OnThumbnailTextureLoaded(Texture2D tx)
    {
        if (thumbnail != null)
        {
            thumbnail.texture = tx;
        }
    }

    void OnCancel(string msg)
    {
    }

    void OnDownloaded(ARItem arItem)
    {
        isDownloading = false;
        if (OnDownloadCallback != null)
        {
            OnDownloadCallback(arItem);
        }
        downloader = null;
        gameObject.SetActive(false);
    }

    public void CancelDownload()
    {
        if (downloader != null)
        {
            downloader.OnCancel += OnCancel;
            downloader.CancelDownload();
            downloader = null;
        }
        gameObject.SetActive(false);
    }
}
