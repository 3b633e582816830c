/*
 * Base AR item with an id, a target image path and a bundle path; subclasses define validity and
 * equality.
 */
using UnityEngine;

public abstract class ARItemBase
{
    public int arId;
    public string targetImagePath;
    public string bundlePath;

    public abstract bool IsValid();

    public abstract bool IsEqual(ARItemBase arItem);
}
