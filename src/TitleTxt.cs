/*
 * Sets this object's Text to the name of each item the browser switches to.
 */
using UnityEngine;
using UnityEngine.UI;

public class TitleTxt : MonoBehaviour
{
    public ARItemBrowser browser;
    void OnEnable()
    {
        browser.OnARItemSwitch += OnARItemSwitch;
    }

    void OnDisable()
    {
        browser.OnARItemSwitch -= OnARItemSwitch;
    }

    void OnARItemSwitch(ARItem obj)
    {
        GetComponent<Text>().text = obj.name;
    }
}
