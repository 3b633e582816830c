/*
 * Fills content with one tappable thumbnail for each recommended item from a web AR list load, and
 * opens the download panel for the tapped item. Start requests the recommended list, and the
 * handler is subscribed only while the panel is enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ARRecommendPanel : MonoBehaviour
{
    public Transform content;
    public GameObject recommendItem;

    public UIManager UiManager;

    List<ARItem> recommendList;
    CoroutineManager cm;
    void Start()
    {
        cm = new CoroutineManager(this, 4);
        ARBundleManager<ARItem>.Instance.RefreshRecomendARList();
    }

    void OnEnable()
    {
        ARBundleManager<ARItem>.Instance.OnWebARItemLoaded += OnWebArItemLoaded;
    }

    void OnDisable()
    {
        ARBundleManager<ARItem>.Instance.OnWebARItemLoaded -= OnWebArItemLoaded;
    }

    /// <summary>
    /// recommendList works as a once-only guard: after a load that yields at least one recommended
    /// item, later loads are ignored.
    /// </summary>
    void OnWebArItemLoaded(ARList<ARItem> arList)
    {
        if (recommendList != null)
        {
            return;
        }

        recommendList = new List<ARItem>();

        foreach (var arInfo in arList.ARItemList)
        {
            if(arInfo.recommend)
            {
                recommendList.Add(arInfo);
            }
        }

        if (recommendList.Count > 0) // 加载推荐项
        {
            foreach (var item in recommendList)
            {
                GameObject go = Instantiate(recommendItem);
                go.transform.SetParent(content, false);
                go.SetActive(true);
                // The returned texture is shown at once, and the lambda, capturing this
                // iteration's go, replaces it when the thumbnail finishes loading.
                go.GetComponent<RawImage>().texture = item.GetThumbnail(cm, (tx) => { go.GetComponent<RawImage>().texture = tx; });
                if(UiManager != null)
                {
                    go.GetComponent<Button>().onClick.AddListener(() => { UiManager.ShowDownloadPanel(item); });
                }
            }
        }
        else
        {
            // Reset to null when nothing was recommended so that the next load is processed again.
            recommendList = null;
        }
    }
}
