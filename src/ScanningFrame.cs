using UnityEngine;

/// <summary>
/// 扫描框
/// </summary>
public class ScanningFrame : MonoBehaviour
{
    RectTransform rectTransform;
    /// <summary>
    /// The sweep runs between +312.6 and -312.6 on the anchored Y position.
    /// </summary>
    Vector3 startPos = new Vector3(0, 312.6f, 0);
    Vector3 endPos = new Vector3(0, -312.6f, 0);
    public float speed = 2;

    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        rectTransform.anchoredPosition3D = startPos;
    }

    /// <summary>
    /// On first activation OnEnable runs before Start, so rectTransform is still null here and
    /// Start sets the position instead.
    /// </summary>
    void OnEnable()
    {
        if (rectTransform != null)
        {
            rectTransform.anchoredPosition3D = startPos;
        }
    }

    // Update is called once per frame
    void Update()
    {
        //扫描框沿y轴运动 
        rectTransform.anchoredPosition3D -= Vector3.up * speed;

        //判断边界，当小于终点坐标后重置起始坐标
        if (rectTransform.anchoredPosition3D.y < endPos.y)
        {
            // Wraps back to the top once the frame passes the bottom. At the default speed of 2
            // units per frame, one sweep of 625.2 takes about 313 frames.
            rectTransform.anchoredPosition3D = startPos;
        }
    }
}
