/*
 * Runs a flight state that lifts the character, steers him in three dimensions at up to 2.5 times
 * move speed and damages whatever he flies into. OnEnter adds one anti-gravity granter and one
 * flight granter and forces full air control, and OnExit takes all three back. HandleMovements
 * turns input into a move direction, Update banks the model for looks only, and FixedUpdate
 * handles sonic booms, the contact attack, the Utility cooldown hold and the exits. Only the
 * authority sets movement, fires attacks and decides when flight ends.
 */
using System.Linq;
using UnityEngine;
using RoR2;
using KinematicCharacterController;

namespace OmniManMod.States
{
    // Utility: fly, hurting anything you touch.
    public class HypersonicFlight : EntityStates.GenericCharacterMain
    {
        private const float SpeedMul = 2.5f;
        private const float VerticalMul = 1.6f;
        private const float Coef = 3f;
        private const float RehitInterval = 0.5f;
        private const float HitSpeed = 12f;
        private const float MaxFlight = 10f;
        private const float EaseIn = 0.3f;
        private const float MaxBank = 25f;

        private float savedAirControl;
        private float rehit, boomCd, bank, lastYaw;
        private bool descending;
        private Transform model;
        private OverlapAttack attack;

        private Animator anim;

        public override void OnEnter()
        {
            base.OnEnter();

            // takeoff effects.
            anim = GetModelAnimator();
            model = GetModelTransform();
            // Seeds the bank calculation so the first Update measures turning from his real
            // heading instead of from zero yaw.
            if (characterDirection) lastYaw = characterDirection.yaw;
            if (characterMotor && characterMotor.isGrounded && OmniManPlugin.TakeoffDust)
                Object.Destroy(Object.Instantiate(OmniManPlugin.TakeoffDust,
                    characterBody.footPosition, Quaternion.identity), 3f);
            if (characterMotor)
            {
                // lifted manually.
                var g = characterMotor.gravityParameters;
                // OnExit decrements both counts by exactly one; any change here must be matched
                // there, or the character keeps floating after the state ends.
                g.channeledAntiGravityGranterCount++;
                characterMotor.gravityParameters = g;

                var f = characterMotor.flightParameters;
                f.channeledFlightGranterCount++;
                characterMotor.flightParameters = f;

                // full air control for the flight.
                savedAirControl = characterMotor.airControl;
                // The previous value is kept in savedAirControl and written back in OnExit.
                characterMotor.airControl = 1f;

                if (isAuthority && characterMotor.isGrounded)
                {
                    // force unground first, then give him some upward speed.
                    characterMotor.Motor.ForceUnground(0.1f);
                    // Mathf.Max keeps a faster upward velocity he already had; only a slower one
                    // is raised to 8.
                    characterMotor.velocity.y = Mathf.Max(characterMotor.velocity.y, 8f);
                }
            }

            Snd.Play(Snd.TakeOff, gameObject);
            Snd.Vo(gameObject, "vo_fly");
            Snd.Sfx(gameObject, "sfx_fly");

            // The false argument shows the burst without the sonic-boom sound, since the takeoff
            // sounds above already played.
            Boom(false);
        }

        private void Boom(bool sound)
        {
            if (!characterBody) return;
            EffectManager.SpawnEffect(OmniManPlugin.BoomEffect,
                new EffectData { origin = characterBody.corePosition, scale = 4f }, false);
            if (sound) Snd.Play(Snd.SonicBoom, gameObject);
        }

        public override void ProcessJump() { } // no jumping mid-flight.

        public override void HandleMovements()
        {
            base.HandleMovements();
            if (!isAuthority || !characterMotor || !inputBank) return;

            var move = inputBank.moveVector;
            move.y = 0f;
            // Jump gives +1 and sprint gives -1, so holding both cancels to 0. The move vector's
            // vertical part is dropped so that height comes only from this lift.
            float lift = (inputBank.jump.down ? 1f : 0f) - (inputBank.sprint.down ? 1f : 0f);
            if (descending) lift = -1.5f;

            // k eases from 1 to SpeedMul over the first EaseIn seconds: at fixedAge 0.15, k =
            // 1.75, and from 0.3 on it stays 2.5. While descending, the vertical term is -1.5 ×
            // 1.6 = -2.4.
            float k = Mathf.Lerp(1f, SpeedMul, Mathf.Clamp01(fixedAge / EaseIn));
            characterMotor.moveDirection = move * k + Vector3.up * lift * VerticalMul;
        }

