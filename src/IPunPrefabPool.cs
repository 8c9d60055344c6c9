/*
 * Declares a pool that builds a GameObject from a string prefab id at a given position and
 * rotation, and takes it back through Destroy.
 */
using UnityEngine;

//============================================================
public interface IPunPrefabPool
{
    GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);
    void Destroy(GameObject gameObject);
}
