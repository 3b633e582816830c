/*
 * Polls network reachability every three seconds from Start, when isAutoCheck is set, and writes
 * or clears a warning in the Text on the same object.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// 如果网络不好，在Text组件中提示网络不可用
/// </summary>
public class InternetChecker : MonoBehaviour {

    Text messageBox;
    public bool isAutoCheck = true;

    /// <summary>
    /// Remembers the last state so that the text changes only on a transition between reachable and
    /// not reachable.
    /// </summary>
    bool isInternetOk = true;

    void Start()
    {
        messageBox = GetComponent<Text>();
        if (isAutoCheck)
        {
            StartCoroutine(CheckInternet());
        }
    }

    IEnumerator CheckInternet()
    {
        while (true)
        {
            // The wait comes first, so the first check happens three seconds after Start.
            yield return new WaitForSeconds(3f);
            if (!isInternetOk)
            {
                // Any reachability other than NotReachable counts as the network being back.
                if(Application.internetReachability != NetworkReachability.NotReachable)
                {
                    isInternetOk = true;
                    messageBox.text = string.Empty;
                }
            }
            else if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                isInternetOk = false;
                messageBox.text = "当前网络不可用！";//equipment disconnected from the network
            }
        }      
    }
}
