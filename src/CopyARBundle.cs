/*
 * On first launch, copies ARListJson.json from StreamingAssets into persistentDataPath/AB, where
 * it can later be read and written, and sets the FirstOpen preference. If the copy already exists,
 * the coroutine stops at once. Otherwise it creates the AB folder, reads the file with
 * UnityWebRequest and writes the bytes out. LoadScene switches to nextScene when called.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CopyARBundle : MonoBehaviour
{
    public string nextScene;
    public Text msg;

    float copyProgress;
    // Use this for initialization
    void Start()
    {
        StartCoroutine(Copy());
    }

    // Update is called once per frame
    void Update()
    {
    }

    void LateUpdate()
    {
        // FirstOpen is set to 1 every frame, so it is stored even before Copy reaches its own
        // SetInt.
        PlayerPrefs.SetInt("FirstOpen", 1);
    }

    IEnumerator Copy()
    {
        //判断客户端保存ar资源包的路径是否存在ARListJson.json（这是一个记录客户端现有ar资源包状态的json文件，包括版本号和文件大小）
        //如果存在表示ar资源包状态已初始化，则跳过
        if (File.Exists(Application.persistentDataPath + "/AB/ARListJson.json") == true)
        {
            PlayerPrefs.SetInt("FirstOpen", 1);//第2次，标记为true
            yield break;
        }

        Debug.Log("初始化加载本地json");
        //判断对应的目录是否存在，不存在则创建
        if (!Directory.Exists(Application.persistentDataPath + "/AB"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/AB");
        }

        //读取客户端ar资源状态的配置文件，并存储到客户端的可读可写目录
        using UnityWebRequest request = UnityWebRequest.Get(Application.streamingAssetsPath + "/AB/ARListJson.json");
        UnityWebRequestAsyncOperation ao = request.SendWebRequest();
        while (ao.isDone == false)
        {
            copyProgress = ao.progress;
            yield return new WaitForEndOfFrame();
        }
        Debug.Log("文件大小：" + request.downloadHandler.data.Length);
        File.WriteAllBytes(Application.persistentDataPath + "/AB/ARListJson.json", request.downloadHandler.data);
        Debug.Log("Unity:json文件复制成功!");
        PlayerPrefs.SetInt("FirstOpen", 1);//第2次，标记为true
    }

    #region 加载场景
    public void LoadScene()
    {
        SceneManager.LoadScene(nextScene);
    }
    #endregion
}
