/*
 * Extends the shared scene resource component with per-scene data: tutorial zones and spawn point,
 * texture bake results, NavMesh test points and two player-light flags. Each light flag's public
 * value combines its serialized toggle, the global light option and the current scene, so it can
 * change without its setter running. For that reason the component publishes both values again
 * when the scene changes and when the global option raises its change event. It subscribes to that
 * event in Awake and unsubscribes in OnDestroy. An editor button computes a NavMesh path from the
 * test point to the access point, and that path is drawn as gizmos while the object is selected.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using NorneFen;

namespace TORRILIO
{
    public class SceneRes : NorneFen.GDK.SceneRes
    {
        /// <summary>
        /// Static, so one mask is shared by every instance rather than stored per scene object.
        /// </summary>
        public static LayerMask blockLayers;

        public SceneOptimizer sceneOptimizer;
        public Bounds terrainBounds;

        public Transform accessPoint;
        public Transform testPoint;
        [SerializeField]
		private bool _usePlayerLight_Point;
        [DataObservable]
        public bool usePlayerLight_Point
        {
            get
            {
                // True only when the toggle is on, the global light option is on, and a scene is
                // set that is not a doll tower; with the toggle on but useLight off, the result is
                // false.
                return _usePlayerLight_Point && OptionManager.instance.useLight && scene && !scene.isDollTower;
            }
            set
            {
                this.CheckUpdateData("usePlayerLight_Point", ref _usePlayerLight_Point, value);
            }
        }
        [SerializeField]
        private bool _usePlayerLight_Spot = true;
        [DataObservable]
        public bool usePlayerLight_Spot
        {
            get
            {
                return _usePlayerLight_Spot && OptionManager.instance.useLight && scene && !scene.isDollTower;
            }
            set
            {
                this.CheckUpdateData("usePlayerLight_Spot", ref _usePlayerLight_Spot, value);
            }
        }
        public Scene scene
        {
            get
            {
                // Yields null when the base scene is not this namespace's Scene type, which makes
                // both light getters return false.
                return base.scene as Scene;
            }
            set
            {
                base.scene = value;
            }
        }

        public Bounds tutorialZone, tutorialTargetZone;

        public Vector3 tutorialSpawnPosition;
        public GameObject tutorialTargetMark;

        public List<MB2_TextureBakeResults> terrainResults = new List<MB2_TextureBakeResults> ();
        public List<MB2_TextureBakeResults> blocksResults = new List<MB2_TextureBakeResults> ();
        public List<MB2_TextureBakeResults> otherResults = new List<MB2_TextureBakeResults> ();

        public Vector2 optimizerGridCount = new Vector2 (3, 3);

        private NavMeshPath mPathForRandom;

        [EditorButton("TestPathFind")]
        public bool testPathFind = false;
        private NavMeshPath mTestPath;
        /// <summary>
        /// The corner buffer is reused on every gizmo draw, so a path with more than 100 corners is
        /// drawn only up to its first 100.
        /// </summary>
        private Vector3[] mCorners = new Vector3[100];
		
        public void TestPathFind ()
        {
            if (!testPoint)
                return;
            if (mTestPath == null)
                mTestPath = new NavMeshPath ();
            // An area mask of -1 sets every bit, so all NavMesh areas may be crossed; the result
            // stays in mTestPath for the gizmo drawing.
            if (NavMesh.CalculatePath (testPoint.position, accessPoint.position, -1, mTestPath))
                Debug.Log ("<color=#007700>CalculatePath Success (" + mTestPath.status + ") !!!</color>");
            else
                Debug.Log ("<color=#ff0000>CalculatePath Fail " + mTestPath.status + ") !!!</color>");

        }
        protected override void Awake()
        {
            // The subscription is on a static list and must be undone in OnDestroy, or the list
            // keeps calling into a destroyed component.
            OptionManager.onChangeUseLight.Add(OnChangeUseLight);
            base.Awake ();
			// 튜토리얼 타겟 마크 자리 잡아주고 비활성화
			mTestPath = new NavMeshPath ();
			if (tutorialTargetMark) {
				tutorialTargetMark.transform.position = tutorialTargetZone.center;
				tutorialTargetMark.SetActive (false);
			}
        }

        protected override void Start()
        {
			base.Start ();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            OptionManager.onChangeUseLight.Remove(OnChangeUseLight);
        }

        protected override void OnChangeScene()
        {
            base.OnChangeScene();
            // The getters depend on the new scene, so observers are pushed the recomputed values
            // here.
            this.UpdateData("usePlayerLight_Point", usePlayerLight_Point);
            this.UpdateData("usePlayerLight_Spot", usePlayerLight_Spot);
        }

        private void OnChangeUseLight()
        {
            this.UpdateData("usePlayerLight_Point", usePlayerLight_Point);
            this.UpdateData("usePlayerLight_Spot", usePlayerLight_Spot);
        }
        protected override void OnDrawGizmosSelected()
        {
            base.OnDrawGizmosSelected ();
            Gizmos.color = new Color (1, 1, 0, 0.5f);
            Gizmos.DrawCube (tutorialZone.center, tutorialZone.size);
            Gizmos.DrawCube (tutorialTargetZone.center, tutorialTargetZone.size);
            Gizmos.DrawSphere(tutorialSpawnPosition, 1);
            if (mTestPath != null)
            {
                // Returns how many corners were written into the buffer; it is 0 for an empty or
                // uncalculated path.
                int length = mTestPath.GetCornersNonAlloc(mCorners);
                if (mTestPath != null && length > 0)
                {
                    Gizmos.color = Color.blue;
                    // Joins consecutive corners, so 3 corners give 2 segments and a single corner
                    // draws nothing.
                    for (int i = 0; i < length - 1; i++)
                    {
                        Gizmos.DrawLine(mCorners[i], mCorners[i + 1]);
                    }
                }
            }
        }
    }
}
