/*
 * Hosts the category toggles and a toggle for locally stored items. LoadTypeList subscribes to the
 * manager's type-list event and requests the list; every result spawns one ARTypeItem per type
 * under content. The subscription is removed in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ARTypePanel : MonoBehaviour
{
    public Transform content;
    public GameObject arTypeItem;
    public Toggle localToggle;
    public UIManager uiManager;
    public ToggleGroup toggleGroup;

    void OnEnable()
    {
    }

    /// <summary>
    /// Wdiget移动到后面时的重置
    /// </summary>
    public void ResetToggles()
    {
        // Turning localToggle on fires its listener from Start, which shows the local items.
        if(localToggle != null && toggleGroup != null)
        {
            toggleGroup.SetAllTogglesOff();
            localToggle.isOn = true;
        }
    }

    void OnDestroy()
    {
        ARBundleManager<ARItem>.Instance.OnARTypeListLoaded -= OnARTypeListLoaded;
    }


    void Start()
    {
        localToggle.onValueChanged.AddListener((b) => { if (b) uiManager.ShowLocalARItem(); });
    }

    public void LoadTypeList()
    {
        ARBundleManager<ARItem>.Instance.OnARTypeListLoaded += OnARTypeListLoaded;
        ARBundleManager<ARItem>.Instance.LoadARTypeList();
    }

    void OnARTypeListLoaded(List<ARBundleType> obj)
    {
        SpawnARTypeItem(obj);
    }

    void SpawnARTypeItem(List<ARBundleType> arTypeList)
    {
        foreach (var type in arTypeList)
        {
            GameObject go = Instantiate(arTypeItem);
            // Passing false keeps the template's local layout values rather than its world
            // position.
            go.transform.SetParent(content, false);
            go.SetActive(true);
            go.GetComponent<ARTypeItem>().SetProperty(content, type, this);
        }
    }
}
