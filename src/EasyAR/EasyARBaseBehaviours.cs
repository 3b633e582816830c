/*
 * Declares concrete MonoBehaviour subclasses of the EasyAR base behaviours, plus EasyARBehaviour,
 * which starts the engine. EasyARBehaviour initializes once from Awake using its Key, then builds
 * the AR setup through ARBuilder and logs an error if building fails. It also passes application
 * pause, resume and quit on to the Engine.
 */
using UnityEngine;

namespace EasyAR
{
    /// <summary>
    /// 使用EasyAR提供的官方Prefab时，需要用到所有派生自下列类的MonoBehaviour
    /// </summary>

    public class ARCameraBehaviour : ARCameraBaseBehaviour { }
    public class ARSceneBehaviour : ARSceneBaseBehaviour { }
    public class ARSceneTrackerBehaviour : ARSceneTrackerBaseBehaviour { }
    public class CameraDeviceBehaviour : CameraDeviceBaseBehaviour { }
    public class CloudRecognizerBehaviour : CloudRecognizerBaseBehaviour { }
    public class EasyARBehaviour : MonoBehaviour
    {
        [TextArea(1, 10)]
        public string Key;
        /// <summary>
        /// Guards Initialize so that a second call, from Awake or elsewhere, does nothing.
        /// </summary>
        private bool initialized;
        protected virtual void Awake()
        {
            Initialize();
        }

        protected virtual void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                Engine.Pause();
            }
            else
            {
                Engine.Resume();
            }
        }

        protected virtual void OnApplicationQuit()
        {
            Engine.OnApplicationQuit();
        }

        public void Initialize()
        {
            if (initialized)
            {
                return;
            }
            // Set before the work is done, so a failed build is not retried by later calls.
            initialized = true;
            ARBuilder.Instance.InitializeEasyAR(Key);
            if (!ARBuilder.Instance.EasyBuild())
            {
                Debug.LogError("fail to build AR");
            }
        }
    }
    public class ImageTargetBehaviour : ImageTargetBaseBehaviour { }
    public class ImageTrackerBehaviour : ImageTrackerBaseBehaviour { }
    public class ObjectTargetBehaviour : ObjectTargetBaseBehaviour { }
    public class ObjectTrackerBehaviour : ObjectTrackerBaseBehaviour { }
    public class QRCodeScannerBehaviour : QRCodeScannerBaseBehaviour { }
    public class RealityPlaneBehaviour : RealityPlaneBaseBehaviour { }
    public class RecorderBehaviour : RecorderBaseBehaviour { }
    public class RenderCameraBehaviour : RenderCameraBaseBehaviour { }
    public class VideoPlayerBehaviour : VideoPlayerBaseBehaviour { }
}
