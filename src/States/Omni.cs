/*
 * Holds the character's two attack states and the helpers they share. Snd plays built-in sound
 * events and the mod's own clips, weighting them by distance to the local player. Omni wraps
 * server-side blast damage, camera shake and the animator's flight flags. Punch runs a three-step
 * combo: the authority fires an overlap attack inside a timed window and freezes briefly on the
 * first connect. SupersonicClap charges, then claps. Aim and crit are chosen on the authority and
 * serialized to the other peers, effects play on every peer, and cone damage runs only on the
 * server.
 */
using System.Collections.Generic;
using RoR2;
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;

namespace OmniManMod.States
{
    // ---- shared helpers ----

    internal static class Snd
    {
        /// <summary>
        /// These are names of the game's built-in sound events, passed to Util.PlaySound by Play.
        /// </summary>
        public const string Swing = "Play_loader_m1_swing";
        public const string HardSwing = "Play_merc_m1_hard_swing";
        public const string Clap = "Play_golem_clap";
        public const string SonicBoom = "Play_treeBot_m2_launch";
        public const string TakeOff = "Play_loader_shift_release";
        public const string Whoosh = "Play_huntress_shift_mini_blink";
        public const string DiveWhoosh = "Play_loader_R_variant_whooshDown";
        public const string Slam = "Play_loader_R_variant_slam";
        public const string SlamRumble = "Play_grandParent_attack1_boulderLarge_impact";
        public const string Land = "Play_acrid_shift_land";

        /// <summary>
        /// Punch uses PunchHit or HeavyHit as the overlap attack's impact sound and skips the
        /// impact sound when the chosen one is unset.
        /// </summary>
        public static NetworkSoundEventDef PunchHit, HeavyHit, RamHit;

        /// <summary>
        /// Does nothing when the target object is null or destroyed.
        /// </summary>
        public static void Play(string evt, GameObject at) { if (at) Util.PlaySound(evt, at); }

        // Voice and sfx layers from our own wavs. Full volume for the local player's own body;
        // other sources play quieter and fade out linearly to silence at 60m.
        public static void Vo(GameObject src, string g) { float w = Gain(src); if (w > 0) WinAudio.Voice(g, w); }
        /// <summary>
        /// gain multiplies the distance weight, and a weight of zero skips the WinAudio call
        /// entirely.
        /// </summary>
        public static void Sfx(GameObject src, string g, float gain = 1f) { float w = Gain(src); if (w > 0) WinAudio.Sfx(g, gain * w); }

        /// <summary>
        /// The listening point falls back from the local body, to the main camera, to the source
        /// itself; in the last case the distance is 0 and the weight is 0.8. Example: a source 30 m
        /// from the local body gets (1 - 30/60) * 0.8 = 0.4.
        /// </summary>
        static float Gain(GameObject src)
        {
            if (!src) return 0f;
            CharacterBody lb = LocalUserManager.GetFirstLocalUser()?.cachedBody;
            if (lb && lb.gameObject == src) return 1f;
            Vector3 p = lb ? lb.corePosition : Camera.main ? Camera.main.transform.position : src.transform.position;
            return Mathf.Clamp01(1f - Vector3.Distance(p, src.transform.position) / 60f) * 0.8f;
        }
    }

    internal static class Omni
    {
        /// <summary>
        /// These are the animator layer and the playback-rate parameter used by every state's
        /// animations. Punch also reads and writes this rate for its hit-stop.
        /// </summary>
        public const string Layer = "FullBody, Override";
        public const string Rate = "Attack.playbackRate";

        // Server-only damage.
        public static void Blast(GameObject self, float damageStat, Vector3 pos, float radius,
            float coef, float force, Vector3 bonus, bool crit, DamageType type, DamageSource src)
        {
            // Clients return here, so the blast is fired only on the server.
            if (!NetworkServer.active) return;
            // There is no falloff, so every target in the radius takes damageStat * coef in full.
            // For example, damageStat 12 and coef 3 gives 36 at both centre and edge. The attacker
            // is never hit.
            new BlastAttack
            {
                attacker = self, inflictor = self, teamIndex = TeamComponent.GetObjectTeam(self),
                position = pos, radius = radius, baseDamage = damageStat * coef,
                baseForce = force, bonusForce = bonus, crit = crit, procCoefficient = 1f,
                falloffModel = BlastAttack.FalloffModel.None,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                damageType = new DamageTypeCombo { damageType = type, damageSource = src },
            }.Fire();
        }

