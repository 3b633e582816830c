/*
 * Loads the "arItemJson" text asset at Start, encrypts its text with EasyEncryption, logs the
 * result and the data path, and writes it to "jjjjj.txt" under that path.
 */
using System.Collections.Generic;
using UnityEngine;

public class Test : MonoBehaviour
{
    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }

    private void OnARItemLoaded(List<ARItemBase> arItems)
    {
    }

    // Use this for initialization
    void Start()
    {
        TextAsset json = Resources.Load<TextAsset>("arItemJson");
        //加密
        string s = EasyEncryption.Encrypt(json.text);
        Debug.Log(s);
        Debug.Log(Application.dataPath);
        System.IO.File.WriteAllText(Application.dataPath + "/" + "jjjjj.txt", s);
    }
}
