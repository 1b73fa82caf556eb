/*
 * Plays footsteps based on distance walked, landing sounds scaled by fall speed, and voice lines
 * on spawn, kills and health drops, checking the character on each physics tick. The flight state
 * calls FlightEnded, which starts a short window of full air control and holds the Utility
 * cooldown until he touches ground. The kill, greeting and pain lines run only on the instance
 * with authority.
 */
using System.Linq;
using UnityEngine;
using EntityStates;
using RoR2;
using UnityEngine.Networking;

namespace OmniManMod.States
{
    // Footsteps, landing sounds, and voice lines on spawn, kills and big hits.
    public class OmniFeet : MonoBehaviour
    {
        private const float Stride = 2.4f;       // metres per left/right step thud.
        private const float SprintStride = 3.2f;

        private CharacterBody body;
        private FootstepHandler feet;
        /// <summary>
        /// fallSpeed holds the most negative vertical velocity seen while airborne and resets to 0
        /// on the ground.
        /// </summary>
        private float dist, fallSpeed = 0f;
        private float painCd, killCd;
        private bool left;
        private bool greeted;
        private bool holdCooldown;
        /// <summary>
        /// The last seen count of the kill-signal buff: a rise triggers OnKill, while a fall is
        /// only recorded.
        /// </summary>
        private int lastKills;

        public void FlightEnded() { holdCooldown = true; airBoost = 0.6f; }

        private void Start()
        {
            body = GetComponent<CharacterBody>();
            var ml = GetComponent<ModelLocator>();
            if (ml && ml.modelTransform) feet = ml.modelTransform.GetComponent<FootstepHandler>();
        }

        public void OnKill()
        {
            // Passes about 30% of the time, then blocks further kill lines for 8 s.
            if (killCd > 0f || Random.value > 0.3f) return;
            WinAudio.Voice("vo_kill");
            killCd = 8f;
        }

        private float lastHp = -1f;
        private bool wasGrounded = true;

        private void FixedUpdate()
        {
            if (!body) return;
            float dt = Time.fixedDeltaTime;
            painCd -= dt;
            killCd -= dt;

            var m = body.characterMotor;
            if (m)
            {
                bool ground = m.isGrounded;
                // -1 marks normal air control as not yet captured; it is read once, on the first
                // tick that has a motor.
                if (normalAirControl < 0f) normalAirControl = m.airControl;
                bool flying = m.isFlying;
                // Full air control for a moment after flight ends.
                if (airBoost > 0f && !flying)
                {
                    airBoost -= dt;
                    // Counts down the 0.6 s from FlightEnded, only while not flying; the tick that
                    // reaches zero restores the captured value.
                    m.airControl = airBoost > 0f ? 1f : normalAirControl;
                }
                // After flight, Utility does not recharge until he lands.
                if (holdCooldown && !flying)
                {
                    if (ground) holdCooldown = false;
                    else if (body.skillLocator && body.skillLocator.utility)
                        body.skillLocator.utility.rechargeStopwatch = 0f;
                }
                if (ground)
                {
                    var v = m.velocity;
                    v.y = 0f;
                    dist += v.magnitude * dt;
                    // Horizontal ground distance builds up to one stride (2.4 m walking, 3.2 m
                    // sprinting), then a step plays on alternating feet and the count restarts.
                    if (dist >= (body.isSprinting ? SprintStride : Stride))
                    {
                        dist = 0f;
                        if (feet) feet.Footstep(left ? "FootL" : "FootR", feet.footstepDustPrefab);
                        else Util.PlaySound("Play_player_footstep", gameObject);
                        left = !left;
                    }

                    // Fires only on the first grounded tick after falling faster than 15 m/s.
                    // Volume is fall speed divided by 40, so -20 gives 0.5, and falls past -30
                    // also trigger Omni.Shake.
                    if (!wasGrounded && fallSpeed < -15f)
                    {
                        Util.PlaySound("Play_char_land", gameObject);
                        Snd.Sfx(gameObject, "sfx_land", Mathf.Clamp01(-fallSpeed / 40f));
                        if (fallSpeed < -30f) Omni.Shake(body.footPosition, 1.5f, 0.3f, 25f);
                    }
                    fallSpeed = 0f;
                }
                else fallSpeed = Mathf.Min(fallSpeed, m.velocity.y);
                wasGrounded = ground;
            }

            if (!body.hasEffectiveAuthority || !body.healthComponent) return;

            var signal = OmniManPlugin.KillSignal;
            int kills = signal ? body.GetBuffCount(signal) : 0;
            if (kills > lastKills) OnKill();
            lastKills = kills;

            // A greeting, once.
            if (!greeted) { greeted = true; WinAudio.Voice("vo_spawn"); }

            var h = body.healthComponent;
            // lastHp starts at -1, so the first tick only records health. A drop of more than 4%
            // of full health within one tick triggers a line: with 100 max health, going from 80
            // to 65 gives frac 0.15 and the medium line, followed by 2.5 s of quiet.
            if (lastHp >= 0f && painCd <= 0f && h.alive && h.health < lastHp - h.fullHealth * 0.04f)
            {
                float frac = (lastHp - h.health) / h.fullHealth;
                WinAudio.Voice(frac > 0.25f ? "vo_painh" : frac > 0.1f ? "vo_painm" : "vo_painl");
                painCd = 2.5f;
            }
            lastHp = h.health;
        }

        private float airBoost;
        private float normalAirControl = -1f;
    }
}
