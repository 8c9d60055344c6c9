// Stand-in for Unity's UnityEngine.RectTransformUtility: screen points against UI rectangles, in
// plain geometry. A screen point is taken through the camera given, or, with none (a canvas
// drawn over the screen), as the world point at those pixel coordinates; it is met with the
// plane of the rectangle.
namespace UnityEngine
{
	public static class RectTransformUtility
	{
		/// <summary>
		/// The screen point in the local space of the rectangle, where the ray through it meets the
		/// rectangle's plane; false when it never meets the plane.
		/// </summary>
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			Vector3 world;
			if (!ScreenPointToWorldPoint(rect, screenPoint, cam, out world))
				return false;

			localPoint = rect.InverseTransformPoint(world);
			return true;
		}

		static bool ScreenPointToWorldPoint(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = Vector3.zero;
			Plane plane = new Plane(rect.rotation * Vector3.back, rect.position);
			float enter;
			if (cam != null)
			{
				Ray ray = cam.ScreenPointToRay(screenPoint);
				if (!plane.Raycast(ray, out enter))
					return false;

				worldPoint = ray.GetPoint(enter);
				return true;
			}

			// Over the screen the pixels are world units: the point is moved along the view
			// direction, either way, onto the plane.
			Ray line = new Ray(new Vector3(screenPoint.x, screenPoint.y, 0f), Vector3.forward);
			if (Mathf.Approximately(Vector3.Dot(line.direction, plane.normal), 0f))
				return false;

			plane.Raycast(line, out enter);
			worldPoint = line.GetPoint(enter);
			return true;
		}

		/// <summary>Whether the screen point falls within the rectangle.</summary>
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			Vector2 local;
			return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local) && rect.rect.Contains(local);
		}
	}
}
