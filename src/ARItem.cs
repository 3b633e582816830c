/*
 * Serializable description of one AR entry, with lazy loading of its assets. Any asset getter
 * whose cached field is null calls LoadAsset. LoadAsset opens the item's bundle from the saved
 * download folder, falls back to the StreamingAssets AB folder, and fills every asset field in one
 * pass. Thumbnails are downloaded from the remote path by a coroutine run on a supplied
 * CoroutineManager, and a Loading placeholder is returned meanwhile. Dispose drops the asset
 * references so they can be freed.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using System;

[Serializable]
public class ARItem : ARItemBase
{
    public string name;
    public string tag;
    public string description;
    public string thumbnailPath;
    public string prefabPath;
    public string audioTapPath;
    public string audioCnPath;
    public string audioEnPath;

    public string audioCyclopediaPath;

    public string audioCommonPath;
    public string audioStoryPath;

    //发布版本，根据这个版本判断是否需要更新资源
    public string version;

    public int typeId;
    public string createTime;
    public bool recommend;

    private Texture2D thumbnailTexture;
    private bool isLoadThumbnail;

    private GameObject prefab;
    private AudioClip audioTap;
    private AudioClip audioCn;
    private AudioClip audioEn;
    private AudioClip audioCyclopedia;
    private AudioClip audioCommon;
    private AudioClip audioStory;

    /// <summary>
    /// 获取模型资源，需要先加载资源，加载后可以重复使用
    /// </summary>
    public GameObject Prefab
    {
        get
        {
            // A null result after LoadAsset means the bundle or the asset was not found, so the
            // next read tries the bundle again.
            if (prefab == null)
            {
                LoadAsset();
            }
            return prefab;
        }
    }

    public AudioClip AudioTap
    {
        get
        {
            // Every getter reloads the whole bundle, so an asset missing from it causes a fresh
            // LoadAsset on each read.
            if (audioTap == null)
            {
                LoadAsset();
            }
            return audioTap;
        }
    }

    public AudioClip AudioCn
    {
        get
        {
            if (audioCn == null)
            {
                LoadAsset();
            }
            return audioCn;
        }
    }

    public AudioClip AudioEn
    {
        get
        {
            if (audioEn == null)
            {
                LoadAsset();
            }
            return audioEn;
        }
    }

    public AudioClip AudioCyclopedia
    {
        get
        {
            if (audioCyclopedia == null)
            {
                LoadAsset();
            }
            return audioCyclopedia;
        }
    }

    public AudioClip AudioCommon
    {
        get
        {
            if (audioCommon == null)
            {
                LoadAsset();
            }
            return audioCommon;
        }
    }

    public AudioClip AudioStory
    {
        get
        {
            if (audioStory == null)
            {
                LoadAsset();
            }
            return audioStory;
        }
    }

    public void LoadAsset()
    {
        // bundlePath comes from the base class, and the downloaded copy takes precedence over the
        // one shipped in StreamingAssets.
        AssetBundle assetBundle = AssetBundle.LoadFromFile(ARBundlePath.SavedPath + bundlePath);
        if (assetBundle == null)
        {
            assetBundle = AssetBundle.LoadFromFile(Application.streamingAssetsPath + "/AB/" +  bundlePath);
        }
        if (assetBundle == null)
        {
            // If neither copy exists, the fields keep their old values and the getters go on
            // returning null.
            return;
        }

        prefab = assetBundle.LoadAssetWithCheck<GameObject>(prefabPath);
        audioTap = assetBundle.LoadAssetWithCheck<AudioClip>(audioTapPath);
        audioCn = assetBundle.LoadAssetWithCheck<AudioClip>(audioCnPath);
        audioEn = assetBundle.LoadAssetWithCheck<AudioClip>(audioEnPath);
        audioCyclopedia = assetBundle.LoadAssetWithCheck<AudioClip>(audioCyclopediaPath);
        audioCommon = assetBundle.LoadAssetWithCheck<AudioClip>(audioCommonPath);
        audioStory = assetBundle.LoadAssetWithCheck<AudioClip>(audioStoryPath);

        // Unload(false) frees the bundle but leaves the prefab and clips already loaded usable.
        assetBundle.Unload(false);
    }

    public override bool IsValid()
    {
        // Only a positive arId counts as valid; 0 and negative ids are rejected.
        if (arId <= 0)
        {
            return false;
        }
        return true;
    }

    public override bool IsEqual(ARItemBase arItem)
    {
        // Comparing with another ARItemBase subtype counts as equal; only two ARItems with
        // different version strings are unequal.
        if (!(arItem is ARItem))
        {
            return true;
        }

        if (version != ((ARItem)arItem).version)
        {
            return false;
        }

        return true;
    }

    public Texture2D GetThumbnail(CoroutineManager cm, System.Action<Texture2D> onThumbnailTextureLoaded)
    {
        // Until a download succeeds, each call sets the placeholder, starts another download and
        // subscribes the callback again, so the same callback can be added more than once.
        if (!isLoadThumbnail)
        {
            thumbnailTexture = Resources.Load<Texture2D>("Loading");
            cm.StartCoroutine(AysncLoadThumbnail());
            OnThumbnailTextureLoaded += onThumbnailTextureLoaded;
        }

        return thumbnailTexture;
    }

    //远程加载图片
    private Texture2D bufferTexture = new Texture2D(150, 150);  //支持.png .jpg格式
    private event Action<Texture2D> OnThumbnailTextureLoaded;
    private IEnumerator AysncLoadThumbnail()
    {
        UnityWebRequest request = UnityWebRequestTexture.GetTexture(ARBundlePath.RemotePath + thumbnailPath);
        yield return request.SendWebRequest();

        bool isError = false;

        if (string.IsNullOrEmpty(request.error))
        {
            bufferTexture.wrapMode = TextureWrapMode.Clamp;

            try
            {
                // Replies under 2000 bytes are treated as failures, not images. A 500-byte reply,
                // for example, leaves the placeholder in place.
                if (request.downloadHandler.data.Length < 2000)
                {
					isError = true;
                }
                else
                {
                    bufferTexture.LoadImage(request.downloadHandler.data);
                }
            }
            catch (Exception e)
            {
                Debug.Log(e);
                isError = true;
            }

            // On any failure isLoadThumbnail stays false, so the next GetThumbnail call tries
            // again.
            if (!isError)
            {
                thumbnailTexture = bufferTexture;
                if (OnThumbnailTextureLoaded != null)
                {
                    OnThumbnailTextureLoaded(thumbnailTexture);
                }
                isLoadThumbnail = true;
            }
        }
        else
        {
            Debug.Log(request.error + " #ARItemId=" + arId);
        }

        // Reached on both the success path and the error path.
        request.Dispose();
    }

    public void Dispose()
    {
        prefab = null;
        audioTap = null;
        audioCn = null;
        audioEn = null;
        audioCyclopedia = null;
        audioCommon = null;
        audioStory = null;

        // Once the references are dropped, UnloadUnusedAssets can reclaim the assets if nothing
        // else holds them. The next getter read reloads them from the bundle.
        Resources.UnloadUnusedAssets();
    }
}
