/*
 * Turns each ARItem into a new GameObject carrying an ARImageTargetBehaviour. Each target is bound
 * to the given image tracker, set up from the item's target image in the saved download folder,
 * and linked back to its item. The created objects are returned in input order.
 */
using UnityEngine;
using System.Collections.Generic;
using EasyAR;

public class ARTargetBuilder : ARTargetBuilderBase<ARItem>
{
    public override List<GameObject> ConstructARTarget(List<ARItem> arItems, ImageTrackerBehaviour imageTracker)
    {
        List<GameObject> targets = new List<GameObject>();
        foreach (ARItem item in arItems)
        {
            ARImageTargetBehaviour targetBehaviour;
            targets.Add(CreateTarget(item.name, out targetBehaviour));
            targetBehaviour.Bind(imageTracker);
            targetBehaviour.SetupWithImage(ARBundlePath.SavedPath + item.targetImagePath, StorageType.Absolute, item.name);   //根据图片名来创建AR识别图
            targetBehaviour.transform.rotation = Quaternion.Euler(-90, 0 ,0);
            targetBehaviour.SetARItem(item);
        }
        return targets;
    }

    private GameObject CreateTarget(string targetName, out ARImageTargetBehaviour targetBehaviour)
    {
        GameObject target = new GameObject(targetName);
        // Setting localPosition to zero on an object with no parent places it at the world origin.
        target.transform.localPosition = Vector3.zero;
        targetBehaviour = target.AddComponent<ARImageTargetBehaviour>();
        return target;
    }
}
