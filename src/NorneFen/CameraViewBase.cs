/*
 * Keeps a camera at a set angle and distance from a leader transform. CameraViewBase finds a
 * camera (assigned, tagged, or main) and wraps it in a new parent under this transform. Every
 * LateUpdate it hands leader and parent to CameraViewSetting.Apply, which moves the parent,
 * optionally with spring smoothing, and can turn it toward the leader. Lookup is retried in Awake,
 * Start, on each scene load, and whenever the camera or parent is missing.
 */
namespace NorneFen
{

    using System;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    [Serializable]
    public class CameraViewSetting
    {
        public Vector3 cameraAngle = new Vector3(45f, 0f, 0f);
        public float distance = 3f;
        public float springStrength;
        public float springThreshold;

        public bool rotateXFixed = true;
        public bool rotateYFixed = true;
        public bool rotateZFixed = true;
        public bool lookLeader = true;
        public float maxSpringDistance = 10f;

        public void Apply(Transform parent, Transform cameraParent, Camera camera)
        {
            var angles = parent.rotation.eulerAngles;

            // Axes left unfixed add the leader's Euler angle. For example, cameraAngle (45, 0, 0)
            // with only Y free and a leader yaw of 90 gives (45, 90, 0).
            Vector3 vecRot = cameraAngle;
            if (!rotateXFixed)
                vecRot.x += angles.x;
            if (!rotateYFixed)
                vecRot.y += angles.y;
            if (!rotateZFixed)
                vecRot.z += angles.z;
            
            Quaternion quatRot = Quaternion.Euler(vecRot);
            // The camera sits distance units along the rotated back axis. With (45, 0, 0) and
            // distance 3, the offset is about (0, 2.12, -2.12), above and behind the leader.
            var disOffs = quatRot * (Vector3.back * distance);


            if (springStrength == 0f)
            {
                cameraParent.position = parent.position + disOffs;
            }
            else
            {
                var movePos = parent.position + disOffs;
                var dist = movePos - cameraParent.position;
                var distMagnitued = dist.magnitude;

                // A gap of maxSpringDistance or more snaps straight to the target instead of
                // springing across it.
                if (distMagnitued >= maxSpringDistance)
                {
                    cameraParent.position = movePos;
                }
                else
                {
                    cameraParent.position = Dynamics.SpringLerp(cameraParent.position, movePos, springStrength, Time.deltaTime);

                    // springThreshold is compared with the squared remaining distance, so a
                    // threshold of 0.01 snaps within 0.1 units.
                    if (springThreshold > (movePos - cameraParent.position).sqrMagnitude)
                    {
                        cameraParent.position = movePos;
                    }
                }
            }

            if (lookLeader)
            {
                cameraParent.LookAt(parent, Vector3.up);
            }
        }
    }


    public class CameraViewBase : MonoBehaviour
    {
        public Camera viewCamera;
        public string cameraTag;

        public Transform cameraLeader;
        protected Transform mCameraParent;

        public CameraViewSetting setting = new CameraViewSetting();

        [EditorButton("ApplyCamera", "", "", false, 0f, true, true)]
        public bool applyCamera;

        /// <summary>
        /// This runs from LateUpdate, after Update has moved the leader. With no leader set, this
        /// object's own transform is followed.
        /// </summary>
        public void ApplyCamera()
        {
            if (!viewCamera || !mCameraParent)
            {
                FindCamera();
            }

            if (viewCamera)
            {
                setting.Apply(cameraLeader ? cameraLeader : transform, mCameraParent, viewCamera);
            }
        }

        /// <summary>
        /// The event is static, so it is shared by every instance. It is raised each time
        /// FindCamera finishes setting up a camera and parent.
        /// </summary>
        public static EventDelegates1<CameraViewBase> onSetupCamera = new EventDelegates1<CameraViewBase>();

        public void FindCamera()
        {
            // Keeps an assigned camera, else falls back to Camera.main. With a tag, the first
            // tagged camera in Camera.allCameras wins.
            var cam = viewCamera ? viewCamera : Camera.main;
            if (!viewCamera && !string.IsNullOrEmpty(cameraTag))
            {
                foreach (var c in Camera.allCameras)
                {
                    if (c.gameObject.CompareTag(cameraTag))
                    {
                        cam = c;
                        break;
                    }
                }
            }
            viewCamera = cam;

            if (!viewCamera)
                return;
            
            if (!mCameraParent)
            {
                mCameraParent = new GameObject(viewCamera.name + "_Parent").transform;
            }

            // The parent takes the camera's local values under this transform, and the camera is
            // zeroed inside it. Apply then moves only the parent.
            mCameraParent.SetParent(this.transform);
            mCameraParent.transform.localPosition = viewCamera.transform.localPosition;
            mCameraParent.transform.localRotation = viewCamera.transform.localRotation;
            mCameraParent.transform.localScale = viewCamera.transform.localScale;

            viewCamera.transform.SetParent(mCameraParent);
            viewCamera.transform.localPosition = Vector3.zero;
            viewCamera.transform.localRotation = Quaternion.identity;
            viewCamera.transform.localScale = Vector3.one;

            onSetupCamera.Invoke(this);
        }

        protected virtual void Awake()
        {
            if (!viewCamera)
            {
                FindCamera();
            }

            // The handler is removed in OnDestroy so the scene event stops calling a destroyed
            // component.
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        protected virtual void Start()
        {
            if (!viewCamera)
            {
                FindCamera();
            }
            if (!viewCamera)
            {
                // With no camera found by Start, disabling the component stops LateUpdate from
                // running ApplyCamera every frame.
                this.enabled = false;
            }
        }

        protected virtual void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        protected virtual void LateUpdate()
        {
            ApplyCamera();
        }

        protected virtual void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (!viewCamera)
            {
                FindCamera();
            }
        }
    }

}
