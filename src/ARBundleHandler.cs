/*
 * Keeps the local AR item catalogue, fetches remote catalogues, and downloads and deletes item
 * files on request. Two persisted lists, one for saved items and one for temporary items, are
 * loaded from encrypted JSON at construction and merged into ARItems. Each download or delete
 * updates the matching list and rewrites its JSON file. Remote lists come from GET requests built
 * from an endpoint plus token, API, version and product key parameters, and each non-empty list
 * response replaces WebARList. Running downloads are tracked by arId in a dictionary that the
 * downloaders themselves add to and remove from.
 */
using UnityEngine;
using System.IO;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using System;

public class ARBundleHandler<T> where T : ARItemBase
{
    AuthorityManager authority;

    MonoBehaviour mono;
    CoroutineManager cm;

    static Action<string> messageCallback;

    List<T> arItemList = new List<T>();

    ARList<T> downloadedList = new ARList<T>();
    ARList<T> temporaryList = new ARList<T>();
    //ar bundle下载器
    Dictionary<int, ARBundleDownloader<T>> downloaderDict = new Dictionary<int, ARBundleDownloader<T>>();
    //分类的filter的缓存
    Dictionary<int, ARList<T>> typeToWebARListDict = new Dictionary<int, ARList<T>>();

    /// <summary>
    /// Holds the most recent remote list from the list, search, recommend or check requests;
    /// DownloadARBundleById falls back on it.
    /// </summary>
    ARList<T> webARList = new ARList<T>();
    /// <summary>
    /// Download ARBundle handler
    /// </summary>
    public ARBundleHandler(MonoBehaviour mono)
    {
        this.mono = mono;
        Init();
    }

    public List<T> ARItems
    {
        get { return arItemList; }
    }

    public ARList<T> WebARList
    {
        get { return webARList; }
    }

    void Init()
    {
        authority = AuthorityManager.Instance;
        // This manager is handed to every downloader, which starts its coroutine on the same
        // MonoBehaviour.
        cm = new CoroutineManager(mono, 3);
        // Cleared before loading so ARItems becomes the union of the saved and temporary JSON
        // files.
        arItemList.Clear();
        LoadARBundle();
        LoadTempARBundle();
    }

    public void CancelAllDownloader()
    {
        // Iterates over a copy because each CancelDownload removes its own entry from
        // downloaderDict, and changing a Dictionary during enumeration throws.
        foreach (var downloader in new List<ARBundleDownloader<T>>(downloaderDict.Values))
        {
            downloader.CancelDownload();
        }
    }

    public ARBundleDownloader<T> GetARBundleDownloader(int id)
    {
        return downloaderDict.GetValue(id);
    }

