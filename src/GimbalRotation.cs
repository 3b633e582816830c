/*
 * Rotates the object like a trackball while a pointer drags over it. Each drag event turns it
 * about a world axis perpendicular to the screen-space movement, by an angle proportional to the
 * distance moved.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GimbalRotation : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    public float sensitivity;
    Vector2 prePointPos;
    Vector2 curPointPos;
    bool isPointDown;

    private void Update()
    {

    }

    public void OnPointerDown(PointerEventData eventData)
    {
        prePointPos = curPointPos = Input.mousePosition;
        isPointDown = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isPointDown = false;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (isPointDown == true)
        {
            curPointPos = Input.mousePosition;
            Vector3 ro = new Vector3(curPointPos.x - prePointPos.x, curPointPos.y - prePointPos.y, 0).normalized;
            // A drag to the right gives (1,0,0) × (0,0,1) = (0,-1,0), which turns the object about
            // world −Y. A zero-length move normalizes to zero and produces no rotation.
            Vector3 axis = Vector3.Cross(ro, Vector3.forward);
            float angle = Vector3.Distance(curPointPos, prePointPos);
            transform.Rotate(axis, sensitivity * angle * Time.deltaTime, Space.World);
            prePointPos = curPointPos;
        }
    }
}
