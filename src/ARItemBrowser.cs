/*
 * Shows one ARItem model at a time under this object, chosen by index, name or id, or pinned to a
 * tracked image target. Each time the bundle manager reports a loaded item list, the id lookup is
 * rebuilt and a choice is made. On first load, or if the shown item disappeared, a random item is
 * shown; otherwise the same item is shown again. Switching destroys the previous model and
 * disposes the previous item's assets. Update makes this object follow the attached target's
 * position.
 */
using UnityEngine;
using System.Collections.Generic;
using EasyAR;

public class ARItemBrowser : MonoBehaviour
{
    public bool AutoLoadARItem;

    private List<ARItem> itemList;
    private GameObject currentModel;

    private Vector3 oriPos;
    private Quaternion oriRot;
    private Vector3 oriScale;

    private Transform arTarget;

    //通过ARItemSetting设置ARName，删除AR后会重新执行OnArItemLoaded
    //判断currentARItem是否被删除，卸载当前的ARItem资源
    private bool isDeleteARItem;

    public ARItem CurrentARItem
    {
        get { return idToARItemDict.GetValue(IndexToId(currentIndex)); }
    }
    //当前展示的索引
    private int currentIndex = -1;

    /// <summary>
    /// Keyed by arId. When ids repeat, only the first item in the list is kept.
    /// </summary>
    private Dictionary<int, ARItem> idToARItemDict = new Dictionary<int, ARItem>();
    private Dictionary<int, GameObject> idToGameObjectDict = new Dictionary<int, GameObject>();

    public event System.Action<ARItem> OnARItemSwitch;
        
    private void OnEnable()
    {
        ARBundleManager<ARItem>.Instance.OnARItemLoaded += OnArItemLoaded;
    }

    private void OnDisable()
    {
        ARBundleManager<ARItem>.Instance.OnARItemLoaded -= OnArItemLoaded;
    }

    private void Start()
    {
        oriPos = transform.position;
        oriRot = transform.rotation;
        oriScale = transform.localScale;
    }

    private void Update()
    {
        if (arTarget != null)
        {
            // Only the position follows the target; rotation and scale are left as set.
            transform.position = arTarget.position;
        }
    }

    private void OnArItemLoaded(List<ARItem> arItems)
    {
        int oriCurrentId = -1;
        if (itemList != null)
        {
            // The shown id is remembered before itemList is replaced, because IndexToId reads the
            // list.
            oriCurrentId = IndexToId(currentIndex);
        }

        itemList = new List<ARItem>(arItems);

        //清除原始缓存
        foreach (GameObject obj in idToGameObjectDict.Values)
        {
            Destroy(obj);
        }
        idToARItemDict.Clear();
        idToGameObjectDict.Clear();

        foreach (ARItem arItem in arItems)
        {
            if (!idToARItemDict.ContainsKey(arItem.arId))
            {
                idToARItemDict.Add(arItem.arId, arItem);
            }
        }

        if (AutoLoadARItem && itemList.Count > 0)
        {
            // A currentIndex of -1 means nothing has been shown yet.
            if (currentIndex == -1)
            {
                currentIndex = Random.Range(0, itemList.Count);
                DisplayARItem(currentIndex);
            }
            //判断是否是更新载入或现在载入（当前是否有正在预览的filed），随机显示item
            else if (!idToARItemDict.ContainsKey(oriCurrentId))
            {
                // This flag is read once, and cleared, by IsDeleteARItem.
                isDeleteARItem = true;
                currentIndex = Random.Range(0, itemList.Count);
                DisplayARItem(currentIndex);
            }
            //更新资源时，重新展示显示ARItem
            else
            {
                // isSwitch is false because the same item reappears, so OnARItemSwitch is not
                // raised.
                DisplayARItemById(oriCurrentId, false);
            }

        }
    }

    //在ARDatabase中卸载资源
    public bool IsDeleteARItem()
    {
        // Read-and-clear: returns true at most once for each deletion.
        bool isDeleteCache = isDeleteARItem;
        if (isDeleteARItem)
        {
            isDeleteARItem = false;
        }
        return isDeleteCache;
    }

    //展示第index项的ARItem
    public void DisplayARItem(int index)
    {
        DisplayARItemById(IndexToId(index), true);
    }
    
    //展示对应id的ARItem
    public bool DisplayARItemById(int id, bool isSwitch = true)
    {
        GameObject model;
        ARItem oriArItem = null;

        ARItem arItem = idToARItemDict.GetValue(id);
        if (arItem != null)
        {
            // Reading Prefab may load the whole bundle synchronously.
            model = Instantiate(arItem.Prefab);
            model.transform.SetParent(transform, false);
        }
        else
        {
            Debug.Log(id);
            Debug.Log("没有对应id的模型");
            return false;
        }

        ResetBrower();

        // If a different item is shown now, keep it for disposal after the switch and move
        // currentIndex to the new item's position.
        if (id != IndexToId(currentIndex))
        {
            oriArItem = idToARItemDict.GetValue(IndexToId(currentIndex));
            currentIndex = IdToIndex(id);
        }

        if (currentModel != null)
        {
            Destroy(currentModel);
        }
        currentModel = model;

        if (OnARItemSwitch != null && isSwitch)
        {
            OnARItemSwitch(idToARItemDict.GetValue(id));
        }

        if (oriArItem != null)
        {
            // Disposal runs after the new model is in place and listeners have been told.
            oriArItem.Dispose();
        }

        return true;
    }

    //通过名字展示
    public void DisplayARItem(string name)
    {
        if (arTarget != null)
        {
            Debug.Log("当前识别到AR识别图，不能进行浏览");
            return;
        }

        // Every item with this name is displayed in turn, so with duplicate names the last match
        // stays shown.
        foreach (ARItem arItem in itemList)
        {
            if (name == arItem.name)
            {
                DisplayARItemById(arItem.arId, true);
            }
        }
    }

    public void HideCurrentModel()
    {
        if (currentModel != null)
        {
            currentModel.SetActive(false);
        }
    }

    private int IndexToId(int index)
    {
        if (index < 0 || index >= itemList.Count)
        {
            return -1;
        }
        return itemList[index].arId;
    }

    private int IdToIndex(int id)
    {
        return itemList.IndexOf(idToARItemDict.GetValue(id));
    }

    private int ARItemToIndex(ARItem item)
    {
        return itemList.IndexOf(item);
    }


    public void PrevARItem()
    {
        if (itemList.Count <= 0)
            return;

        // Wraps around: with 5 items and currentIndex 0, (0 - 1 + 5) % 5 = 4.
        DisplayARItem((currentIndex - 1 + itemList.Count) % itemList.Count);
    }

    public void NextARItem()
    {
        if (itemList.Count <= 0)
            return;

        // With 5 items, (4 + 1) % 5 = 0 wraps back to the first item; from currentIndex -1 this
        // also gives 0.
        DisplayARItem((currentIndex + 1) % itemList.Count);
    }

    //重置到原始位置，建议放到onDisable中，可以保证重新进入恢复
    private void ResetBrower()
    {
        transform.position = oriPos;
        transform.rotation = oriRot;
        transform.localScale = oriScale;
    }

    //当识别图识别成功后会调用
    //附着到arTarget上
    public void AttachARTarget(Transform arTarget, int id)
    {
        this.arTarget = arTarget;
        DisplayARItemById(id, true);
    }

    //当识别图识别丢失会调用
    public void DetachARTarget()
    {
        arTarget = null;
        // The model is hidden, not destroyed; the next DisplayARItemById replaces it.
        HideCurrentModel();
        ResetBrower();
    }
}