    /// <summary>
    /// 遍历本地列表，找出对应的ARItem
    /// </summary>
    T FindARItemListById(int id)
    {
        // The saved list is searched before the temporary one.
        var item = downloadedList.GetARItemById(id, false);

        if (item != null)
            return item;

        item = temporaryList.GetARItemById(id, false);

        if (item != null)
            return item;

        return null;
    }
    /// <summary>
    /// 通过id删除本地的ARBundle
    /// </summary>
    public void DeleteARBundleByID(int id, Action finishedCallback)
    {
        DeleteARBundle(FindARItemListById(id), finishedCallback);
    }
    /// <summary>
    /// 删除本地的ARBundle
    /// </summary>
    void DeleteARBundle(T arItem, Action finishedCallback)
    {
        // A null item, such as one for an unknown id, returns without invoking finishedCallback.
        if (arItem == null)
            return;

        // Each file is deleted only if its resolved path lies inside the save folder and the file
        // exists.
        if (IsInsideSavedPath(ARBundlePath.SavedPath + arItem.targetImagePath) && File.Exists(ARBundlePath.SavedPath + arItem.targetImagePath))
        {
            File.Delete(ARBundlePath.SavedPath + arItem.targetImagePath);
        }

        if (IsInsideSavedPath(ARBundlePath.SavedPath + arItem.bundlePath) && File.Exists(ARBundlePath.SavedPath + arItem.bundlePath))
        {
            File.Delete(ARBundlePath.SavedPath + arItem.bundlePath);
        }

        if (arItemList.Contains(arItem))
        {
            arItemList.Remove(arItem);
        }

        if (downloadedList.Contains(arItem))
        {
            downloadedList.Remove(arItem);
            // Only the list that held the item is rewritten to disk.
            SaveARListToJson(downloadedList);
        }

        if (temporaryList.Contains(arItem))
        {
            temporaryList.Remove(arItem);
            SaveARListToJson(temporaryList, true);
        }

        Debug.Log("Successfully deleted...");

        // Called without a null check, so callers must pass a callback.
        finishedCallback();
    }
    /// <summary>
    /// 通过id下载一个ARBundle文件
    /// </summary>
    public void DownloadARBundleById(int id, bool isLocalSave, Action<T> finishedCallback)
    {
        // Refused when the id is already in a persisted list or has a running downloader. This
        // also keeps the downloader constructor from adding a duplicate key.
        if (!VerifyDownload(id))
        {
            Debug.Log("arId:" + id + "| ARBundle have downloaded or downloading...");
            return;
        }

        var target = default(T);
        // Searches every cached per-type list without stopping early, so the last cache holding
        // the id supplies the item.
        foreach (var ar in typeToWebARListDict.Values)
        {
            if(ar.Contains(id))
            {
                target = ar.GetARItemById(id);
            }
        }

        if (target == null)
        {
            // The true flag lets the lookup also scan reARItemList when the id is not indexed.
            target = webARList.GetARItemById(id, true);
        }

        if (target != null)
        {
            // The constructor registers and starts the download at once. The handlers below still
            // attach in time, because the request yields at least once before OnDownloaded can
            // run.
            var downloader = new ARBundleDownloader<T>(target, cm, downloaderDict);
            downloader.OnDownloaded += (T item) =>
            {
                // When isLocalSave is true the item joins the saved list and its JSON in
                // SavedPath; otherwise it joins the temporary list, whose JSON lives under
                // TempSavedPath.
                if (isLocalSave)
                {
                    downloadedList.Add(item);
                    SaveARListToJson(downloadedList);
                }
                else
                {
                    temporaryList.Add(item);
                    SaveARListToJson(temporaryList, true);
                }
                arItemList.Add(item);
                // The download is reported through AuthorityManager before the caller's callback
                // runs.
                authority.SubmitDownloadInfo(item.arId);

                if (finishedCallback != null)
                {
                    finishedCallback(item);
                }
            };

            // A cancel is only logged; finishedCallback is not invoked in that case.
            downloader.OnCancel += (str) =>
            {
                Debug.Log(str);
            };
        }
        else
            Debug.Log("Download Error:arId " + id + " no such ARBundle");
    }

    static bool IsInsideSavedPath(string path)
    {
        string root = Path.GetFullPath(ARBundlePath.SavedPath);
        if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            root += Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
    }

    bool VerifyDownload(int id)
    {
        return !IsDownloadedARBundle(id) && !IsDownloadingARBundle(id);
    }

    public bool IsDownloadedARBundle(int id)
    {
        // Checks the id indexes of both persisted lists.
        return downloadedList.Contains(id) || temporaryList.Contains(id);
    }

    public bool IsDownloadingARBundle(int id)
    {
        return downloaderDict.ContainsKey(id);
    }

    void SaveARListToJson(ARList<T> arList, bool isTemporary=false)
    {
        // isTemporary selects the folder; both lists use the same file name inside their own
        // folder.
        string savePath = isTemporary ? ARBundlePath.TempSavedPath + ARBundlePath.ARListJsonFile : ARBundlePath.SavedPath + ARBundlePath.ARListJsonFile;
        // The JsonUtility output is passed through EasyEncryption before writing, and
        // LoadARBunleFormFile reverses both steps in the opposite order.
        File.WriteAllText(savePath, EasyEncryption.Encrypt(JsonUtility.ToJson(arList)));
    }

    void LoadARBundle()
    {
        downloadedList.Clear();
        LoadARBunleFormFile(ARBundlePath.SavedPath + ARBundlePath.ARListJsonFile, downloadedList);
    }