        // Sine camera shake around a point.
        public static void Shake(Vector3 pos, float amplitude, float duration, float radius)
        {
            ShakeEmitter.CreateSimpleShakeEmitter(
                pos, new Wave { amplitude = amplitude, frequency = 30f }, duration, radius, true);
        }

        // Sets flySpeed together with isFlying so it drops to zero when flight ends.
        public static void SetFlying(Animator a, bool on, float speed)
        {
            if (!a) return;
            a.SetBool("isFlying", on);
            a.SetFloat("flySpeed", on ? speed : 0f);
        }
    }

    // Shared base: every omni-man state plays its body animation on the full-body override layer.
    public abstract class OmniState : BaseSkillState
    {
        /// <summary>
        /// Uses a 0.06 s crossfade, and duration is passed with the rate parameter so the clip
        /// plays over that duration.
        /// </summary>
        protected void PlayFull(string state, float duration)
            => PlayAnimation(Omni.Layer, state, Omni.Rate, duration, 0.06f);
    }

    // ---- Primary: 3-hit punch combo ----

    public class Punch : OmniState, RoR2.Skills.SteppedSkillDef.IStepSetter
    {
        /// <summary>
        /// The strike window, as fractions of the state's duration: hits can register from 30% to
        /// 60% of it.
        /// </summary>
        const float HitStart = 0.30f, HitEnd = 0.60f;
        /// <summary>
        /// Per-step tables indexed by step 0 to 2; step 2 is the heavy finisher, with higher
        /// damage, stun and push.
        /// </summary>
        static readonly float[] Coef = { 2.5f, 2.5f, 4.0f };
        static readonly string[] Anim = { "Primary1", "Primary2", "Primary3" };
        // Durations at attack speed 1; attack speed shortens them.
        static readonly float[] BaseDuration = { 0.42f, 0.50f, 0.75f };

        /// <summary>
        /// step is set through SetStep by the stepped skill def. t counts elapsed time but stops
        /// during hit-stop. pause is the freeze time left, and savedRate is the animator rate to
        /// restore.
        /// </summary>
        int step;
        float duration, t;
        float pause; bool paused; bool hitStopDone; float savedRate;
        readonly List<HurtBox> hits = new List<HurtBox>();
        OverlapAttack attack;
        Animator anim;

        public void SetStep(int i) => step = i;

        public override void OnEnter()
        {
            base.OnEnter();
            // Example: step 2 at attack speed 1.5 lasts 0.75 / 1.5 = 0.5 s, so its strike window
            // runs from 0.15 s to 0.30 s of active time.
            duration = BaseDuration[step] / attackSpeedStat;
            anim = GetModelAnimator();
            StartAimMode(duration + 0.5f, false);
            PlayFull(Anim[step], duration);
            bool heavy = step == 2;
            Snd.Play(heavy ? Snd.HardSwing : Snd.Swing, gameObject);
            Snd.Sfx(gameObject, heavy ? "sfx_h" : step == 0 ? "sfx_l" : "sfx_m");
            // The finisher always voices; the two light steps voice on about 35% of swings.
            if (heavy) Snd.Vo(gameObject, "vo_heavy");
            else if (Random.value < 0.35f) Snd.Vo(gameObject, step == 0 ? "vo_light" : "vo_med");

            // The hitbox group is Thrust for the finisher and Melee for the light steps.
            attack = InitMeleeOverlap(Coef[step], OmniManPlugin.PunchHitEffect,
                GetModelTransform(), heavy ? "Thrust" : "Melee");
            attack.damageType = new DamageTypeCombo { damageType = heavy ? DamageType.Stun1s : DamageType.Generic, damageSource = DamageSource.Primary };
            attack.procCoefficient = 1f;
            attack.pushAwayForce = heavy ? 2500f : 400f;
            var snd = heavy ? Snd.HeavyHit : Snd.PunchHit;
            if (snd) attack.impactSound = snd.index;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Lunge forward until the end of the active strike window, scaled by move speed.
            // None during hit-stop (paused).
            if (!paused && isAuthority && characterMotor && t / duration < HitEnd)
                characterMotor.rootMotion += characterDirection.forward * ((step == 2 ? 9f : 5f) * moveSpeedStat / 8f * Time.fixedDeltaTime);
            // During hit-stop the body is held in place, and this branch's early return stops t
            // from advancing, so the strike window and the end are pushed back by the pause. When
            // pause runs out, the saved rate is restored and the tick continues.
            if (paused)
            {
                pause -= Time.fixedDeltaTime;
                if (characterMotor) characterMotor.velocity = Vector3.zero;
                if (pause > 0f) return;
                paused = false;
                if (anim) anim.SetFloat(Omni.Rate, savedRate);
            }
            t += Time.fixedDeltaTime;

            float f = t / duration;
            // Fire is called on every authority tick inside the window. Because it is evaluated
            // before hitStopDone, later hits still land, but only the first connect triggers the
            // freeze.
            if (isAuthority && f >= HitStart && f <= HitEnd && attack.Fire(hits) && !hitStopDone)
            {
                hitStopDone = true;
                paused = true;
                // The freeze lasts 0.10 s on the finisher and 0.05 s on light steps. Zeroing the
                // rate holds the pose, and the finisher also shakes the camera.
                pause = step == 2 ? 0.10f : 0.05f;
                if (anim) { savedRate = anim.GetFloat(Omni.Rate); anim.SetFloat(Omni.Rate, 0f); }
                if (step == 2) Omni.Shake(characterBody.corePosition, 1.2f, 0.25f, 20f);
            }

            // Only the authority leaves the state, once active time reaches duration.
            if (isAuthority && t >= duration) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            // Restores the rate if the state exits mid-freeze, since the animator would otherwise
            // stay frozen at rate 0.
            if (paused && anim) anim.SetFloat(Omni.Rate, savedRate);
            base.OnExit();
        }

