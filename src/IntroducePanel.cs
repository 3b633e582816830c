/*
 * Shows a text panel and tracks whether it is open; each Open resets the text's anchored position
 * to zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class IntroducePanel : MonoBehaviour
{
    public Text content;
    public bool IsActive { get; private set; }

    public void Open(string str)
    {
        content.text = str;
        gameObject.SetActive(true);
        IsActive = true;

        content.rectTransform.anchoredPosition = Vector2.zero;
    }

    public void Close()
    {
        gameObject.SetActive(false);
        IsActive = false;
    }
}
