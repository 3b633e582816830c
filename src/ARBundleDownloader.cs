/*
 * Downloads one AR item's target image and then its bundle from the remote file host into the
 * local save folder, and reports bundle progress while it runs. The downloader registers itself
 * under the item's arId in a dictionary shared with its creator. It removes itself when the pair
 * finishes or when it cancels, so the dictionary lists only downloads in flight. Each saved file
 * path is recorded, so a cancel, or a failure on the second file, deletes what was already
 * written.
 */
using System;
using System.IO;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using System.Collections.Generic;

public class ARBundleDownloader<T> where T:ARItemBase
{
    int id;
    float progress;
    bool isDownloading;
    bool isDownloaded;
    bool isAutoStart=true;
    int downloadID;

    public event Action<T> OnDownloaded;

    public event Action<string> OnCancel;

    CoroutineManager cm;

    List<string> downloadedFileName = new List<string>();

    Dictionary<int, ARBundleDownloader<T>> downloaderDict;

    /// <summary>
    /// Adding to the shared dictionary throws if the id is already there, so callers must check for
    /// a running download first. With isAutoStart left true, the download begins before the
    /// constructor returns.
    /// </summary>
    public ARBundleDownloader(T arItem, CoroutineManager cm, Dictionary<int, ARBundleDownloader<T>> dict, bool isAutoStart=true)
    {
        id = arItem.arId;
        this.cm = cm;
        downloaderDict = dict;
        this.isAutoStart = isAutoStart;
        downloaderDict.Add(id, this);

        if (this.isAutoStart)
        {
            StartDownload(arItem);
        }
    }

    Coroutine coroutine;

    /// <summary>
    /// Arbundle实例化后可以调用外部下载器开启下载
    /// </summary>
    public void StartDownload(T arItem)
    {
        // A second call while a download runs is ignored, so each downloader runs at most one
        // coroutine at a time.
        if (!isDownloading)
        {
            coroutine = cm.Mono.StartCoroutine(AsyncDownloadARBundle(arItem));
            isDownloading = true;
        }
    }

    IEnumerator AsyncDownloadARBundle(T arItem)
    {
        // The image comes first and the bundle second. Only the bundle request feeds Progress, so
        // Progress stays 0 during the image step.
        yield return DownloadFile(arItem.targetImagePath, false);
        yield return DownloadFile(arItem.bundlePath, true);

        isDownloading = false;
        isDownloaded = true;

        // OnDownloaded fires before the dictionary entry is removed, so handlers still see this id
        // as downloading.
        if (OnDownloaded != null)
        {
            OnDownloaded(arItem);
        }
        downloaderDict.Remove(id);
    }

    IEnumerator DownloadFile(string fullFileName, bool isUpdateProgress)
    {
        using UnityWebRequest request = UnityWebRequest.Get(ARBundlePath.RemotePath + fullFileName);

        var ao = request.SendWebRequest();
        while (!ao.isDone)
        {
            if (isUpdateProgress)
                progress = ao.progress;
            yield return new WaitForEndOfFrame();
        }

        if (!string.IsNullOrEmpty(request.error))
        {
            Debug.LogError(string.Empty + fullFileName + " download error:" + request.error);
            CancelDownload();
            yield break;
        }

        byte[] result = request.downloadHandler.data;

        // Any body under 2000 bytes counts as a failed download and cancels the whole item,
        // without a log line.
        if (result.Length < 2000)
        {
            CancelDownload();
            yield break;
        }

        if (!IsInsideSavedPath(ARBundlePath.SavedPath + fullFileName))
        {
            Debug.LogError(string.Empty + fullFileName + " is outside the save folder");
            CancelDownload();
            yield break;
        }

        string saveDirPath = Path.GetDirectoryName(ARBundlePath.SavedPath + fullFileName);

        if (!Directory.Exists(saveDirPath))
            Directory.CreateDirectory(saveDirPath);

        File.WriteAllBytes(ARBundlePath.SavedPath + fullFileName, result);
        // A path is recorded only after a successful write, so DeleteFile removes just the files
        // this downloader finished.
        downloadedFileName.Add(ARBundlePath.SavedPath + fullFileName);
        yield return null;
    }

    public void CancelDownload()
    {
        // Stops the outer coroutine, then deletes any file already saved, for example the image
        // when the bundle request fails afterwards.
        cm.Mono.StopCoroutine(coroutine);

        DeleteFile();

        isDownloading = false;

        if (OnCancel != null)
        {
            OnCancel("The download is canceled or abort...");
        }
        downloaderDict.Remove(id);
    }

    /// <summary>
    /// Resolves both paths and requires the target to start with the save root plus a trailing
    /// separator. A relative path using '..' that resolves outside the root is rejected, and so is
    /// a sibling folder whose name merely begins with the same text.
    /// </summary>
    static bool IsInsideSavedPath(string path)
    {
        string root = Path.GetFullPath(ARBundlePath.SavedPath);
        if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            root += Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
    }

    void DeleteFile()
    {
        foreach (var p in downloadedFileName)
        {
            if (File.Exists(p))
            {
                File.Delete(p);
            }
        }
    }

    public int Id { get { return id; } }

    public float Progress { get { return progress; } }

    public bool IsDownloading { get { return isDownloading; } }

    public bool IsDownloaded { get { return isDownloaded; } }
}
