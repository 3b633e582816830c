/*
 * Gives UI buttons one method per target scene; each method loads the scene named in its public
 * field.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// 跳转到场景的脚本
/// </summary>
public class LoadScene : MonoBehaviour
{
    //主场景   settingImage
    public string mMainScene = "Main";
    //详情  xiangqing
    public string mGoScene = "Go";
    //帮助页面    HelpImage
    public string mHelpScene = "Help";
    //浏览页面  Choose
    public string mBrowseScene = "Browse";
    //管理页面
    public string mManagerScene = "Manager";
    //返回方法
    public void toMainScene()
    {
        // The check only skips null; an empty name still reaches SceneManager. Each name must be a
        // scene included in the build.
        if (mMainScene != null)
        {
            print("load scene: " + mMainScene);
            SceneManager.LoadScene(mMainScene);
        }
    }
    //详情界面的方法
    public void toGoScene()
    {
        if (mGoScene != null)
        {
            // Unlike the other methods, this one loads asynchronously, so the current scene keeps
            // running until the load completes.
            SceneManager.LoadSceneAsync (mGoScene);
        }
    }

    //帮助界面的方法
    public void toHelpScene()
    {
        if (mHelpScene != null)
        {
            SceneManager.LoadScene(mHelpScene);
        }
    }
    //浏览界面 
    public void toBrowseScene()
    {
        if (mBrowseScene != null)
        {
            SceneManager.LoadScene(mBrowseScene);
        }
    }

    //管理界面 
    public void toManagerScene()
    {
        if (mManagerScene != null)
        {
            print("load scene: " + mManagerScene);
            SceneManager.LoadScene(mManagerScene);
        }
    }
}
