/*
 * Holds the static local and remote locations for AR files and the web API. Local files go under
 * the app's persistent data folder in AB, temporary items go in its Temp subfolder, and each
 * folder keeps its own ARListJson.json list. Item paths are appended directly to RemotePath, and
 * the API endpoints all build on RemoteHost.
 */
using UnityEngine;

public class ARBundlePath
{
    /// <summary>
    /// ARBundle文件的本地存储路径
    /// </summary>
    public static string SavedPath = Application.persistentDataPath + "/AB/";
    public static string TempSavedPath = SavedPath + "Temp/";
    /// <summary>
    /// ARBundle文件的远程储存路径
    /// </summary>
    public static string RemotePath = "http://files.example";
    public static string RemoteHost = "http://api.example";
    public static string ARList = RemoteHost + "/api/res/AR_list";
    public static string ARSearch = RemoteHost + "/api/res/ar/search";
    public static string ARType = RemoteHost + "/api/res/ARCatalog_list";
    public static string ARRecommend = RemoteHost + "/api/res/AR_recommend_list";
    public static string ARDownload = RemoteHost + "/api/res/ar/download";
    public static string ARCheck = RemoteHost + "/api/res/ar/check";

    /// <summary>
    /// ARBundle文件的拓展名
    /// </summary>
    public const string BundleExtension = ".ab";

    /// <summary>
    /// JSON文件的拓展名
    /// </summary>
    public const string JsonExtension = ".json";

    public const string ARListJsonFile = "ARListJson.json";
}
