/*
 * Image target that carries an ARItem and passes tracking events to the scene's ARItemBrowser.
 * When the target is found, the browser is attached to this transform and shows the item by its
 * arId; when it is lost, the browser detaches. Load and unload events are only logged.
 */
using UnityEngine;
using EasyAR;

public class ARImageTargetBehaviour : ImageTargetBehaviour {

    private ARItem arItem;
    private ARItemBrowser browser;

    public ARItem GetARItem() {
        return arItem;
    }

    public void SetARItem(ARItem item) { 
        arItem = item;
    }

    protected override void Awake() {
        base.Awake();
        
        TargetFound += OnTargetFound;
        TargetLost += OnTargetLost;
        TargetLoad += OnTargetLoad;
        TargetUnload += OnTargetUnload;
    }

	protected override void Start () {
        base.Start();

        // The browser is looked up once here, so one must be in the scene when Start runs; the
        // found and lost handlers use it directly.
        browser = FindObjectOfType<ARItemBrowser>(); 

    }

    private void OnTargetFound(TargetAbstractBehaviour behaviour) { 
        Debug.Log("Found: " + Target.Id);
        // SetARItem must have been called before tracking finds this target, because arItem.arId
        // is read here.
        browser.AttachARTarget(transform, arItem.arId);
    }

    private void OnTargetLost(TargetAbstractBehaviour behaviour) { 
        Debug.Log("Lost: " + Target.Id);
        browser.DetachARTarget();

    }

    private void OnTargetLoad(ImageTargetBaseBehaviour behaviour, ImageTrackerBaseBehaviour tracker, bool status) { 
        Debug.Log("Load target (" + status + "): " + Target.Id + " (" + Target.Name + ")" + "  -> " + tracker);
    }

    private void OnTargetUnload(ImageTargetBaseBehaviour behaviour, ImageTrackerBaseBehaviour tracker, bool status) { 
        Debug.Log("Unload target (" + status + "): " + Target.Id + " (" + Target.Name + ")" + "  -> " + tracker);
    }

}
