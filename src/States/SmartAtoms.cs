/*
 * Checks health on each physics tick and calls MarkAllStatsDirty whenever the missing-health
 * bracket changes, so the stats are recomputed.
 */
using UnityEngine;
using RoR2;

namespace OmniManMod.States
{
    // Marks stats dirty whenever the missing-health bracket (in tenths) changes.
    public class SmartAtoms : MonoBehaviour
    {
        /// <summary>
        /// -1 matches no real bracket, so the first tick always marks the stats dirty.
        /// </summary>
        private int bracket = -1;
        private CharacterBody body;

        public static int Bracket(HealthComponent h)
        {
            if (!h || !(h.fullHealth > 0f)) return 0;
            // e.g. 35 of 100 health is 0.65 missing, giving bracket 6; at 0 health, 10 clamps to
            // 9; zero full health returns 0.
            return Mathf.Clamp(Mathf.FloorToInt((1f - h.health / h.fullHealth) * 10f), 0, 9);
        }

        private void Start() { body = GetComponent<CharacterBody>(); }

        private void FixedUpdate()
        {
            if (!body || !body.healthComponent) return;
            int b = Bracket(body.healthComponent);
            if (b != bracket)
            {
                bracket = b;
                body.MarkAllStatsDirty();
            }
        }
    }
}
