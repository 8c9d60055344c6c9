/*
 * When this collider is the nearest one hit by a click, it calls the function named by
 * dataFunction on dataContainer, passing 0f.
 */
using UnityEngine;
using NorneFen.UI;
using System.Collections.Generic;

namespace NorneFen
{
	public class Collider3DFunction : Collider3D
    {
		[DataContainerAttribute]
		public DataContainer	dataContainer;
        [DataFunctionName()]
		public string			dataFunction;
	    
        protected override void OnClickedCollider(List<Collider3D> colliderList)
		{
			dataContainer.Invoke(dataFunction, 0f);
		}
	}
}
