/*
 * Scrolls content horizontally while the pointer is held on this button, stopping when it is
 * released or leaves the button.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ScrollButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler,IPointerExitHandler
{
    public enum  Direction
    {
        Left,Right
    }

    public Direction direction;
    public RectTransform scrollView;
    public RectTransform content;
    public float speed;
    /// <summary>
    /// Set only by the pointer handlers; Update moves content only while it is true.
    /// </summary>
    bool isPointDown;

    void Update()
    {
        if (isPointDown)
        {
            float x = content.anchoredPosition.x;
            if(direction == Direction.Left)
            {
                x -= speed;
            }
            else
            {
                x += speed;
            }
            // Example: with a view 800 wide and content 1200 wide, x stays between -400 and 0, so
            // the content's edges never pass into the view.
            x = Mathf.Clamp(x, scrollView.rect.width - content.rect.width, 0f);
            content.anchoredPosition = new Vector2(x, content.anchoredPosition.y);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        isPointDown = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isPointDown = false;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isPointDown = false;
    }
}
