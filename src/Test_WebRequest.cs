/*
 * Sends one GET request at Start from a coroutine and logs the request's method, URL and response
 * body. The using declaration disposes the request when the coroutine ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;


public class Test_WebRequest : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        StartCoroutine(test());
    }


    public IEnumerator test()
    {
        using UnityWebRequest uwr = UnityWebRequest.Get("http://ar-api.example/api/res/ar_list?name=老鼠老虎小龙");
        UnityWebRequestAsyncOperation ao = uwr.SendWebRequest();
        // Suspends the coroutine until the request completes.
        yield return ao;
        Debug.Log(ao.webRequest.method);
        Debug.Log(ao.webRequest.url);
        Debug.Log(ao.webRequest.downloadHandler.text);
    }
    // Update is called once per frame
    void Update()
    {

    }
}
