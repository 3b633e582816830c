/*
 * While enabled, each item-list load reported by the bundle manager asks the manager to build
 * image targets with a fresh ARTargetBuilder; the list passed in is ignored.
 */
using UnityEngine;

public class ARTargetConstructor : MonoBehaviour
{
    private void OnEnable()
    {
        ARBundleManager<ARItem>.Instance.OnARItemLoaded += OnArItemLoaded;
    }

    private void OnDisable()
    {
        ARBundleManager<ARItem>.Instance.OnARItemLoaded -= OnArItemLoaded;
    }

    private void OnArItemLoaded(System.Collections.Generic.List<ARItem> arItems)
    {
        ARBundleManager<ARItem>.Instance.ConstructARTarget(new ARTargetBuilder());
    }
}
