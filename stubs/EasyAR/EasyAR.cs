// Stand-in for the EasyAR SDK: the licence check (which always refuses here, as no key can be checked),
// the engine's pause and quit, and the base behaviours the scripts derive from. There is no camera: the
// host's Found/Lost calls stand for the camera finding and losing a target, behind the licence check.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace EasyAR
{
    public enum StorageType { App, Assets, Absolute }

    public class ARBuilder
    {
        public static ARBuilder Instance { get; } = new ARBuilder();

        internal bool licensed;

        /// <summary>The SDK's licence check. The stand-in has no way to check a key, so it always refuses.</summary>
        public bool InitializeEasyAR(string key)
        {
            licensed = false;
            Debug.LogError("EasyAR: the licence key cannot be checked on this machine; the AR engine is not started");
            return licensed;
        }

        public bool EasyBuild() { return licensed; }
    }

    public static class Engine
    {
        public static void Pause() { Debug.Log("EasyAR: engine paused"); }
        public static void Resume() { Debug.Log("EasyAR: engine resumed"); }
        public static void OnApplicationQuit() { Debug.Log("EasyAR: engine stopped"); }
    }

    public class Target
    {
        public int Id { get; internal set; }
        public string Name { get; internal set; }
    }

    public class TargetAbstractBehaviour : MonoBehaviour
    {
        public event Action<TargetAbstractBehaviour> TargetFound;
        public event Action<TargetAbstractBehaviour> TargetLost;

        /// <summary>Host side: the camera found this target. Tracking runs only behind the licence check.</summary>
        public void Found()
        {
            if (Tracking() && TargetFound != null) TargetFound(this);
        }

        /// <summary>Host side: the camera lost this target.</summary>
        public void Lost()
        {
            if (Tracking() && TargetLost != null) TargetLost(this);
        }

        static bool Tracking()
        {
            if (!ARBuilder.Instance.licensed) Debug.LogError("EasyAR: no tracking without a licensed engine");
            return ARBuilder.Instance.licensed;
        }
    }

    public class ImageTargetBaseBehaviour : TargetAbstractBehaviour
    {
        static int nextId;
        ImageTrackerBaseBehaviour tracker;
        string imagePath;

        public event Action<ImageTargetBaseBehaviour, ImageTrackerBaseBehaviour, bool> TargetLoad;
        public event Action<ImageTargetBaseBehaviour, ImageTrackerBaseBehaviour, bool> TargetUnload;

        public Target Target { get; private set; }

        protected virtual void Awake() { }

        /// <summary>Loads the target into the bound tracker; the status says whether its picture exists.</summary>
        protected virtual void Start()
        {
            if (tracker == null) return;
            tracker.targets.Add(this);
            if (TargetLoad != null) TargetLoad(this, tracker, File.Exists(imagePath));
        }

        protected virtual void OnDestroy()
        {
            if (tracker == null || !tracker.targets.Remove(this)) return;
            if (TargetUnload != null) TargetUnload(this, tracker, true);
        }

        public bool Bind(ImageTrackerBaseBehaviour tracker)
        {
            this.tracker = tracker;
            return tracker != null;
        }

        public bool SetupWithImage(string path, StorageType storageType, string name)
        {
            imagePath = path;
            Target = new Target { Id = ++nextId, Name = name };
            return true;
        }
    }

    public class ImageTrackerBaseBehaviour : MonoBehaviour
    {
        /// <summary>The targets loaded into this tracker.</summary>
        public readonly List<ImageTargetBaseBehaviour> targets = new List<ImageTargetBaseBehaviour>();
    }

    public class ARCameraBaseBehaviour : MonoBehaviour { }
    public class ARSceneBaseBehaviour : MonoBehaviour { }
    public class ARSceneTrackerBaseBehaviour : MonoBehaviour { }
    public class CameraDeviceBaseBehaviour : MonoBehaviour { }
    public class CloudRecognizerBaseBehaviour : MonoBehaviour { }
    public class ObjectTargetBaseBehaviour : TargetAbstractBehaviour { }
    public class ObjectTrackerBaseBehaviour : MonoBehaviour { }
    public class QRCodeScannerBaseBehaviour : MonoBehaviour { }
    public class RealityPlaneBaseBehaviour : MonoBehaviour { }
    public class RecorderBaseBehaviour : MonoBehaviour { }
    public class RenderCameraBaseBehaviour : MonoBehaviour { }
    public class VideoPlayerBaseBehaviour : MonoBehaviour { }
}
