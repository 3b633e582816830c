/*
 * Takes a screenshot without the UI. Take starts a coroutine that disables every Image, RawImage
 * and Text under the hiddenUI roots, waits for the frame to finish rendering, reads the screen
 * into a PNG and saves it to a platform folder. On Android it also asks the media scanner to index
 * the file. The UI is then re-enabled and a result window is chosen by album permission;
 * ShowSaveResult and HideWin show and dismiss the same windows from outside.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// 截图分享详情界面脚本
/// </summary>
public class TakePhoto : MonoBehaviour
{
    public GameObject[] hiddenUI;

    private string Path_save;
    private string destination;
    private bool photoSaved;
    private GameObject win;

    public GameObject androidWin;
    public GameObject iOSWin;
    public GameObject noAuthorityWin;

    private void Start()
    {
        // Every platform other than Android, the editor included, uses iOSWin.
        if (Application.platform == RuntimePlatform.Android)
        {
            win = androidWin;
        }
        else
        {
            win = iOSWin;
        }
    }

    /// <summary>
    /// 按钮绑定的点击事件
    /// </summary>
    public void Take()
    {
        StartCoroutine(getTexture2d());
    }

    /// <summary>
    /// 枚举，获取截图的texture2d
    /// </summary>
    /// <returns></returns>
    private IEnumerator getTexture2d()
    {
        //隐藏UI
        for (int i = 0; i < hiddenUI.Length; i++)
        {
            foreach (Image image in hiddenUI[i].GetComponentsInChildren<Image>())
            {
                image.enabled = false;
            }
            foreach (RawImage rawImage in hiddenUI[i].GetComponentsInChildren<RawImage>())
            {
                rawImage.enabled = false;
            }
            foreach (Text text in hiddenUI[i].GetComponentsInChildren<Text>())
            {
                text.enabled = false;
            }
        }
        // ReadPixels reads the current render target, so waiting for the end of the frame ensures
        // the captured frame was drawn with the UI already hidden.
        yield return new WaitForEndOfFrame();

        //获取年月日时分秒 作为文件名 
        System.DateTime time = System.DateTime.Now;
        // Hour, minute and second are not zero-padded: a capture at 14:05:09 ends in -14-5-9.png,
        // and two captures in the same second write the same file.
        string filename = string.Format("ARphoto-{0}-{1}-{2}-{3}.png", time.Date.ToString("yyyy-MM-dd"), time.Hour, time.Minute, time.Second);

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            destination = Application.persistentDataPath + "/ScreenCapture";
        }
        else
        {
            // Every platform other than iPhone, Android included, saves under this fixed path.
            destination = "/sdcard/DCIM/ARphoto";
        }

        if (!Directory.Exists(destination))
        {
            Directory.CreateDirectory(destination);
        }

        Path_save = destination + "/" + filename;

        try
        {
            Texture2D tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0, true);
            byte[] bytes = tex.EncodeToPNG();

            tex.Compress(true);
            tex.Apply();
            // The PNG bytes were encoded before Compress and Apply, so the file holds the
            // uncompressed capture.
            File.WriteAllBytes(Path_save, bytes);
            Destroy(tex);

            //判断android
            if (Application.platform == RuntimePlatform.Android)
            {
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                // Broadcasts a media-scan intent for the saved file, so the gallery shows it.
                AndroidJavaObject uri = new AndroidJavaClass("android.net.Uri").CallStatic<AndroidJavaObject>("parse", "file://" + Path_save);
                jo.Call("sendBroadcast", new object[] { new AndroidJavaObject("android.content.Intent", "android.intent.action.MEDIA_SCANNER_SCAN_FILE", uri) });
            }

        }
        finally
        {
            // Runs even if anything in the try block throws, so the hidden UI is restored and a
            // result window is shown.
            for (int i = 0; i < hiddenUI.Length; i++)
            {
                foreach (Image image in hiddenUI[i].GetComponentsInChildren<Image>())
                {
                    image.enabled = true;
                    if (image.GetComponent<Button>() != null)
                    {
                        image.GetComponent<Button>().enabled = false;
                        image.GetComponent<Button>().enabled = true;
                    }
                }
                foreach (RawImage rawImage in hiddenUI[i].GetComponentsInChildren<RawImage>())
                {
                    rawImage.enabled = true;
                }
                foreach (Text text in hiddenUI[i].GetComponentsInChildren<Text>())
                {
                    text.enabled = true;
                }
            }
            //获取权限，弹窗
            if (AuthorityManager.Instance.HasAblumAuthority())
            {
                win.SetActive(true);
            }
            else
            {
                noAuthorityWin.SetActive(true);
            }
        }
    }

    public void ShowSaveResult(string isSuccess)
    {
        // Only the exact string "true" shows the success window. Any other value, such as "True",
        // shows noAuthorityWin, and null throws.
        if (isSuccess.Equals("true"))
        {
            win.SetActive(true);
        }
        else
        {
            noAuthorityWin.SetActive(true);
        }
    }

    public void HideWin()
    {
        // Both windows are hidden, whichever one was shown.
        win.SetActive(false);
        noAuthorityWin.SetActive(false);
    }
}
