/*
 * Instantiates every non-null prefab in a list under a parent transform, or under each child of
 * this object. Each copy gets this object's layer and is passed to a subclass hook. Every Launch
 * first runs ClearLaunched, which releases and destroys all current children of the same targets,
 * whatever created them. The object cache is used only in play mode, so the component can also
 * build content in the editor.
 */
using System.Collections.Generic;
using UnityEngine;
using NorneFen.Util;

namespace NorneFen {
  [ExecuteInEditMode]
  public class Launcher : MonoBehaviour {
    public List<GameObject> objectsToLaunch = new List<GameObject>();

    public Transform launchParent;

    public bool launchOnAwake;
    public bool launchAtChildren;
    public bool destroyAfterLaunch;
    public bool useCache;

    [EditorButton("Launch")]
    public bool launch;

    [EditorButton("ClearLaunched")]
    public bool clearLaunched;

    private bool mLaunched;

    /// <summary>
    /// Launching on Awake happens only in play mode, so entering edit mode never spawns copies.
    /// </summary>
    protected virtual void Awake() {
      if (Application.isPlaying && this.launchOnAwake) {
        this.Launch();
      }
    }

    protected virtual void OnLaunched(GameObject launched) {}
    protected virtual void OnRelease(GameObject launched) {}

    protected virtual void LaunchObject(Transform parent, GameObject objectToLaunch) {
      // The cache path is taken only while playing; in edit mode the Generic helper instantiates
      // directly.
      GameObject instance = Application.isPlaying && this.useCache ? ObjectCacheManager.instance.Instantiate(objectToLaunch, parent, true) : Generic.Instantiate(objectToLaunch, parent, true);

      Generic.SetLayer(instance.transform, this.gameObject.layer);
      this.OnLaunched(instance);
    }

    /// <summary>
    /// Copies are created in list order; with launchAtChildren each prefab goes under every child,
    /// so 2 prefabs and 3 children give 6 instances.
    /// </summary>
    public void Launch() {
      this.ClearLaunched();

      for (int i = 0; i < this.objectsToLaunch.Count; i++) {
        GameObject objectToLaunch = this.objectsToLaunch[i];

        if (!objectToLaunch) {
          continue;
        }
        if (this.launchAtChildren) {
          for (int j = 0; j < this.transform.childCount; j++) {
            Transform child = this.transform.GetChild(j);

            this.LaunchObject(child, objectToLaunch);
          }
        }
        else {
          this.LaunchObject(this.launchParent ? this.launchParent : this.transform, objectToLaunch);
        }
      }
      // The self-destroy runs after the loop, so every entry is launched before the launcher goes
      // away, and only in play mode.
      if (Application.isPlaying && this.destroyAfterLaunch) {
        ObjectCacheManager.Destroy(this.gameObject);
      }
    }

    /// <summary>
    /// Children are gathered into a list first, so the destroy loop does not depend on any change
    /// Destroy makes to the hierarchy while it iterates. OnRelease sees each child before it is
    /// destroyed.
    /// </summary>
    private void ClearLaunchedObject(Transform transform) {
      List<Transform> children = new List<Transform>();

      for (int i = 0; i < transform.childCount; i++) {
        Transform child = transform.GetChild(i);

        children.Add(child);
      }
      for (int i = 0; i < children.Count; i++) {
        Transform child = children[i];

        this.OnRelease(child.gameObject);
        ObjectCacheManager.Destroy(child.gameObject);
      }
    }
    /// <summary>
    /// Picks the same target that Launch would use (each child, the launchParent, or this
    /// transform) and clears every child beneath it.
    /// </summary>
    public void ClearLaunched() {
      if (this.launchAtChildren) {
        for (int i = 0; i < this.transform.childCount; i++) {
          this.ClearLaunchedObject(this.transform.GetChild(i));
        }
      }
      else if (this.launchParent) {
        this.ClearLaunchedObject(this.launchParent);
      }
      else {
        this.ClearLaunchedObject(this.transform);
      }
    }
  }
}
