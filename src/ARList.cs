/*
 * Holds a list of AR items as returned by the server or saved locally, with a response code and
 * message. A private arId index is kept in step with ARItemList by Add, AddRange, Remove and
 * Clear. After JsonUtility fills the list, OnAfterDeserialize drops invalid items and builds the
 * index, so lookups by id work on deserialised lists. Changing ARItemList directly bypasses the
 * index.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class ARList<T> : ISerializationCallbackReceiver where T : ARItemBase
{
    public int code;
    public string message;
    public List<T> ARItemList = new List<T>();

    public void Clear()
    {
        ARItemList.Clear();
        arItemDict.Clear();
    }

    public void Add(T arItem)
    {
        ARItemList.Add(arItem);
        arItemDict.CheckAndAdd(arItem.arId, arItem);
    }

    public void AddRange(List<T> arItems)
    {
        ARItemList.AddRange(arItems);
        foreach (var tmp in arItems)
        {
            arItemDict.CheckAndAdd(tmp.arId, tmp);
        }
    }

    public bool Contains(T arItem)
    {
        return ARItemList.Contains(arItem);
    }

    public bool Contains(int id)
    {
        return arItemDict.ContainsKey(id);
    }

    public void Remove(T arItem)
    {
        arItemDict.Remove(arItem.arId);
        ARItemList.Remove(arItem);
    }

    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
        List<T> invalidArItemCollection = new List<T>();
        foreach (var arItem in ARItemList)
        {
            if (!arItem.IsValid())
            {
                invalidArItemCollection.Add(arItem);
                continue;
            }

            arItemDict.CheckAndAdd(arItem.arId, arItem);
        }

        // Removal runs after the loop because removing from ARItemList while enumerating it would
        // throw.
        foreach (var arItem in invalidArItemCollection)
        {
            ARItemList.Remove(arItem);
        }

        invalidArItemCollection.Clear();
        invalidArItemCollection = null;
    }

    /// <summary>
    /// 通过某个ARItem的id获取列表中的那个ARItem
    /// </summary>
    public T GetARItemById(int id, bool getReARItemList = false)
    {
        // The index answers when the flag is false or the id is indexed. Otherwise reARItemList,
        // which is never indexed, is scanned: the last match wins, and null comes back when
        // nothing matches.
        if (getReARItemList == false || arItemDict.ContainsKey(id))
            return arItemDict.GetValue(id);
        else
        {
            T item = default(T);
            foreach (var ar in reARItemList)
            {
                if (ar.arId == id)
                {
                    item = ar;
                }
            }
            return item;
        }
    }

    public List<T> reARItemList = new List<T>();

    private Dictionary<int, T> arItemDict = new Dictionary<int, T>();
}
