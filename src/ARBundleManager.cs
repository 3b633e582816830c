/*
 * Provides one entry point per item type that wires an ARBundleHandler to a scene behaviour and
 * turns its callbacks into events. Init must run before the methods that use the handler, and only
 * its first call takes effect; that call also checks local items against the server. Downloads and
 * deletes mark the item set as not latest. When auto-load is on and a listener exists, they also
 * raise OnARItemLoaded again. ConstructARTarget turns the current items into scene targets through
 * a supplied builder, destroying the previous targets first.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using EasyAR;

public class ARBundleManager<T> where T : ARItemBase
{
    #region Fields

    bool isLatest;

    ARBundleHandler<T> arHandler;

    ARBundleBehaviour arBehaviour;

    ImageTrackerBehaviour imageTracker;

    /// <summary>
    /// After Init this refers to the handler's own ARItems list, so downloads and deletes in the
    /// handler show up here without copying.
    /// </summary>
    List<T> arItems = new List<T>();

    List<GameObject> arTargetList = new List<GameObject>();

    List<ARBundleType> arTypeList;

    #endregion

    #region Constructors
    private ARBundleManager()
    {
        InitModules();
    }

    #endregion

    #region Events

    public event Action<List<T>> OnARItemLoaded;

    public event Action<ARList<T>> OnWebARItemLoaded;

    public event Action<List<ARBundleType>> OnARTypeListLoaded;

    public event Action<List<T>> OnARItemNeedUpdate;

    #endregion

    #region Properties
    /// <summary>
    /// 表示已经下载的AR Bundle是否为最新的
    /// </summary>
    public bool IsLatest { get { return isLatest; } }

    /// <summary>
    /// 获取下载的ARItem的列表
    /// </summary>
    public List<T> ARItems { get { return arItems; } }

    /// <summary>
    /// 获取正在更新的AR包列表
    /// </summary>
    public ARList<T> WebARList { get { return arHandler.WebARList; } }

    /// <summary>
    /// 获取来自Web的AR类别
    /// </summary>
    public List<ARBundleType> ARTypeList { get { return arTypeList; } }


    #endregion

    #region Methods
    void InitModules()
    {

    }

    bool isAutoLoadARItem;

    static ARBundleManager<T> instance;

    public static ARBundleManager<T> Instance
    {
        // Created lazily on first access; the private constructor makes this the only way to get
        // an instance.
        get { return instance ?? (instance = new ARBundleManager<T>()); }
    }

    public bool Init(ARBundleBehaviour arBundleBehaviour)
    {
        bool result = false;

        // Later calls keep the first behaviour and handler and return false. They still rerun
        // Configure with the stored behaviour's settings.
        if (arBehaviour == null)
        {
            arBehaviour = arBundleBehaviour;
            result = true;

            arHandler = new ARBundleHandler<T>(arBehaviour);
            this.arItems = arHandler.ARItems;
            arHandler.CheckARItemUpdate(arItems, CheckARItemUpdateCallback);
        }

        Configure(arBehaviour);

        Debug.Log("ARBundleManager successfully initialized...");

        return result;
    }

    void Configure(ARBundleBehaviour arBundleBehaviour)
    {
        isAutoLoadARItem = arBundleBehaviour.AutoLoadARItem;
        arBehaviour.StartCoroutine(DelayInit());
    }

    IEnumerator DelayInit()
    {
        // Waiting until the end of the frame lets listeners that subscribe after Init in the same
        // frame receive the first OnARItemLoaded.
        yield return new WaitForEndOfFrame();
        if (isAutoLoadARItem && OnARItemLoaded != null)
        {
            LoadARItem();
        }
    }

    /// <summary>
    /// 加载ARItems
    /// </summary>
    public void LoadARItem()
    {
        // Raised without a null check, so a listener must be subscribed before this is called
        // directly.
        OnARItemLoaded(this.arItems);
        isLatest = true;
    }

    public void ConstructARTarget(ARTargetBuilderBase<T> arTargetBuilder)
    {
        RemoveAllARTarget();

        // The tracker is looked up once and cached for later calls.
        if (imageTracker == null)
            imageTracker = UnityEngine.Object.FindObjectOfType<ImageTrackerBehaviour>();
        // With no items, the builder is not called and the target list stays empty.
        if (arItems.Count > 0)
            arTargetList.AddRange(arTargetBuilder.ConstructARTarget(arItems, imageTracker));
    }

    public void RemoveAllARTarget()
    {
        if (arTargetList.Count > 0)
        {
            foreach (var item in arTargetList)
            {
                UnityEngine.Object.Destroy(item);
            }
        }
        arTargetList.Clear();
    }

    /// <summary>
    /// 通过id下载一个ARBundle文件
    /// </summary>
    public void DownloadARBundle(int id, bool isLocalSave)
    {
        arHandler.DownloadARBundleById(id, isLocalSave, DownloadARBundleCallback);
    }
    /// <summary>
    /// 下载ARBundle的回调函数
    /// </summary>
    void DownloadARBundleCallback(T item)
    {
        // Cleared first; LoadARItem sets it back to true if auto-load reloads the items.
        isLatest = false;
        
        if (isAutoLoadARItem && OnARItemLoaded != null)
        {
            LoadARItem();
        }
    }

    /// <summary>
    /// 通过id获取ARBundle的下载对象
    /// </summary>
    public ARBundleDownloader<T> GetARBundleDownloader(int id)
    {
        return arHandler.GetARBundleDownloader(id);
    }
    /// <summary>
    /// 通过id删除本地的ARBundle
    /// </summary>
    public void DeleteARBundle(int id)
    {
        arHandler.DeleteARBundleByID(id, DeleteARBunldeCallback);
    }
    /// <summary>
    /// 删除本地的ARBundle的回调函数
    /// </summary>
    void DeleteARBunldeCallback()
    {
        isLatest = false;

        if (isAutoLoadARItem && OnARItemLoaded != null)
        {
            LoadARItem();
        } 
    }

    /// <summary>
    /// 刷新在线ARList
    /// </summary>
    public void RefreshWebARList(int typeId = -1)
    {
        arHandler.GetARListFromWeb(RefreshWebARListCallback, typeId);
    }
    /// <summary>
    /// 搜索在线的ARItems
    /// </summary>
    public void SearchWebARListByName(string name)
    {
        arHandler.GetARListByNameFromWeb(RefreshWebARListCallback, name);
    }
    /// <summary>
    /// 刷新推荐的ARList
    /// </summary>
    public void RefreshRecomendARList()
    {
        arHandler.GetARListRecommendFromWeb(RefreshWebARListCallback);
    }
    /// <summary>
    /// 刷新在线ARList的回调函数
    /// </summary>
    void RefreshWebARListCallback(ARList<T> webArList)
    {
        if (OnWebARItemLoaded != null)
        {
            OnWebARItemLoaded(webArList);
        }
    }
    /// <summary>
    /// 检测是否为已下载的ARBundle
    /// </summary>
    public bool IsDownloadedARBundle(int id)
    {
        return arHandler.IsDownloadedARBundle(id);
    }
    /// <summary>
    ///  获取所有的ARBundle分类
    /// </summary>
    public void LoadARTypeList()
    {
        // The type list is fetched once and then served from memory. An empty response leaves it
        // null, so the next call fetches again.
        if (arTypeList != null)
        {
            if (OnARTypeListLoaded != null)
            {
                OnARTypeListLoaded(arTypeList);
            }
        }
        else
        {
            arHandler.GetARTypeListFromWeb(GetARTypeListCallback);
        }
    }

    /// <summary>
    /// 获取所有的ARBundle分类的回调函数
    /// </summary>
    void GetARTypeListCallback(ARBundleTypeList typeList)
    {
        arTypeList = typeList.ARTypeList;
        if (OnARTypeListLoaded != null)
        {
            OnARTypeListLoaded(arTypeList);
        }
    }

    void CheckARItemUpdateCallback(ARList<T> webArList)
    {
        Debug.Log(string.Empty + webArList.ARItemList.Count + " ARItems need to be updated.");
        // The event fires only when at least one item differs from the server.
        if (webArList.ARItemList.Count > 0 && OnARItemNeedUpdate != null)
            OnARItemNeedUpdate(webArList.ARItemList);
    }

    public void Dispose()
    {
        // Cancelling also deletes any files those downloads had already saved.
        arHandler.CancelAllDownloader();
    }

    #endregion
}
