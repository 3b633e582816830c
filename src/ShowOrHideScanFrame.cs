/*
 * Toggles the scan frame's active state on each button click and mirrors that state in
 * isScanFrameActive.
 */
using UnityEngine;

/// <summary>
/// 隐藏或显示扫描框
/// </summary>
public class ShowOrHideScanFrame : MonoBehaviour
{
    /// <summary>
    /// 扫描框物体引用
    /// </summary>
    [SerializeField]
    GameObject scanFrame;

    /// <summary>
    /// 扫描框当前状态
    /// </summary>
    public bool isScanFrameActive = true;

    void Start()
    {
        isScanFrameActive = scanFrame.activeInHierarchy;
    }

    public void onButtonClick()
    {
        //如果扫描框激活，则取消；若如果扫描框取消，则激活 
        scanFrame.SetActive(!scanFrame.activeInHierarchy);
        // Reading activeInHierarchy means a frame under an inactive parent counts as hidden, so a
        // click then sets it active.
        isScanFrameActive = scanFrame.activeInHierarchy;
    }
}
