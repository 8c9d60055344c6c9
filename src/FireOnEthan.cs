/*
 * Each frame, moves this object to the target's x and z position while keeping its own height.
 */
using UnityEngine;

public class FireOnEthan : MonoBehaviour {
    public GameObject targetFire;

    void Update()
    {
        Vector3 pos = this.transform.position;
        pos.x = targetFire.transform.position.x;
        pos.z = targetFire.transform.position.z;
        this.transform.position = pos;
    }
}
