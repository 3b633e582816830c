/*
 * Shows a device camera feed on this object's RawImage. PlayCamera activates the object and starts
 * a coroutine that asks for camera permission. It then picks a device by facing, builds a
 * WebCamTexture at cameraSize, mirrors front feeds and plays. StopCamera stops the shared texture
 * and deactivates the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WebCamera : MonoBehaviour
{
    /// <summary>
    /// 可用摄像头名称
    /// </summary>
    private string deviceName;
    /// <summary>
    /// WebCam摄像机对象
    /// </summary>
    private WebCamTexture _webCamera;

    /// <summary>
    /// WebCam摄像机宽高
    /// </summary>
    public Vector2 cameraSize = new Vector2(1920, 1080);
    // Use this for initialization
    void Start()
    {
        
    }

    public void PlayCamera(bool isFront = false)
    {
        // StartCoroutine fails on an inactive GameObject, and StopCamera deactivates this one, so
        // it is activated first.
        gameObject.SetActive(true);
        StartCoroutine(InitCameraCor(isFront));
    }

    public void StopCamera()
    {
        // With no texture or a stopped one the object is left as it is.
        if (_webCamera == null || _webCamera.isPlaying == false)
        {
            return;
        }
        _webCamera.Stop();
        gameObject.SetActive(false);
    }
    public IEnumerator InitCameraCor(bool isFront)
    {
        // Waits until the user answers the permission prompt.
        yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);
        if (Application.HasUserAuthorization(UserAuthorization.WebCam))
        {
            WebCamDevice[] devices = WebCamTexture.devices;//获取连接到计算机上的设备摄像头数组
            // Every matching device replaces the texture, so the last match wins, e.g. of two rear
            // cameras the second is used.
            foreach (var item in devices)
            {
                //选择朝向匹配的摄像头
                if (item.isFrontFacing == isFront)
                {
                    // The previous texture, including one from an earlier call, is stopped and
                    // destroyed before being replaced.
                    if (_webCamera != null)
                    {
                        _webCamera.Stop();
                        Destroy(_webCamera);
                    }
                    _webCamera = new WebCamTexture(item.name, (int)cameraSize.x, (int)cameraSize.y);
                }
            }
            // This is null only when no device matched and no earlier call made a texture;
            // otherwise an earlier texture is played again.
            if (_webCamera == null)
            {
                yield break;
            }
            //前置摄像头水平翻转
            if (isFront)
            {
                // A negative x scale mirrors the front camera image horizontally.
                transform.localScale = new Vector3(-1, 1, 1);
            }
            else
            {
                transform.localScale = new Vector3(1, 1, 1);
            }
            GetComponent<RawImage>().texture = _webCamera;
            _webCamera.Play();
        }
    }
}
