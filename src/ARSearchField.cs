/*
 * Sends the typed name to ARBundleManager's web search and clears the field whenever the browser
 * switches to another item.
 */
using UnityEngine;
using UnityEngine.UI;

public class ARSearchField : MonoBehaviour
{
    InputField inputBar;
    public Button searchBtn;

    public UIManager uiManager;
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
        // GetComponent is used here because inputBar is assigned only in Start, which runs after
        // OnEnable.
        GetComponent<InputField>().text = string.Empty;
    }

    void Start()
    {
        inputBar = GetComponent<InputField>();
        if (searchBtn != null)
        {
            searchBtn.onClick.AddListener(Search);
            searchBtn.onClick.AddListener(uiManager.CloseCamera);
        }
        
        // Empty input is ignored; a non-empty submission also puts uiManager into search mode and
        // stores the search key.
        inputBar.onEndEdit.AddListener((str) =>
        {
            if (!string.IsNullOrEmpty(str))
            {
                ARBundleManager<ARItem>.Instance.SearchWebARListByName(str);
                uiManager.SetSearchMode(true);
                uiManager.searchKey = str;
            }
        });

    }

    /// <summary>
    /// The button path only sends the query, and only when uiManager is set; it does not set search
    /// mode or the key.
    /// </summary>
    public void Search() 
    {
        if (uiManager != null)
        {
            WebSearchARList();
        }
    }

    public void WebSearchARList() 
    {
        if (inputBar == null)
        {
            return;
        }
        ARBundleManager<ARItem>.Instance.SearchWebARListByName(inputBar.text);
    }

}
