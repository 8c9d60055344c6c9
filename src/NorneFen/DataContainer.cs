/*
 * Empty MonoBehaviour that lets a scene component act as an IDataContainer.
 */
using UnityEngine;
using NorneFen;

namespace NorneFen
{
    public class DataContainer : MonoBehaviour, IDataContainer
    {

    }
}
