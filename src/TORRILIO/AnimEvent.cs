/*
 * Counts damage and skill animation events in two sequence numbers; each handler exists in both
 * capitalisations and bumps the same counter.
 */
using UnityEngine;

namespace TORRILIO
{
    public class AnimEvent : MonoBehaviour
    {
        [System.NonSerialized]
        public int damageSeq = 0;

        [System.NonSerialized]
        public int skillSeq = 0;

        public void OnDamage() { damageSeq++; }
        public void onDamage() { damageSeq++; }

        public void OnSkill() { skillSeq++; }
        public void onSkill() { skillSeq++; }
    }
}
