/*
 * Drives a dive along the aim direction, at a speed set by move speed and steerable within a cone,
 * and ends it in a ground slam. Before impact, the authority rewrites the velocity each tick, and
 * every instance checks for ground, an obstacle or the time cap and then calls Impact. After
 * impact, a timer scaled by attack speed fires the blast at 40% of the impact time and returns to
 * the main state at 100%. dir and critRoll are serialized so remote copies dive and crit the same
 * way.
 */
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using KinematicCharacterController;

namespace OmniManMod.States
{
    // A steerable downward dive that ends in a ground slam where he touches down.
    public class PlanetarySlam : OmniState
    {
        private const float MaxTime = 1.4f;
        private const float ImpactTime = 0.7f;
        private const float HitAt = 0.4f;
        private const float BaseCoef = 8f;
        private const float Radius = 14f;
        private const float CoreRadius = 5f;
        private const float SteerLimit = 15f;   // degrees off his starting line.
        private const float SteerRate = 60f;

        private Vector3 dir, startDir;
        private float speed;
        private bool impacted, hit;
        private float impactAge, impact;
        private bool critRoll;

        private Animator anim;

        public override void OnEnter()
        {
            base.OnEnter();
            anim = GetModelAnimator();
            // At attack speed 1 the post-impact phase lasts 0.7 s; at 2 it lasts 0.35 s.
            impact = ImpactTime / attackSpeedStat;
            // faster with more movement speed.
            speed = 30f + moveSpeedStat * 4f;
            // e.g. moveSpeed 7 gives 30 + 28 = 58 m/s.
            if (isAuthority)
            {
                startDir = dir = GetAimRay().direction.normalized;
                // Rolled once on the authority and sent in OnSerialize, so the blast crits the
                // same on every instance.
                critRoll = RollCrit();
                // still glued to the ground, the controller eats any downward velocity as
                // ground penetration, so the dive would never take off.
                if (characterMotor && characterMotor.isGrounded && dir.y > -0.2f)
                    characterMotor.Motor.ForceUnground(0.1f);
            }
            Omni.SetFlying(anim, true, speed);
            Snd.Play(Snd.DiveWhoosh, gameObject);
            Snd.Play(Snd.SonicBoom, gameObject);
            Snd.Vo(gameObject, "vo_slam");
            Snd.Sfx(gameObject, "sfx_dive");

            EffectManager.SpawnEffect(OmniManPlugin.BoomEffect,
                new EffectData { origin = characterBody.corePosition, scale = 5f }, false);
        }

        private void Impact()
        {
            impacted = true;
            // impactAge anchors the post-impact timers, because fixedAge keeps counting from
            // entry.
            impactAge = fixedAge;
            Omni.SetFlying(anim, false, 0f);
            PlayFull("GroundPound", impact);
            if (characterMotor) characterMotor.velocity = Vector3.zero;
            // The 0.25 s of invincibility covers the touchdown and is added only on the server.
            if (NetworkServer.active) characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, 0.25f);
            Snd.Play(Snd.Land, gameObject);
        }

        // Stops the dive on walls or enemies just ahead.
        private bool Blocked()
        {
            // Looks one tick of travel plus 0.6 m ahead: a speed of 58 with a 0.02 s step gives
            // 1.76 m.
            float d = speed * Time.fixedDeltaTime + 0.6f;
            Vector3 p = characterBody.corePosition;
            var hits = Physics.SphereCastAll(p, 1f, dir, d, LayerIndex.world.mask | LayerIndex.entityPrecise.mask,
                QueryTriggerInteraction.Ignore);
            foreach (var h in hits)
            {
                var hb = h.collider.GetComponent<HurtBox>();
                // && binds before ||, so world geometry without a HurtBox blocks the dive, and so
                // does a HurtBox that is not his own and belongs to another team.
                if (!hb || hb.healthComponent != healthComponent && hb.teamIndex != teamComponent.teamIndex)
                    return true;
            }
            return false;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!impacted)
            {
                if (isAuthority && characterMotor)
                {
                    // steers at SteerRate degrees a second, capped SteerLimit off his
                    // starting line.
                    var w = Vector3.RotateTowards(dir, GetAimRay().direction.normalized,
                        SteerRate * Mathf.Deg2Rad * Time.fixedDeltaTime, 0f);
                    // A step that would land more than SteerLimit from startDir is discarded, so
                    // dir stays at the edge of the cone instead of sliding along it.
                    if (Vector3.Angle(startDir, w) <= SteerLimit) dir = w;
                    // Velocity is rewritten every tick, so gravity and movement input do not bend
                    // the dive.
                    characterMotor.velocity = dir * speed;
                    if (characterDirection)
                    {
                        var f = dir;
                        f.y = 0f;
                        // Skipped for a near-vertical dive, where the flattened vector is almost
                        // zero.
                        if (f.sqrMagnitude > 0.001f) characterDirection.forward = f;
                    }
                }
                // The 0.05 s delay gives the unground time to take effect, so the first tick does
                // not count as a landing; at MaxTime (1.4 s) an impact is forced even if nothing
                // was hit.
                if ((fixedAge > 0.05f && ((characterMotor && characterMotor.isGrounded) || Blocked())) || fixedAge >= MaxTime) Impact();
                return;
            }

            if (!hit && fixedAge - impactAge >= impact * HitAt)
            {
                hit = true;
                // scales with dive speed.
                float coef = BaseCoef + Mathf.Min(speed * 0.08f, 7f);
                Vector3 at = characterBody.footPosition;
                EffectManager.SpawnEffect(OmniManPlugin.BigSlamEffect,
                    new EffectData { origin = at, scale = Radius }, false);
                Snd.Play(Snd.Slam, gameObject);
                Snd.Play(Snd.SlamRumble, gameObject);
                Snd.Sfx(gameObject, "sfx_slam");
                Omni.Shake(at, 4f, 0.6f, 60f);
                Omni.Blast(gameObject, damageStat, at, Radius, coef,
                    3000f, Vector3.up * 3000f, critRoll, DamageType.Stun1s, DamageSource.Special);
                // bosses in the core are pulverized.
                if (NetworkServer.active) ShredBosses(at);
            }
            // Only the authority ends the state, once the full impact time has passed.
            if (isAuthority && fixedAge - impactAge >= impact) outer.SetNextStateToMain();
        }

        private void ShredBosses(Vector3 pos)
        {
            var cols = Physics.OverlapSphere(pos, CoreRadius, LayerIndex.entityPrecise.mask);
            foreach (var c in cols)
            {
                var hb = c.GetComponent<HurtBox>();
                var b = hb && hb.healthComponent ? hb.healthComponent.body : null;
                // Only enemy bosses with a HurtBox within CoreRadius of the impact point get 4 s
                // of Pulverized.
                if (!b || !b.isBoss || b.teamComponent.teamIndex == teamComponent.teamIndex) continue;
                b.AddTimedBuff(RoR2Content.Buffs.Pulverized, 4f);
            }
        }

        public override void OnSerialize(NetworkWriter w)
        {
            base.OnSerialize(w);
            // The write order must match OnDeserialize: dir first, then critRoll.
            w.Write(dir);
            w.Write(critRoll);
        }

        public override void OnDeserialize(NetworkReader r)
        {
            base.OnDeserialize(r);
            dir = r.ReadVector3();
            critRoll = r.ReadBoolean();
        }

        public override void OnExit()
        {
            Omni.SetFlying(anim, false, 0f);
            base.OnExit();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            // Nothing but death can interrupt the dive and slam.
            return EntityStates.InterruptPriority.Death;
        }
    }
}
