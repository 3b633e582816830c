/*
 * Shows tapBtn only when the item the browser switches to has an AudioTap, listening only while
 * enabled.
 */
using UnityEngine;

public class DynamicBtn : MonoBehaviour
{
    public ARItemBrowser browser;
    public GameObject tapBtn;
    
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
        if(obj.AudioTap == null)
        {
            tapBtn.SetActive(false);
        }
        else
        {
            tapBtn.SetActive(true);
        }
    }
}
