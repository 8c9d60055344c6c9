// Stand-in for Unity's Standard Assets image effect UnityStandardAssets.ImageEffects.GlobalFog: a
// camera post effect. Renderer-side: a plain holder, which the game only names by its type.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class GlobalFog : MonoBehaviour
	{
	}
}
