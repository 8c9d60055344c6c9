/*
 * Drives gaze-based input for a VR scene: each frame it optionally rotates the eye transform from
 * mouse movement, handles click, cancel and recenter buttons, and then casts a ray from the eye to
 * find what it is looking at. CheckEyeRay combines the UI raycast from VRInputModule with a sorted
 * physics raycast, sets hoverObject and places the cursor. Selection lives in a private set that
 * Add/Remove/Clear methods edit, while click handling in LateUpdate changes selection through the
 * hovered object's isSelected flag. The eye transform is found by tag in OnPostAwake and again
 * after every scene load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace NorneFen.VR
{
  public class VRInputManager : ManagerBase<VRInputManager>
  {
    [NonSerialized]
    public bool checkEyeRay = true;
    public string clickInputButton = "Submit";
    public string clickCancelButton = "Cancel";
    public string clickRecenterButton = "Recenter";

    [NonSerialized]
    public bool checkEyeSelection = true;
    /// <summary>
    /// A physics hit is skipped when any function in this list returns true for it.
    /// </summary>
    public List<Func<RaycastHit, bool>> funcIgnoreCollisions = new List<Func<RaycastHit, bool>>();

    public Transform vrEye
    {
      get => mVrEye;
      set
      {
        if (mVrEye == value) return;
        mVrEye = value;
      }
    }
    private Transform mVrEye = null;

    public VRCursor eyeCursor => mEyeCursor;
    public VRCursor eyeCursorPrefab = null;

    [DataObservable]
    public bool isCursorVisible
    {
      get =>
        eyeCursor
        && eyeCursor.gameObject.activeSelf;
      set
      {
        if (!eyeCursor) return;
        if (eyeCursor.gameObject.activeSelf == value) return;

        eyeCursor.gameObject.SetActive(value);

        this.UpdateData("isCursorVisible", isCursorVisible);
      }
    }

    public float eyeMaxDist = 50.0f;

    public LayerMask eyeRayLayers;
    public float eyeRayMaxDist = float.MaxValue;
    private Collider  mHitCollider = null;
    public Collider hitCollider => mHitCollider;
    
    [DataObservable]
    public bool hitEyeRay
    {
      get => mHitEyeRay;
      protected set
      {
        if (mHitEyeRay == value) return;

        mHitEyeRay = value;
        this.UpdateData("hitEyeRay", hitEyeRay);
      }
    }
    private bool mHitEyeRay = false;

    public VRInputObject hoverObject
    {
      get => mHoverObject;
      set
      {
        if (mHoverObject == value) return;
       
        if (mHoverObject && !mHoverObject.isSelected)
        {
          mHoverObject.isHover = false;
          this.eyeCursor.vrObject = null;
        }

        mHoverObject = value;

        if (mHoverObject)
        {
          mHoverObject.isHover = true;
        }
      }
    }
    private VRInputObject mHoverObject = null;

    public bool multipleSelection = false;

    public bool isExistSelectedObject => mSelectedObjects.Count > 0;

    [Serializable]
    public class Simulation
    {
      public bool simulateMouse = true;
      public float mouseSensitivity = 1.0f;
      [NonSerialized]
      public Vector2 mousePosition;

      public bool ignoreWhileButtonDown = true;
      public bool ignoreWhileShiftDown = true;
    }
    public Simulation simulation = new Simulation();

    public string vrEyeTag = string.Empty;

    private VRCursor mEyeCursor = null;
    
    private HashSet<VRInputObject> mSelectedObjects = new HashSet<VRInputObject>();

    public override void OnPostAwake()
    {
      base.OnPostAwake();

      // instantiate prefabs
      if (eyeCursorPrefab)
        mEyeCursor = ObjectCacheManager.instance.InstantiateComponent(eyeCursorPrefab, transform, true);

      SetupVr();

      // The handler is removed again in OnDestroy, because the static sceneLoaded event would
      // otherwise keep calling into a destroyed manager.
      SceneManager.sceneLoaded += OnSceneLoaded;
    }

    protected virtual void Start()
    {
      InitSimulationMouse();
    }

    protected virtual void OnDestroy()
    {
      if (mEyeCursor)
      {
        ObjectCacheManager.Destroy(mEyeCursor.gameObject);
        mEyeCursor = null;
      }

      SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    protected virtual void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
      InitSimulationMouse();
      SetupVr();
    }

    public void InitSimulationMouse()
    {
      if (this.simulation.simulateMouse)
      {
      }
    }

    protected virtual void Update()
    {
      UpdateSimulation();
    }

    protected virtual void LateUpdate()
    {
      // recneter camera
      if (Input.GetButtonDown(this.clickRecenterButton))
      {
        UnityEngine.XR.InputTracking.Recenter();
      }

      // Selection runs before CheckEyeRay, so a click acts on the object hovered at the end of the
      // previous frame; while the pointer is over UI, clicks and cancels are ignored here.
      if (checkEyeSelection)
      {
        var eventSystem = UnityEngine.EventSystems.EventSystem.current;
        if (!eventSystem || !eventSystem.IsPointerOverGameObject())
        {
          // Runs every frame the pointer is not over UI, so auto-toggle objects stay selected for
          // at most one frame.
          ClearToggleObjects();

          if (Input.GetButtonDown(clickInputButton))
          {
            // 마우스 클릭
            if (hoverObject && !hoverObject.ignoreHit && !hoverObject.isSelected)
            {
              // The clicked object decides the mode: others are cleared unless it allows multiple
              // selection and is not an allClearObject. Clicking an already selected object does
              // nothing, and clicking empty space clears everything.
              multipleSelection = hoverObject.multipleSelectionObject;
              if (multipleSelection == false || hoverObject.allClearObject)
              {
                ClearSelectedObjects();
              }
              hoverObject.isSelected = true;
            }
            else if (!hoverObject)
            {
              ClearSelectedObjects();
            }
          }
          else if (Input.GetButtonDown(clickCancelButton) == true)
          {
            // 취소키
            if (mSelectedObjects.Count > 0)
            {
              ClearSelectedObjects();
            }
          }
        }
      }

      if (this.checkEyeRay)
      {
        CheckEyeRay();
      }

    }

    protected virtual void OnDrawGizmos()
    {
      if (vrEye)
      {
        Gizmos.color = Color.yellow;
        Gizmos.DrawRay(vrEye.position, vrEye.forward * 100f);
      }
    }

    protected virtual void UpdateSimulation()
    {
      if (!vrEye || !simulation.simulateMouse) return;

      Vector2 oldPos = simulation.mousePosition;
         
      // Position is normalised to 0..1 of the screen, so the resulting rotation does not depend on
      // resolution.
      simulation.mousePosition = new Vector2(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height);
      // The new position is stored before the ignore checks, so motion made while a button or
      // Shift is held is dropped instead of being applied later.
      if (oldPos == simulation.mousePosition)
        return;

      if (simulation.ignoreWhileButtonDown && Input.GetMouseButton(0))
        return;
      if (simulation.ignoreWhileShiftDown
          && (Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))) return;

      var tmp = simulation.mousePosition - oldPos;
      // Vertical motion becomes pitch (negated) and horizontal motion becomes yaw, at 90 degrees
      // per full screen times sensitivity; for example, moving right by half the screen width
      // gives tmp.x = 0.5 and a 45 degree yaw.
      var diff = new Vector3(-tmp.y, tmp.x, 0f) * 90 * simulation.mouseSensitivity;
      
      vrEye.Rotate(diff);
      // Rotate can build up roll; LookAt with world up keeps the forward direction and levels the
      // eye again.
      vrEye.LookAt(vrEye.position + vrEye.forward, Vector3.up);
    }

    public void CheckEyeRay()
    {
      // When the cursor is hidden, no ray check is done, so a cursor hidden by the eyeMaxDist <= 0
      // branch below stays hidden until something shows it again.
      if (!vrEye || !isCursorVisible) return; 


      var rayResult = VRInputModule.GetRaycastResult();

      VRInputObject vrObject = null;
      mHitCollider = null;
      // Starts at the UI hit distance if there is one; only physics hits closer than that can
      // replace the UI target.
      float dist = eyeRayMaxDist;
      if (rayResult.gameObject)
      {
        dist = rayResult.distance;
        // UI hits search parents for the input object, while the physics hits below check only the
        // collider's own GameObject.
        vrObject = rayResult.gameObject.GetComponentInParent<VRInputObject>();
      }

      Ray ray = new Ray(vrEye.position, vrEye.forward);
      var hits = Physics.RaycastAll(ray, eyeRayMaxDist, eyeRayLayers.value);
      if (hits != null && hits.Length > 0)
      {
        var hitList = new List<RaycastHit>(hits);
        // RaycastAll returns hits in no guaranteed order, so they are sorted nearest first and the
        // loop can stop at the first acceptable hit.
        hitList.Sort(CompareHit);
      
        for (int i = 0; i < hitList.Count; i++)
        {
          var hitInfo = hitList[i];
          if (!hitInfo.collider) continue;
          if (hitInfo.distance >= dist)
            break;
        
          if (UnityUtil.IsChild(eyeCursor.transform, hitInfo.collider.transform)) continue;
        
          var vrObj = hitInfo.collider.GetComponent<VRInputObject>();
          if (vrObj && vrObj.ignoreHit)
            continue;
  
          bool ignore = false;
          for (int j = 0; j < funcIgnoreCollisions.Count; j++)
          {
            if (funcIgnoreCollisions[j] != null && !funcIgnoreCollisions[j](hitInfo)) continue;

            ignore = true;
            break;
          }

          if (ignore)
            continue;

          if (!mHitCollider)
          {
            mHitCollider = hitInfo.collider;
          }

          // A physics hit in front of the UI wins even when its collider has no VRInputObject, and
          // in that case it clears the UI target.
          vrObject = vrObj;
          dist = hitInfo.distance;
          break;
        }
      }

      // Counts as a hit when either a physics collider or a UI input object was found.
      hitEyeRay = hitCollider || vrObject;
      
      hoverObject = vrObject;
      if (eyeCursor)
      {
        if (!hitEyeRay)
        {
          if (eyeMaxDist <= 0)
          {
            if (eyeCursor.gameObject.activeSelf)
              eyeCursor.gameObject.SetActive(false);
            return;
          }
          else
          {
            if (eyeCursor.gameObject.activeSelf == false)
              eyeCursor.gameObject.SetActive(true);
            // With no hit, dist is still eyeRayMaxDist, so by default the cursor floats eyeMaxDist
            // (50) units along the ray.
            eyeCursor.transform.position = ray.GetPoint(Mathf.Min(dist, eyeMaxDist));
          }
        }
        else
        {
          if (eyeCursor.gameObject.activeSelf == false)
            eyeCursor.gameObject.SetActive(true);
          eyeCursor.transform.position = ray.GetPoint(dist);
        }
      }
    }

    /// <summary>
    /// Orders hits by ascending distance for List.Sort; equal distances keep no defined order.
    /// </summary>
    private int CompareHit(RaycastHit h1, RaycastHit h2)
    {
      if (h1.distance > h2.distance)
        return 1;
      if (h1.distance < h2.distance)
        return -1;
      return 0;
    }

    public void SetupVr()
    {
      // Only searches by tag when no eye is assigned, so an eye set by hand or found earlier is
      // kept across scene loads.
      if (!vrEye && !string.IsNullOrEmpty(vrEyeTag))
      {
        var obj = GameObject.FindGameObjectWithTag(vrEyeTag);
        if (obj)
        {
          vrEye = obj.transform;
        }
      }

      // Resets the mouse baseline so the first UpdateSimulation after setup does not turn a stale
      // position into a large rotation.
      simulation.mousePosition = new Vector2(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height);
    }

    public void AddSelectedObject(VRInputObject vrObject)
    {
      if (mSelectedObjects.Contains(vrObject)) return;
      
      mSelectedObjects.Add(vrObject);
      vrObject.isSelected = true;
    }

    public void RemoveSelectedObject(VRInputObject vrObject)
    {
      if (mSelectedObjects.Remove(vrObject) == false) return;
      
      vrObject.isSelected = false;
      // A removed object that is still under the gaze keeps its hover flag.
      if (vrObject != hoverObject)
      {
        vrObject.isHover = false;
      }

      // if no selection object then clear the cursor target
      if (mSelectedObjects.Count == 0 && eyeCursor && !hoverObject)
      {
        eyeCursor.vrObject = null;
      }
    }

    public void ClearSelectedObjects()
    {
      // Calls on any instance other than the singleton are forwarded to it; the two other Clear
      // methods do the same.
      if (this != ManagerBase<VRInputManager>.instance)
      {
        ManagerBase<VRInputManager>.instance.ClearSelectedObjects();
        return;
      }

      multipleSelection = false;

      VRInputObject vrObject;
      // Iterates over a copy, so changes to the set during the loop cannot break the enumeration;
      // the set itself is changed only through the objects' isSelected setters.
      foreach (var obj in new List<VRInputObject>(mSelectedObjects))
      {
        vrObject = obj;
        if (!hoverObject || hoverObject != vrObject)
        {
          vrObject.isHover = false;
        }
        vrObject.isSelected = false;
      }

      if (eyeCursor && !hoverObject)
      {
        eyeCursor.vrObject = null;
      }
    }

    public void ClearToggleObjects()
    {
      if (this != ManagerBase<VRInputManager>.instance)
      {
        ManagerBase<VRInputManager>.instance.ClearToggleObjects();
        return;
      }

      VRInputObject vrObject;
      foreach (var obj in new List<VRInputObject>(mSelectedObjects))
      {
        vrObject = obj;
        if (vrObject.autoToggleObject)
        {
          vrObject.isSelected = false;
        }
      }
    }

    /// <summary>
    /// Deselects every selected object except the one currently hovered, which keeps both its hover
    /// and selected flags.
    /// </summary>
    public void ClearWithoutHoverObject()
    {
      if (this != ManagerBase<VRInputManager>.instance)
      {
        ManagerBase<VRInputManager>.instance.ClearWithoutHoverObject();
        return;
      }


      VRInputObject vrObject;
      foreach (var obj in new List<VRInputObject>(mSelectedObjects))
      {
        vrObject = obj;

        if (vrObject == hoverObject) continue;

        vrObject.isHover = false;
        vrObject.isSelected = false;
      }
    }
  }
}