        /// <summary>
        /// Only Skill-priority states may interrupt while inside the window, unless a hit-stop has
        /// already started and finished. Past 60% of duration, or after a finished freeze, anything
        /// may interrupt.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
            => (!hitStopDone || paused) && t / duration <= HitEnd ? InterruptPriority.Skill : InterruptPriority.Any;
        /// <summary>
        /// step is sent as a byte so other peers play the same combo step.
        /// </summary>
        public override void OnSerialize(NetworkWriter w) { base.OnSerialize(w); w.Write((byte)step); }
        public override void OnDeserialize(NetworkReader r) { base.OnDeserialize(r); step = r.ReadByte(); }
    }

    // ---- Secondary: Supersonic Clap ----
    //
    // Charge -> clap. Stuns and damages enemies in a cone along the aim direction.
    public class SupersonicClap : OmniState
    {
        /// <summary>
        /// Example at attack speed 1: the clap hits at 0.12 + 0.51 * 0.3 ≈ 0.273 s and the state
        /// ends at 0.63 s. Higher attack speed shortens both phases.
        /// </summary>
        const float ChargeTime = 0.12f, ClapTime = 0.51f, HitAt = 0.30f;
        /// <summary>
        /// Targets enemies within 20 m and 45° of the aim direction; each takes 4.5 times
        /// damageStat.
        /// </summary>
        const float Coef = 4.5f, Range = 20f, HalfAngle = 45f;
        /// <summary>
        /// charge and clap hold the scaled phase lengths, and clapped and hit make each one-shot
        /// step run once.
        /// </summary>
        float charge, clap; bool clapped, hit;
        Vector3 aimDir;
        bool critRoll;
        GameObject chargeFx;

        public override void OnEnter()
        {
            base.OnEnter();
            charge = ChargeTime / attackSpeedStat;
            clap = ClapTime / attackSpeedStat;
            StartAimMode(charge + clap + 0.5f, true);
            PlayFull("ClapCharge", charge);
            // The charge effect is parented to the body and destroyed after 1 s at most, or sooner
            // when the clap starts or the state exits.
            if (OmniManPlugin.ClapChargeVfx && characterBody)
            { chargeFx = Object.Instantiate(OmniManPlugin.ClapChargeVfx, characterBody.corePosition + characterDirection.forward * 0.7f, Quaternion.identity, transform); Object.Destroy(chargeFx, 1f); }
            Snd.Play(Snd.Whoosh, gameObject);
            Snd.Vo(gameObject, "vo_clap");
            // Aim and crit are chosen only on the authority and reach other peers through
            // OnSerialize and OnDeserialize.
            if (isAuthority)
            {
                aimDir = GetAimRay().direction.normalized;
                critRoll = RollCrit();
            }
        }

