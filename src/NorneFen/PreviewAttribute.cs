/*
 * Attribute holding a preview height, which stays 50 unless the constructor taking a height is
 * used.
 */
using UnityEngine;

namespace NorneFen
{
	public class PreviewAttribute : PropertyAttribute {

		public float previewHeight = 50f;

		public PreviewAttribute ( float previewHeight ) {

			this.previewHeight = previewHeight;
		}

		public PreviewAttribute () {

		}
	}
}
