/*
 * Subclasses create scene objects for AR items under the given image tracker.
 */
using System.Collections.Generic;
using UnityEngine;
using EasyAR;

public abstract class ARTargetBuilderBase<T> where T : ARItemBase
{
    public abstract List<GameObject> ConstructARTarget(List<T> arItems, ImageTrackerBehaviour imageTracker);
}
