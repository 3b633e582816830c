/*
 * Shows one AR item prefab at a time and steps through the loaded list as a ring. While the
 * component is enabled it listens to ARBundleManager's load event. Each load replaces the shown
 * instance with item 0 and passes that item to the ARItemDetail found at Start. The turn methods
 * move the index with wraparound and swap the instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Test_Brower : MonoBehaviour
{
    /// <summary>
    /// Null until the first load event arrives, so the turn methods need a load before they are
    /// called.
    /// </summary>
    private List<ARItem> listItems;
    private int m_animalNum;
    /// <summary>
    /// The one prefab instance on screen; each display replaces it.
    /// </summary>
    private GameObject item;
    private ARItemDetail arItemDetail;

    public Test_Brower()
    {
    }

    void OnEnable()
    {
        ARBundleManager<ARItem>.Instance.OnARItemLoaded += OnArItemLoaded;

    }

    void OnDisable()
    {
        ARBundleManager<ARItem>.Instance.OnARItemLoaded -= OnArItemLoaded;
    }

    // Use this for initialization
    void Start()
    {
        arItemDetail = FindObjectOfType<ARItemDetail>();
    }

    private void OnArItemLoaded(List<ARItem> arItems)
    {
        
        listItems = arItems;
        Debug.Log(listItems.Count);
        if (listItems.Count>0)
        {
            m_animalNum = 0;
            DestroyAnimals(m_animalNum);
            DisplayAnimals(m_animalNum);
        }
        else
        {
            Debug.Log("没有资源包");

        }
    }
    private void DisplayAnimals(int a)
    {
        item = Instantiate(listItems[a].Prefab);
        arItemDetail.setaritem(listItems[a]);
        // Every new instance gets its own HorizonRotation component.
        item.AddComponent<HorizonRotation>();
        Debug.Log(a);
    }
    private void DestroyAnimals(int a)
    {
        // Unity's Destroy is deferred to the end of the frame, so the old instance briefly
        // coexists with the new one.
        Destroy(item);
    }

    public void turnAnimalLef()
    {
        if (listItems.Count <= 0)
            return;
        // Adding Count keeps the value non-negative before the modulo, e.g. Count 3, index 0: -1 +
        // 3 = 2, 2 % 3 = 2, the last item.
        this.m_animalNum = ((--this.m_animalNum) + listItems.Count) % listItems.Count;
        this.DestroyAnimals(0);
        this.DisplayAnimals(this.m_animalNum);
    }
    public void turnAnimaRight()
    {
        if (listItems.Count <= 0)
            return;
        // Wraps past the end, e.g. Count 3, index 2: 3 % 3 = 0.
        this.m_animalNum = (++(this.m_animalNum)) % listItems.Count;
        this.DestroyAnimals(0);
        this.DisplayAnimals(this.m_animalNum);
    }

}
