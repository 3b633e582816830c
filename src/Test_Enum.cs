/*
 * StartTest launches a coroutine that logs once a second in an endless loop, for as long as Unity
 * keeps it running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Test_Enum : MonoBehaviour
{
    public Test_Enum()
    {
        
    }
    public void StartTest()
    {
        StartCoroutine(Test());
    }
    IEnumerator Test()
    {
        while (true)
        {
            Debug.Log("HELLO");
            yield return new WaitForSeconds(1);
        }
    }
}
