/*
 * While exactly one finger touches the screen, spins the object about its own Y axis by the
 * negative of that finger's horizontal pixel movement each frame.
 */
using UnityEngine;

/// <summary>
///手动旋转不一致的轴旋转
/// </summary>
public class HorizonRotation : MonoBehaviour
{
    float y;
    float speed = 1000;
    void Update()
    {
        if (Input.touchCount == 1)
        {
            Touch tmpTouch = Input.GetTouch(0);
            y = tmpTouch.deltaPosition.x;
            transform.Rotate(new Vector3(0, -y, 0));
        }
        else
        {
            y = 0;
        }
    }

}
