/*
 * Keeps one lasting owner of the shared ARItem bundle manager. The first instance whose Init
 * succeeds survives scene loads and disposes the manager when destroyed; any later one removes
 * this component.
 */
using UnityEngine;

public class ARBundleBehaviour : MonoBehaviour
{
    public bool AutoLoadARItem;
    private bool isMain;

    private void Awake()
    {
        if (ARBundleManager<ARItem>.Instance.Init(this))
        {
            isMain = true;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(this);
        }
    }

    private void OnDestroy()
    {
        if (isMain)
        {
            ARBundleManager<ARItem>.Instance.Dispose();
        }
    }
}
