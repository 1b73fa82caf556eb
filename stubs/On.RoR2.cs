// Stand-in for the hook events (On.RoR2...): each event wraps the stand-in method it names; the
// method calls the last hook added, with the one before as orig, down to the method's own body.
namespace On.RoR2
{
    public static class CharacterBody
    {
        public delegate void orig_RecalculateStats(global::RoR2.CharacterBody self);
        public delegate void hook_RecalculateStats(orig_RecalculateStats orig, global::RoR2.CharacterBody self);

        internal static orig_RecalculateStats RecalculateStatsChain = self => self.RecalculateStatsBody();
        public static event hook_RecalculateStats RecalculateStats
        {
            add { orig_RecalculateStats orig = RecalculateStatsChain; RecalculateStatsChain = self => value(orig, self); }
            // Removing a hook does nothing in this stub, here and in the events below, while the
            // generated hook events take the hook back off the method.
            remove { }
        }
    }

    public static class HealthComponent
    {
        public delegate void orig_TakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamage(orig_TakeDamage orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);

        internal static orig_TakeDamage TakeDamageChain = (self, info) => self.TakeDamageBody(info);
        public static event hook_TakeDamage TakeDamage
        {
            add { orig_TakeDamage orig = TakeDamageChain; TakeDamageChain = (self, info) => value(orig, self, info); }
            remove { }
        }
    }
}

namespace On.RoR2.SurvivorMannequins
{
    public static class SurvivorMannequinSlotController
    {
        public delegate void orig_ApplyLoadoutToMannequinInstance(global::RoR2.SurvivorMannequins.SurvivorMannequinSlotController self);
        public delegate void hook_ApplyLoadoutToMannequinInstance(orig_ApplyLoadoutToMannequinInstance orig, global::RoR2.SurvivorMannequins.SurvivorMannequinSlotController self);

        internal static orig_ApplyLoadoutToMannequinInstance ApplyLoadoutToMannequinInstanceChain = self => self.ApplyLoadoutToMannequinInstanceBody();
        public static event hook_ApplyLoadoutToMannequinInstance ApplyLoadoutToMannequinInstance
        {
            add { orig_ApplyLoadoutToMannequinInstance orig = ApplyLoadoutToMannequinInstanceChain; ApplyLoadoutToMannequinInstanceChain = self => value(orig, self); }
            remove { }
        }
    }
}
