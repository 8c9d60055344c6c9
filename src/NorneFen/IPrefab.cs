/*
 * Declares a single flag that tells whether an object is a prefab.
 */
using UnityEngine;

namespace NorneFen
{
    //============================================================
    public interface IPrefab
    {
        bool isPrefab { get; }
    }
}
