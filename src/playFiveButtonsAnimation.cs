using UnityEngine;

/// <summary>
/// 简单控制播放动画
/// </summary>
public class playFiveButtonsAnimation : MonoBehaviour
{

    public Animation ani;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
    //点击调用
    public void OnClick()
    {
        // The clip name must match a clip on ani, or Play returns false and nothing animates.
        ani.Play("OptionsClickAnimation");
    }
}
