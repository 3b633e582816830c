/*
 * Lazily created singleton that obtains an access token and builds query-string fragments for
 * server requests. On Android, the token, app version, product key and album permission come from
 * methods on the current Unity activity. Elsewhere, Init requests a uuid and then logs in with it,
 * keeping the token only when both JSON replies carry code 200. CallbackJson, UUID and Token are
 * JsonUtility shapes read from the same reply text.
 */
using UnityEngine;
using UnityEngine.Networking;

public class CallbackJson
{
    public int code;
    public string message;
}

public class UUID
{
    public string uuid;
}

public class Token
{
    public string token;
}

public class AuthorityManager
{
    #region 单例

    private static AuthorityManager instance;

    private AuthorityManager()
    {
        // Runs on the first Instance access, so that access waits until Init's requests finish.
        Init();
    }
    public static AuthorityManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new AuthorityManager();
            }
            return instance;
        }
    }

    #endregion

    /// <summary>
    /// Stays empty if any step fails, which makes UrlToken give "token=".
    /// </summary>
    private string token = string.Empty;
    private string version = string.Empty;
    private string productKey = string.Empty;

    public string UrlToken
    {
        get
        {
            return "token=" + token;
        }
    }

    private void Init()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		    AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"); 
		    token = jo.Call<string>("getToken");
            Debug.Log("token received");
            return;
        }

        UnityWebRequest www = UnityWebRequest.Get("http://auth.example/api/auth/uuid");

        UnityWebRequestAsyncOperation operation = www.SendWebRequest();

        // Polls until the request completes, holding the calling thread the whole time.
        while (!operation.isDone)
        {
        }
        if (string.IsNullOrEmpty(www.downloadHandler.text))
        {
            return;
        }
        // The same text is parsed twice: once for the status code and once for the payload field.
        CallbackJson callbackJson = JsonUtility.FromJson<CallbackJson>(www.downloadHandler.text);
        if (callbackJson.code == 200)
        {
            UUID uuid = JsonUtility.FromJson<UUID>(www.downloadHandler.text);

            UnityWebRequest www_auth = UnityWebRequest.Get("http://auth.example/api/auth/login?username=YOUR_USERNAME&password=YOUR_PASSWORD&role=3&productkey=YOUR_PRODUCT_KEY&uuid=" + uuid.uuid);
            UnityWebRequestAsyncOperation operation_auth = www_auth.SendWebRequest();

            while (!operation_auth.isDone)
            {
            }
            if (string.IsNullOrEmpty(www_auth.downloadHandler.text))
            {
                return;
            }

            CallbackJson callbackJson_auth = JsonUtility.FromJson<CallbackJson>(www_auth.downloadHandler.text);

            if (callbackJson_auth.code == 200)
            {
                Token t = JsonUtility.FromJson<Token>(www_auth.downloadHandler.text); 
                Debug.Log("token received");
                token = t.token;
                //成功获取token
            }
        }
    }

    //提交arItem下载信息
    public void SubmitDownloadInfo(int ARItemId)
    {
        // For id 12 this builds ARDownload?arid=12&token=…&vapi=1.0&version=…&productKey=….
        string url = ARBundlePath.ARDownload + "?arid=" + ARItemId + "&" + UrlToken;

        url = url + "&" + Instance.UrlVapi();
        url = url + "&" + Instance.UrlVersion();
        url = url + "&" + Instance.UrlProductKey();
        UnityWebRequest www = UnityWebRequest.Get(url);
        // Sent without waiting for the reply or reading it.
        www.SendWebRequest();
    }

    public string UrlVersion()
    {
        // Cached after the first Android lookup; off Android it stays empty.
        if (string.IsNullOrEmpty(version) && Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            version = jo.Call<int>("getVersion").ToString();
        }
        return "version=" + version;
    }

    public string UrlProductKey()
    {
        if (string.IsNullOrEmpty(productKey) && Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            productKey = jo.Call<string>("getProductKey");
        }
        return "productKey=" + productKey;
    }

    public string UrlVapi()
    {
        return "vapi=1.0";
    }

    //是否有相册权限
    public bool HasAblumAuthority()
    {
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        return jo.Call<bool>("hasAblumAuthority");
    }
}