        public override void Update()
        {
            base.Update();
            if (!characterMotor) return;

            // horizontal speed drives the flying animation.
            var v = characterMotor.velocity;
            v.y = 0f;
            Omni.SetFlying(anim, true, v.magnitude);

            // bank into turns. Visual only.
            if (characterDirection && model && Time.deltaTime > 0f)
            {
                // Degrees turned since the last frame divided by frame time; the deltaTime check
                // above keeps this from dividing by zero when time is stopped.
                float yawRate = Mathf.DeltaAngle(lastYaw, characterDirection.yaw) / Time.deltaTime;
                lastYaw = characterDirection.yaw;
                // Turning at 100°/s at 20 m/s or faster wants -12° of roll, at 10 m/s half of
                // that, and at rest none.
                float want = Mathf.Clamp(-yawRate * 0.12f, -MaxBank, MaxBank) * Mathf.Clamp01(v.magnitude / 20f);
                // Using 1 - exp(-8·dt) makes the smoothing independent of frame rate: at 60 fps
                // each frame closes about 12.5% of the gap.
                bank = Mathf.Lerp(bank, want, 1f - Mathf.Exp(-8f * Time.deltaTime));
                model.localRotation = Quaternion.Euler(0, 0, bank);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!characterMotor) return;

            // sonic boom at full speed.
            float speed = characterMotor.velocity.magnitude;
            boomCd -= Time.fixedDeltaTime;
            // The threshold is 90% of top flight speed, e.g. moveSpeed 7 gives 15.75. This runs
            // before the authority return, so every instance plays its own boom and then waits 3
            // s.
            if (speed > characterBody.moveSpeed * SpeedMul * 0.9f && boomCd <= 0f)
            {
                Boom(true);
                boomCd = 3f;
            }

            if (!isAuthority) return;

            // The ram only hits while he moves faster than HitSpeed, and rehit counts down only
            // during those ticks.
            if (speed > HitSpeed)
            {
                rehit -= Time.fixedDeltaTime;
                if (attack == null || rehit <= 0f)
                {
                    // Building a fresh OverlapAttack every RehitInterval seconds lets targets
                    // struck by the previous one be hit again.
                    attack = InitMeleeOverlap(Coef, OmniManPlugin.PunchHitEffect, GetModelTransform(), "Melee");
                    attack.damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic,
                        DamageSource.Utility);
                    attack.pushAwayForce = 3000f;
                    if (Snd.RamHit) attack.impactSound = Snd.RamHit.index;
                    rehit = RehitInterval;
                }
                attack.Fire();
            }

            // Utility does not recharge in flight.
            if (skillLocator && skillLocator.utility) skillLocator.utility.rechargeStopwatch = 0f;

            // after MaxFlight, he descends on his own.
            if (!descending && fixedAge >= MaxFlight) descending = true;
            // descending is only set on the authority, so this landing exit happens there too.
            if (descending && characterMotor.isGrounded)
            {
                outer.SetNextStateToMain();
                return;
            }

            // utility again, or a primary/secondary, ends the flight.
            bool utilityAgain = fixedAge > 0.25f && inputBank && inputBank.skill3.justPressed;
            bool combo = inputBank && (inputBank.skill1.justPressed || inputBank.skill2.justPressed);
            // The 0.25 s floor on utilityAgain keeps the press that started the flight from ending
            // it at once; primary or secondary can end it at any time.
            if (utilityAgain || combo) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            // his gravity and airControl are back whenever the flight ends, however it ends.
            if (characterMotor)
            {
                // Reverses the OnEnter increments, leaving the counts from other granters as they
                // were.
                var g = characterMotor.gravityParameters;
                g.channeledAntiGravityGranterCount--;
                characterMotor.gravityParameters = g;
                var f = characterMotor.flightParameters;
                f.channeledFlightGranterCount--;
                characterMotor.flightParameters = f;
                characterMotor.airControl = savedAirControl;
            }
            if (model) model.localRotation = Quaternion.identity;
            // OmniFeet then holds the Utility cooldown until he lands and gives 0.6 s of full air
            // control.
            var feet = GetComponent<OmniFeet>();
            if (feet) feet.FlightEnded();
            Omni.SetFlying(anim, false, 0f);
            base.OnExit();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            // For the first 0.25 s any interrupt can replace the flight; after that, only Skill
            // priority or higher can.
            return fixedAge > 0.25f ? EntityStates.InterruptPriority.Skill : EntityStates.InterruptPriority.Any;
        }
    }
}
