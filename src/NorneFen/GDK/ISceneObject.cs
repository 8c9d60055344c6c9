/*
 * Contract for a scene-bound object with a name, a scene and Guid, size values, a GameObject and a
 * Transform, extended by a teleport target that adds a position. ITeleportee.Teleport receives the
 * ITeleporter along with a scene Guid and a target name, while ITeleporter.Teleport receives the
 * ITeleportee, so each side refers to the other.
 */
using System;
using UnityEngine;

namespace NorneFen.GDK
{
    public interface ISceneObject : IDataContainer
    {
		EventDelegates2<ISceneObject, Scene> onChangeScene { get; }

		[DataObservable]
        string objectName { get; }
		Scene scene { get; set; }
		Guid sceneId { get; set; }

		float objectRadius { get; }
		float objectHeight { get; }
        
        GameObject gameObject { get; }
        Transform transform { get; }
		
        void OnLoadedScene();
        void OnUnloadedScene();
    }

    public interface ITeleportTarget : ISceneObject
    {
        Vector3 targetPosition { get; }
    }

    public interface ITeleportee
    {
        string name { get; }
        ISceneObject sceneObject { get; }

        bool isTeleporting { get; }

        bool Teleport(ITeleporter teleporter, Guid sceneId, string targetName);
    }

    public interface ITeleporter
    {
        string name { get; }
        bool Teleport(ITeleportee teleportee);
    }
}
