/*
 * Checks the passive behaviours of a spawned body: armour that grows as health drops, halved
 * damage for damage over time and for attackerless armour-bypassing hits, a short kill-signal
 * buff, and sounds and camera shake for footsteps, landings, spawning and pain. Each test spawns
 * through GameTest and advances with Host.Step. Results are read from the body, from the health
 * lost in TakeDamage, or from the printed output that Output.Of captures.
 */
using System;
using System.IO;
using System.Linq;
using OmniManMod.States;
using RoR2;
using UnityEngine;
using Xunit;

namespace OmniManMod.Tests;

public class PassiveTests : GameTest
{
    [Fact]
    public void SmartAtomsAddTenArmourPerTenthOfMissingHealth()
    {
        CharacterBody omni = SpawnOmni(), other = SpawnEnemy(new Vector3(20f, 0f, 0f), 55f);
        float Armour(float healthShare)
        {
            // Sets current health as a share of max, then steps twice so armour is recomputed from
            // the new bracket.
            omni.healthComponent.health = omni.maxHealth * healthShare;
            Host.Step(2);
            return omni.armor;
        }
        // Full health reads 30, and each bracket adds 10 on top. At 65% the missing 35% is bracket
        // 3, giving 30 + 30 = 60. At 5% the missing 95% is bracket 9, giving 30 + 90 = 120. Back
        // at full health it returns to 30.
        Assert.Equal([30f, 60f, 120f, 30f], new[] { 1f, 0.65f, 0.05f, 1f }.Select(Armour));
        // A default enemy body gets none of the bonus.
        Assert.Equal(0f, other.armor);
    }

    [Fact]
    public void BracketEdges()
    {
        // A HealthComponent with no body attached still gives bracket 0.
        var bare = new GameObject("Bare").AddComponent<HealthComponent>();
        bare.health = 50f;
        CharacterBody body = SpawnEnemy(Vector3.zero, 200f);
        Assert.Equal(0, SmartAtoms.Bracket(bare));
        Assert.Equal(0, SmartAtoms.Bracket(body.healthComponent));
        body.healthComponent.health = 0f;
        // Zero health means all health is missing, yet the bracket stops at 9, not 10.
        Assert.Equal(9, SmartAtoms.Bracket(body.healthComponent));
        UnityEngine.Object.Destroy(bare.gameObject);
    }

    static float Taken(CharacterBody body, DamageInfo info)
    {
        // Damage taken is the drop in current health, so it includes armour and any passive
        // scaling.
        float before = body.healthComponent.health;
        body.healthComponent.TakeDamage(info);
        return before - body.healthComponent.health;
    }

    [Fact]
    public void DamageOverTimeAndAttackerlessArmourBypassingDamageAreHalved()
    {
        CharacterBody omni = SpawnOmni(), enemy = SpawnEnemy(new Vector3(20f, 0f, 0f));
        DamageInfo Burn() => new() { damage = 20f, dotIndex = DotController.DotIndex.Burn, attacker = enemy.gameObject };
        DamageInfo Fog() => new() { damage = 20f, damageType = new DamageTypeCombo { damageType = DamageType.BypassArmor } };
        // Burn from an attacker is halved, then reduced by 30 armour: 20 × 0.5 × 100/130 ≈ 7.69.
        Assert.Equal(20f * 0.5f * 100f / 130f, Taken(omni, Burn()), 3);
        // Armour-bypassing damage with no attacker is halved to 10, with no armour factor.
        Assert.Equal(10f, Taken(omni, Fog()), 3);
        DamageInfo bypassing = Fog();
        bypassing.attacker = enemy.gameObject;
        // Setting an attacker on the same hit removes the halving, and armour is still bypassed,
        // so all 20 land.
        Assert.Equal(20f, Taken(omni, bypassing), 3);
        // A plain hit is reduced by armour only: 20 × 100/130 ≈ 15.38.
        Assert.Equal(20f * 100f / 130f, Taken(omni, new DamageInfo { damage = 20f, attacker = enemy.gameObject }), 3);
        // The enemy takes both kinds of damage in full.
        Assert.Equal((20f, 20f), (Taken(enemy, Burn()), Taken(enemy, Fog())));
    }

