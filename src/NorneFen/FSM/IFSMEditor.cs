/*
 * An editor exposes its InstanceBase, and a processor builds InstanceDataBase objects from an
 * InstanceBase.
 */
using UnityEngine;

namespace NorneFen.FSM
{
    public interface IFSMEditor
    {
        InstanceBase instanceBase
        {
            get;
        }
    }

    public interface IInstanceDataProcessor
    {
        InstanceDataBase NewInstanceData(InstanceBase instanceBase);
    }
}