    void LoadTempARBundle()
    {
        temporaryList.Clear();
        LoadARBunleFormFile(ARBundlePath.TempSavedPath + ARBundlePath.ARListJsonFile, temporaryList);
    }

    void LoadARBunleFormFile(string fullFileName, ARList<T> container)
    {
        FileInfo file = new FileInfo(fullFileName);

        if (file.Exists)
        {
            // Deserialising triggers ARList.OnAfterDeserialize, so invalid items are dropped
            // before they reach the container or ARItems.
            string arListJson = EasyEncryption.Decrypt(File.ReadAllText(file.FullName));
            var ar = JsonUtility.FromJson<ARList<T>>(arListJson);
            container.AddRange(ar.ARItemList);
            arItemList.AddRange(ar.ARItemList);
        }
        else
            Debug.Log("The ARBundle\"" + fullFileName + "\" path does not exist...");
    }

    /// <summary>
    /// 从Service获取ARList
    /// </summary>
    public void GetARListFromWeb(Action<ARList<T>> callback, int typeId=-1)
    {
        // Per-type lists are cached after a successful fetch, keyed by typeId with -1 meaning no
        // filter. Repeat calls then answer from memory without a request.
        if (typeToWebARListDict.ContainsKey(typeId))
        {
            var ar = typeToWebARListDict.GetValue(typeId);
            if (ar != null)
            {
                callback(ar);
                return;
            }
        }

        string webPath = ARBundlePath.ARList;
        // With a type filter the URL reads ?typeId=N&token; without one it starts with the token.
        // The API, version and product key parameters are appended after either form.
        if (typeId != -1)
            webPath += "?typeId=" + typeId + "&"+ authority.UrlToken;
        else
            webPath += "?" + authority.UrlToken;

        webPath += "&" + AuthorityManager.Instance.UrlVapi();
        webPath += "&" + AuthorityManager.Instance.UrlVersion();
        webPath += "&" + AuthorityManager.Instance.UrlProductKey();
        mono.StartCoroutine(AsyncGetARListByTypeIdFormWeb(webPath, callback, typeId));
    }
    /// <summary>
    /// 在线搜索AR
    /// </summary>
    public void GetARListByNameFromWeb(Action<ARList<T>> finishedCallback, string name = null)
    {
        string fullPath = ARBundlePath.ARSearch;
        // The name is escaped with Uri.EscapeDataString. A null name sends no name filter, while
        // an empty string still sends name= with no value.
        if (name != null)
            fullPath += "?name=" + Uri.EscapeDataString(name) + "&" + authority.UrlToken;
        else
            fullPath += "?" + authority.UrlToken;

        fullPath += "&" + AuthorityManager.Instance.UrlVapi();
        fullPath += "&" + AuthorityManager.Instance.UrlVersion();
        fullPath += "&" + AuthorityManager.Instance.UrlProductKey();
        mono.StartCoroutine(AsyncGetARListFormWeb(fullPath, finishedCallback));
    }
    /// <summary>
    /// 从服务端获取推荐ARbundle
    /// </summary>
    public void GetARListRecommendFromWeb(Action<ARList<T>> finishedCallback)
    {
        string fullPath = ARBundlePath.ARRecommend;        
        fullPath += "?" + authority.UrlToken;
        fullPath += "&" + AuthorityManager.Instance.UrlVapi();
        fullPath += "&" + AuthorityManager.Instance.UrlVersion();
        fullPath += "&" + AuthorityManager.Instance.UrlProductKey();
        mono.StartCoroutine(AsyncGetARListFormWeb(fullPath, finishedCallback));
    }
    /// <summary>
    /// 获取远端Ar List
    /// </summary>
    IEnumerator AsyncGetARListFormWeb(string getPath, Action<ARList<T>> finishedCallback)
    {
        using var request = UnityWebRequest.Get(getPath);
        yield return request.SendWebRequest();
        // An empty body ends the coroutine without calling finishedCallback, so callers get no
        // signal in that case.
        if (string.IsNullOrEmpty(request.downloadHandler.text))
            yield break;
        var arList = JsonUtility.FromJson<ARList<T>>(request.downloadHandler.text);
        webARList = arList;
        if (finishedCallback != null)
        {
            finishedCallback(arList);
        }
    }

