using System.Reflection;
using OmniManMod.States;
using R2API;
using RoR2;
using UnityEngine;

namespace OmniManMod
{
    // Viltrumite durability: Smart Atoms armour and damage-over-time resistance.
    internal static class Passive
    {
        /// <summary>
        /// False until the body index resolves after load, so no body is affected before that.
        /// </summary>
        private static bool IsOmniMan(CharacterBody b)
        {
            return b && b.bodyIndex == OmniManPlugin.BodyIdx && OmniManPlugin.BodyIdx != BodyIndex.None;
        }

        public static void Hook()
        {
            // Smart Atoms: bonus armour per missing-health bracket.
            On.RoR2.CharacterBody.RecalculateStats += (orig, self) =>
            {
                // Armour is added after the base calculation so that it is not overwritten; it is
                // reapplied on every recalculation.
                orig(self);
                if (!IsOmniMan(self) || ArmorField == null)
                {
                    return;
                }
                int n = SmartAtoms.Bracket(self.healthComponent);
                if (n > 0)
                {
                    // Ten armour per bracket; with n=3 a body at 50 armour ends at 80.
                    ArmorField.SetValue(self, self.armor + 10f * n);
                }
            };

            // Damage over time and attacker-less armour-bypassing damage (the void fog) is halved.
            On.RoR2.HealthComponent.TakeDamage += (orig, self, info) =>
            {
                // Halving happens before orig so that armour and everything downstream see the
                // reduced damage.
                if (self && IsOmniMan(self.body) && info != null)
                {
                    bool dot = info.dotIndex != DotController.DotIndex.None;
                    // Treated as fog only when there is no attacker and BypassArmor is set, so
                    // armour-bypassing hits from enemies stay at full damage.
                    bool fog = !info.attacker && (info.damageType.damageType & DamageType.BypassArmor) != 0;
                    if (dot || fog)
                    {
                        info.damage *= 0.5f;
                    }
                }
                orig(self, info);
            };
        }

        // Backing field of the armor property, written after the stats are recalculated.
        internal static readonly FieldInfo ArmorField = typeof(CharacterBody)
            .GetField("<armor>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic);
    }
}
