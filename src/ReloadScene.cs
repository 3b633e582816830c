/*
 * When ResetScene is called, reloads the active scene, or loads targetScene if isLoadActiveScene
 * is false.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 重置场景
/// </summary>
public class ReloadScene : MonoBehaviour {

    public string targetScene; // 目标场景名

    public bool isLoadActiveScene = true; // 是否加载激活场景

    public void ResetScene(string str) {
        if (isLoadActiveScene)
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }
        else {
            SceneManager.LoadScene(targetScene);
        }
        
    }
    
}
