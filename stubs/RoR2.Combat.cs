// Stand-in for the game's combat (RoR2): damage, attacks, searches, and the sounds, effects and
// shakes, which print one line each. Not the real game.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    [Flags] public enum DamageType : uint { Generic = 0, BypassArmor = 1, Stun1s = 2 }
    public enum DamageTypeExtended : ulong { Generic = 0 }
    public enum DamageSource { NoneSpecified, Primary, Secondary, Utility, Special }
    public enum AttackerFiltering { Default, AlwaysHitSelf, NeverHitSelf }

    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageTypeExtended damageTypeExtended;
        public DamageSource damageSource;
        public DamageTypeCombo(DamageType damageType, DamageTypeExtended damageTypeExtended, DamageSource damageSource)
        {
            this.damageType = damageType;
            this.damageTypeExtended = damageTypeExtended;
            this.damageSource = damageSource;
        }
    }

    public class DotController
    {
        public enum DotIndex { None = -1, Bleed, Burn }
    }

    public class DamageInfo
    {
        public GameObject attacker, inflictor;
        public float damage, procCoefficient;
        public bool crit;
        public Vector3 position, force;
        public DamageTypeCombo damageType;
        public DotController.DotIndex dotIndex = DotController.DotIndex.None;
    }

    public class DamageReport
    {
        public DamageInfo damageInfo;
        public CharacterBody attackerBody, victimBody;
    }

    public class GlobalEventManager
    {
        public static GlobalEventManager instance = new GlobalEventManager();
        public static Action<DamageReport> onCharacterDeathGlobal;
        // item procs: none in the stand-in
        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim) { }
        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject) { }
    }

    /// <summary>Hits once each enemy hurtbox whose collider centre lies in a box of its group.</summary>
    public class OverlapAttack
    {
        public GameObject attacker, inflictor, hitEffectPrefab;
        public TeamIndex teamIndex;
        public float damage, procCoefficient = 1f, pushAwayForce;
        public bool isCrit;
        public HitBoxGroup hitBoxGroup;
        public DamageTypeCombo damageType;
        public NetworkSoundEventIndex impactSound = NetworkSoundEventIndex.Invalid;
        readonly HashSet<HealthComponent> hit = new HashSet<HealthComponent>();

        public bool Fire(List<HurtBox> hitResults = null)
        {
            bool any = false;
            foreach (HurtBox hb in Host.Live<HurtBox>())
            {
                if (!hb.healthComponent || hit.Contains(hb.healthComponent) || hb.teamIndex == teamIndex) continue;
                Vector3 p = hb.center;
                // Only the collider centre is tested, so a hurtbox that overlaps a box but has its
                // centre outside is missed, while the game queries physics overlaps against the
                // colliders.
                if (!hitBoxGroup || !hitBoxGroup.hitBoxes.Any(b => b && b.Contains(p))) continue;
                hit.Add(hb.healthComponent);
                hitResults?.Add(hb);
                any = true;
                Vector3 away = p - attacker.transform.position;
                away.y = 0f;
                hb.healthComponent.TakeDamage(new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = damage, crit = isCrit, position = p,
                    procCoefficient = procCoefficient, damageType = damageType, force = away.normalized * pushAwayForce,
                });
                EffectManager.SimpleImpactEffect(hitEffectPrefab, p, -away, true);
            }
            return any;
        }
    }

    /// <summary>Hits once each enemy body within the radius.</summary>
    public class BlastAttack
    {
        public enum FalloffModel { None, Linear, SweetSpot }

        public GameObject attacker, inflictor;
        public TeamIndex teamIndex;
        public Vector3 position, bonusForce;
        public float radius, baseDamage, baseForce, procCoefficient;
        public bool crit;
        public FalloffModel falloffModel;
        public AttackerFiltering attackerFiltering;
        public DamageTypeCombo damageType;

        public void Fire()
        {
            foreach (CharacterBody body in Host.Live<CharacterBody>())
            {
                if (body.gameObject == attacker || !body.healthComponent || !body.healthComponent.alive) continue;
                if (TeamComponent.GetObjectTeam(body.gameObject) == teamIndex) continue;
                if (Vector3.Distance(body.corePosition, position) > radius) continue;
                // falloffModel is not read, so every body in range takes full baseDamage, while
                // the game scales damage down with distance under Linear and SweetSpot.
                body.healthComponent.TakeDamage(new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = baseDamage, crit = crit, position = body.corePosition,
                    procCoefficient = procCoefficient, damageType = damageType,
                    force = (body.corePosition - position).normalized * baseForce + bonusForce,
                });
            }
        }
    }

    /// <summary>Bullseye hurtboxes of the masked teams within distance and angle, nearest first.</summary>
    public class BullseyeSearch
    {
        public enum SortMode { None, Distance, Angle }

        public CharacterBody viewer;
        public Vector3 searchOrigin, searchDirection;
        public float maxDistanceFilter = float.PositiveInfinity, maxAngleFilter = 180f;
        public TeamMask teamMaskFilter;
        public bool filterByLoS, filterByDistinctEntity;
        public SortMode sortMode;
        List<HurtBox> candidates = new List<HurtBox>();

        public void RefreshCandidates()
        {
            // filterByLoS and sortMode are not read, so walls never block and results always come
            // nearest first, while the game raycasts for line of sight and can sort by angle.
            candidates = Host.Live<HurtBox>()
                .Where(hb => hb.isBullseye && hb.healthComponent && hb.healthComponent.alive && teamMaskFilter.HasTeam(hb.teamIndex))
                .Where(hb => Vector3.Distance(hb.center, searchOrigin) <= maxDistanceFilter
                             && Vector3.Angle(searchDirection, hb.center - searchOrigin) <= maxAngleFilter)
                .OrderBy(hb => Vector3.Distance(hb.center, searchOrigin)).ToList();
            if (filterByDistinctEntity) candidates = candidates.GroupBy(hb => hb.healthComponent).Select(g => g.First()).ToList();
        }

        public void FilterOutGameObject(GameObject go) => candidates.RemoveAll(hb => hb.healthComponent.gameObject == go);
        public IEnumerable<HurtBox> GetResults() => candidates;
    }

    public class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
    }

    public static class EffectManager
    {
        /// <summary>
        /// transmit is ignored here, while the game sends the effect to other clients when it is
        /// true.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
            => Host.Print($"[effect] {(effectPrefab ? effectPrefab.name : "none")} at {effectData.origin} scale {effectData.scale}");

        public static void SimpleImpactEffect(GameObject effectPrefab, Vector3 hitPos, Vector3 normal, bool transmit)
            => Host.Print($"[effect] {(effectPrefab ? effectPrefab.name : "none")} impact at {hitPos}");
    }

    public struct Wave
    {
        public float amplitude, frequency;
    }

    public static class ShakeEmitter
    {
        public static void CreateSimpleShakeEmitter(Vector3 position, Wave wave, float duration, float radius, bool scaleShakeRadiusWithLocalScale)
            => Host.Print($"[shake] amplitude {wave.amplitude} for {duration} s within {radius} m of {position}");
    }

    public static class Util
    {
        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            // This only prints and returns 0 here, while the game posts the event to its audio
            // engine and returns that playback's id.
            Host.Print($"[sound] {soundString} at {gameObject.name}");
            return 0u;
        }

        public static bool CheckRoll(float percentChance) => UnityEngine.Random.value * 100f < percentChance;
    }
}
