/*
 * Logs the items that ARBundleManager reports, from both its local-load and web-list events.
 * Subscriptions exist only while the component is enabled. The public methods pass refresh,
 * search, download and delete requests straight to the manager, and LoadScene switches scenes by
 * name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Test_Manager : MonoBehaviour
{
    public Test_Manager()
    {
    }

    void OnEnable()
    {
        // Both handlers are removed in OnDisable, so a disabled manager no longer logs loads.
        ARBundleManager<ARItem>.Instance.OnARItemLoaded += OnARItemLoaded;
        ARBundleManager<ARItem>.Instance.OnWebARItemLoaded += OnWebARItemLoaded;
    }

    void OnDisable()
    {
        ARBundleManager<ARItem>.Instance.OnARItemLoaded -= OnARItemLoaded;
        ARBundleManager<ARItem>.Instance.OnWebARItemLoaded -= OnWebARItemLoaded;
    }

    private void OnARItemLoaded(List<ARItem> obj)
    {
        foreach (ARItem item in obj)
        {
            Debug.Log("arId:" + item.arId + " name:" + item.name);
        }
    }
    /// <summary>
    /// The web event delivers a wrapper, so its items come from ARItemList rather than a plain
    /// list.
    /// </summary>
    private void OnWebARItemLoaded(ARList<ARItem> obj)
    {
        foreach (ARItem item in obj.ARItemList)
        {
            Debug.Log("arId:" + item.arId + " name:" + item.name);
        }
    }

    public void RefreshARList(int typeId=-1)
    {
        // The default of -1 is passed through unchanged; the manager decides what it means.
        ARBundleManager<ARItem>.Instance.RefreshWebARList(typeId);
    }

    public void SearchARList(string name)
    {
        ARBundleManager<ARItem>.Instance.SearchWebARListByName(name);
    }

    public void DownLoad(int id)
    {
        ARBundleManager<ARItem>.Instance.DownloadARBundle(id, true);
    }

    public void LoadScene(string sceneName)
    {
        SceneManager.LoadScene(sceneName);
    }
    public void Delete(int id)
    {
        ARBundleManager<ARItem>.Instance.DeleteARBundle(id);
    }
    // Update is called once per frame
    void Update()
    {

    }
}
