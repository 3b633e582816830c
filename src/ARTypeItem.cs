/*
 * Represents one AR category as a toggle; when it turns on, it opens the item panel titled with
 * the category name and requests the web AR list for typeId.
 */
using UnityEngine;
using UnityEngine.UI;

public class ARTypeItem : MonoBehaviour
{
    [HideInInspector]
    public int typeId;
    public Text typeName;
    public Text shadow;
    public RawImage thumbnail;
    public Toggle toggle;
    private ARTypePanel arTypePanel;

    void Start()
    {
    }

    void ShowARItem()
    {
        Debug.Log("typeID:" + typeId);
        if (arTypePanel.uiManager != null)
        {
            arTypePanel.uiManager.ShowARItemPanel(typeName.text);
        }
        ARBundleManager<ARItem>.Instance.RefreshWebARList(typeId);
    }

    public void SetProperty(int typeId, string typeName, Texture2D thumbnail, ARTypePanel arTypePanel)
    {
        this.typeId = typeId;
        this.typeName.text = typeName;
        if(shadow != null)
        {
            shadow.text = typeName;
        }
        if (this.thumbnail != null && thumbnail != null)
        {
            this.thumbnail.texture = thumbnail;
        }
        this.arTypePanel = arTypePanel;
        // Only the change to on acts, so being switched off by the group does not trigger a
        // request.
        toggle.onValueChanged.AddListener((b) =>
        {
            if (b) ShowARItem();
        });
        // Joining the ToggleGroup on the panel's content allows at most one category to be on at a
        // time.
        toggle.group = arTypePanel.content.GetComponent<ToggleGroup>();
    }

    public void SetProperty(Transform parent, ARBundleType type, ARTypePanel arTypePanel)
    {
        // No thumbnail is passed, so the null check in the other overload leaves the image
        // unchanged.
        SetProperty(type.id, type.typeName, null, arTypePanel);
    }



    void OnThumbnailTextureLoaded(Texture2D tx) 
    {
        thumbnail.texture = tx;
    }
}