    IEnumerator AsyncGetARListByTypeIdFormWeb(string getPath, Action<ARList<T>> finishedCallback, int typeId)
    {
        using var request = UnityWebRequest.Get(getPath);
        yield return request.SendWebRequest();
        if (string.IsNullOrEmpty(request.downloadHandler.text))
            yield break;
        var arList = JsonUtility.FromJson<ARList<T>>(request.downloadHandler.text);
        webARList = arList;
        // Only responses with code 200 are cached, and the first cached list for a typeId is kept.
        if (arList.code == 200 && typeToWebARListDict.ContainsKey(typeId) == false)
        {
            typeToWebARListDict.Add(typeId, webARList);
        }

        if (finishedCallback != null)
        {
            finishedCallback(arList);
        }
    }
    /// <summary>
    /// 获取AR分类列表
    /// </summary>
    public void GetARTypeListFromWeb(Action<ARBundleTypeList> finishedCallback)
    {
        string fullPath = ARBundlePath.ARType + "?" + authority.UrlToken;
        fullPath += "&" + AuthorityManager.Instance.UrlVapi();
        fullPath += "&" + AuthorityManager.Instance.UrlVersion();
        fullPath += "&" + AuthorityManager.Instance.UrlProductKey();
        mono.StartCoroutine(AysncGetARTypeListFormWeb(fullPath, finishedCallback));
    }
    /// <summary>
    /// 获取AR分类列表
    /// </summary>
    IEnumerator AysncGetARTypeListFormWeb(string getPath, Action<ARBundleTypeList> finishedCallback)
    {
        using var request = UnityWebRequest.Get(getPath);
        yield return request.SendWebRequest();
        if (string.IsNullOrEmpty(request.downloadHandler.text))
            yield break;
        var typeList = JsonUtility.FromJson<ARBundleTypeList>(request.downloadHandler.text);
        // Thumbnail downloads start before the callback runs, and the callback is called without a
        // null check.
        typeList.LoadThumbnail(mono);
        finishedCallback(typeList);
    }

    /// <summary>
    /// 检查AR Item
    /// </summary>
    public void CheckARItemUpdate(List<T> items, Action<ARList<T>> finishedCallback)
    {
        var fullPath = ARBundlePath.ARCheck;

        // Builds a comma-separated id list: items 4 and 7 give ids=4,7, and an empty list sends
        // ids= with nothing after it.
        string ids = "ids=";
        for (int i = 0; i < items.Count; i++)
        {
            ids += items[i].arId;
            if (i < items.Count - 1)
            {
                ids += ",";
            }
        }

        fullPath += "?" + authority.UrlToken + "&" + ids;
        fullPath += "&" + AuthorityManager.Instance.UrlVapi();
        fullPath += "&" + AuthorityManager.Instance.UrlVersion();
        fullPath += "&" + AuthorityManager.Instance.UrlProductKey();
        mono.StartCoroutine(AysncCheckARItemUpdate(fullPath, items, finishedCallback));
    }
    /// <summary>
    /// 检查AR Item
    /// </summary>
    IEnumerator AysncCheckARItemUpdate(string getPath, List<T> originItems, Action<ARList<T>> finishedCallback)
    {
        using var request = UnityWebRequest.Get(getPath);
        yield return request.SendWebRequest();
        if (string.IsNullOrEmpty(request.downloadHandler.text))
            yield break;
        var arList = JsonUtility.FromJson<ARList<T>>(request.downloadHandler.text);
        // A server entry is removed when its id matches a local item and IsEqual reports them
        // equal. What remains is the entries that differ from the local copy, plus any the local
        // list lacks.
        for (int i = 0; i < originItems.Count; i++)
        {
            if (arList.Contains(originItems[i].arId))
            {
                var item = arList.GetARItemById(originItems[i].arId);

                if (originItems[i].IsEqual(item))
                {
                    arList.Remove(item);
                }
            }
        }
        webARList = arList;
        if (finishedCallback != null)
        {
            finishedCallback(arList);
        }
    }
}