        public override void OnExit()
        {
            if (chargeFx) Object.Destroy(chargeFx);
            base.OnExit();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // While airborne, velocity shrinks by 15% each tick until the hit, damping drift
            // during the charge.
            if (characterMotor && !characterMotor.isGrounded && !hit) characterMotor.velocity *= 0.85f;
            if (!clapped && fixedAge >= charge)
            { clapped = true; PlayFull("Clap", clap); if (chargeFx) Object.Destroy(chargeFx); }
            if (!hit && fixedAge >= charge + clap * HitAt)
            {
                hit = true;
                // Falls back to the facing direction when aimDir is near zero length.
                Vector3 d = aimDir.sqrMagnitude > 1e-4f ? aimDir : characterDirection.forward;
                Vector3 origin = characterBody.corePosition;
                Snd.Play(Snd.Clap, gameObject);
                Snd.Play(Snd.SonicBoom, gameObject);
                Snd.Sfx(gameObject, "sfx_clap");
                EffectManager.SpawnEffect(OmniManPlugin.ClapEffect,
                    new EffectData { origin = origin + d * 2f, rotation = Quaternion.LookRotation(d), scale = 6f }, false);
                EffectManager.SpawnEffect(OmniManPlugin.BoomEffect,
                    new EffectData { origin = origin + d * 2f, rotation = Quaternion.LookRotation(d), scale = 6f }, false);
                Omni.Shake(origin, 2f, HitAt, 30f);
                // Replaces velocity with a push of 4 straight back from the clap direction.
                if (characterMotor) characterMotor.velocity = -d * 4f;
                // Sounds, effects and recoil run on every peer, but damage is dealt only on the
                // server.
                if (NetworkServer.active) Fire(origin, d);
            }
            if (isAuthority && fixedAge >= charge + clap) outer.SetNextStateToMain();
        }

        void Fire(Vector3 origin, Vector3 dir)
        {
            // Line of sight is not checked, so the cone reaches past walls, and distinct-entity
            // filtering keeps one hurt box per body.
            BullseyeSearch s = new BullseyeSearch
            {
                viewer = characterBody, searchOrigin = origin, searchDirection = dir,
                maxDistanceFilter = Range, teamMaskFilter = TeamMask.GetEnemyTeams(GetTeam()),
                filterByLoS = false, filterByDistinctEntity = true,
                sortMode = BullseyeSearch.SortMode.Distance, maxAngleFilter = HalfAngle,
            };
            s.RefreshCandidates();
            s.FilterOutGameObject(gameObject);
            foreach (HurtBox hb in s.GetResults())
            {
                if (!hb || !hb.healthComponent) continue;
                DamageInfo di = new DamageInfo
                {
                    attacker = gameObject, inflictor = gameObject, damage = damageStat * Coef,
                    crit = critRoll, position = hb.transform.position, procCoefficient = 1f,
                    force = dir * 5000f + Vector3.up * 1200f,
                    damageType = new DamageTypeCombo(DamageType.Stun1s, DamageTypeExtended.Generic, DamageSource.Secondary),
                };
                hb.healthComponent.TakeDamage(di);
                // Damage goes straight to the health component here, so the global hit events are
                // raised by hand to run on-hit effects.
                GlobalEventManager.instance.OnHitEnemy(di, hb.healthComponent.gameObject);
                GlobalEventManager.instance.OnHitAll(di, hb.healthComponent.gameObject);
                EffectManager.SimpleImpactEffect(OmniManPlugin.PunchHitEffect, hb.transform.position, -dir, true);
            }
        }

        /// <summary>
        /// Direction is written, then crit, and OnDeserialize reads them in the same order.
        /// </summary>
        public override void OnSerialize(NetworkWriter w) { base.OnSerialize(w); w.Write(aimDir); w.Write(critRoll); }
        public override void OnDeserialize(NetworkReader r) { base.OnDeserialize(r); aimDir = r.ReadVector3(); critRoll = r.ReadBoolean(); }
        /// <summary>
        /// Only Skill priority or higher may interrupt, for the state's whole length.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }
}
