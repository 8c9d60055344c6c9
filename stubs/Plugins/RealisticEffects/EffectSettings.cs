// Stand-in for the Realistic Effects Pack's EffectSettings: the settings component of an effect
// prefab. Renderer-side: a plain holder, which the game only names as a field's type.
using UnityEngine;

public class EffectSettings : MonoBehaviour
{
}
