/*
 * Holds the category list read from JSON and starts every category's thumbnail download.
 */
using System.Collections.Generic;
using UnityEngine;

public class ARBundleTypeList
{
    public List<ARBundleType> ARTypeList;

    public void LoadThumbnail(MonoBehaviour mono)
    {
        foreach (var type in ARTypeList)
        {
            type.LoadThumbnail(mono);
        }
    }
}
