/*
 * Describes one AR category read from JSON and loads its thumbnail from the remote file host.
 * Until the download succeeds, GetThumbnail hands out a placeholder texture from Resources and
 * queues the caller's callback. A successful load swaps in the real texture and fires the queued
 * callbacks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using System;

[Serializable]
public class ARBundleType
{
    public int id;
    public string typeName;
    public string thumbnailPath;

    private Texture2D bufferTexture = new Texture2D(150, 150);
    private Texture2D thumbnailTexture;
    private bool isLoadThumbnail;

    private event Action<Texture2D> OnThumbnailTextureLoaded;

    /// <summary>
    /// 获取ARTpye的缩略图
    /// </summary>
    public Texture2D GetThumbnail(Action<Texture2D> onThumbnailTextureLoaded)
    {
        // Each call before the load succeeds adds another subscription and reloads the
        // placeholder. After success, the real texture is returned and nothing is subscribed.
        if (!isLoadThumbnail)
        {
            thumbnailTexture = Resources.Load<Texture2D>("Loading");
            OnThumbnailTextureLoaded += onThumbnailTextureLoaded;
        }

        return thumbnailTexture;
    }

    //从Service获取Thumbnail
    public void LoadThumbnail(MonoBehaviour mono)
    {
        mono.StartCoroutine(AysncLoadThumbnail());
    }

    //从Service获取Thumbnail
    IEnumerator AysncLoadThumbnail()
    {
        var request = UnityWebRequestTexture.GetTexture(ARBundlePath.RemotePath + thumbnailPath);
        yield return request.SendWebRequest();

        bool isError = false;
        if (string.IsNullOrEmpty(request.error))
        {
            bufferTexture.wrapMode = TextureWrapMode.Clamp;
            try
            {
                // Bodies under 2000 bytes are treated as failures, which leaves the placeholder in
                // place and isLoadThumbnail false.
                if (request.downloadHandler.data.Length < 2000)
                {
                    isError = true;
                }
                else
                {
                    // LoadImage replaces the buffer's size and pixels with the decoded image, so
                    // the 150 by 150 size only holds before loading.
                    bufferTexture.LoadImage(request.downloadHandler.data);
                }
            }
            catch (Exception ex)
            {
                Debug.Log(ex);
                isError = true;
            }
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
        request.Dispose();
    }
}