    [Fact]
    public void AKillByOmniManGivesOneKillSignalForASecond()
    {
        CharacterBody omni = SpawnOmni(), enemy = SpawnEnemy(new Vector3(20f, 0f, 0f)), other = SpawnEnemy(new Vector3(-20f, 0f, 0f));
        // A kill made by a different body gives the plugin's body no signal.
        SpawnEnemy(new Vector3(0f, 0f, 20f)).healthComponent.TakeDamage(new DamageInfo { damage = 1e6f, attacker = other.gameObject });
        Assert.Equal(0, omni.GetBuffCount(OmniManPlugin.KillSignal));
        enemy.healthComponent.TakeDamage(new DamageInfo { damage = 1e6f, attacker = omni.gameObject });
        Assert.Equal(1, omni.GetBuffCount(OmniManPlugin.KillSignal));
        // 51 steps later the single stack must be gone.
        Host.Step(51);
        Assert.Equal(0, omni.GetBuffCount(OmniManPlugin.KillSignal));
    }

    /// <summary>The device line of a shipped placeholder clip, each one a different length.</summary>
    static string Clip(string group) => "bytes=" + (new FileInfo(Path.Combine(AppContext.BaseDirectory, "audio", group + "_01.wav")).Length - 44);

    [Fact]
    public void FootstepsLandingsGreetingAndPainLines()
    {
        CharacterBody omni = null;
        // Clips are told apart by byte count, so the spawn greeting must appear during SpawnOmni
        // itself.
        Assert.Contains(Clip("vo_spawn"), Output.Of(() => omni = SpawnOmni()));
        CharacterMotor motor = omni.characterMotor;
        omni.inputBank.moveVector = Vector3.forward;
        // Walking forward for 55 steps gives three footsteps alternating right, left, right, with
        // no repeated greeting.
        string walk = Output.Of(() => Host.Step(55));
        Assert.DoesNotContain(Clip("vo_spawn"), walk);
        string[] steps = walk.Split('\n').Where(l => l.StartsWith("[footstep]")).ToArray();
        Assert.Equal(["FootR", "FootL", "FootR"], steps.Select(l => l.Split(' ')[2]));
        // The last number on each footstep line is parsed after trimming ')' and '\r'. Consecutive
        // values must differ by 2.4 to 2.6.
        float[] at = steps.Select(l => float.Parse(l.Split(' ')[^1].TrimEnd(')', '\r'), System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        Assert.All(at.Skip(1).Zip(at, (b, a) => b - a), stride => Assert.InRange(stride, 2.4f, 2.6f));

        omni.inputBank.moveVector = Vector3.zero;
        string Land(float fall)
        {
            // One airborne step with a downward speed, then grounding, makes the following step
            // count as a landing.
            motor.isGrounded = false;
            motor.velocity.y = fall;
            Host.Step();
            motor.isGrounded = true;
            return Output.Of(Host.Step);
        }
        // A fall at 35 plays the landing sound and shakes the camera, while a fall at 10 plays no
        // landing sound.
        string hard = Land(-35f), soft = Land(-10f);
        Assert.Contains("[sound] Play_char_land", hard);
        Assert.Contains("[shake]", hard);
        Assert.DoesNotContain("Play_char_land", soft);

        HealthComponent h = omni.healthComponent;
        string Lose(float share, int wait)
        {
            Host.Step(wait);
            // Health is cut by a share of full health, and the next step decides whether a pain
            // line plays.
            h.health -= h.fullHealth * share;
            return Output.Of(Host.Step);
        }
        // A 30% loss plays the heavy pain clip, and a second 30% loss right after produces no
        // device output.
        Assert.Contains(Clip("vo_painh"), Lose(0.3f, 0));
        Assert.DoesNotContain("waveOutWrite", Lose(0.3f, 0));
        h.health = h.fullHealth;
        // After 130 steps at full health, a 6% loss plays the light clip. A 2% loss after another
        // 130 steps plays nothing.
        Assert.Contains(Clip("vo_painl"), Lose(0.06f, 130));
        Assert.DoesNotContain("waveOutWrite", Lose(0.02f, 130));
    }
}
