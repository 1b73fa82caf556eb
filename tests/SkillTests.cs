/*
 * Drives each of the four skills through the input bank and checks their hits, states, motion and
 * cooldowns. Hold presses a button for some steps, and Host.Step advances the game.
 * PluginFixture.Hits records every TakeDamage with its damage and the victim's velocity, and
 * Output.Of captures printed animation and sound lines. Targets are placed relative to the body,
 * which spawns at the origin facing +z. Several loops step until a hit or log line appears, capped
 * so a failing test ends instead of hanging.
 */
using System.Linq;
using EntityStates;
using OmniManMod.States;
using RoR2;
using UnityEngine;
using Xunit;

namespace OmniManMod.Tests;

public class SkillTests : GameTest
{
    /// <summary>
    /// Returns the damage of each recorded hit on one victim, in order. Hits are cleared by
    /// SpawnOmni and after each test.
    /// </summary>
    static float[] Damage(CharacterBody victim) => PluginFixture.Hits.Where(h => h.victim == victim.healthComponent).Select(h => h.info.damage).ToArray();
    /// <summary>
    /// Returns the current state of the body's EntityStateMachine with the given custom name, such
    /// as Weapon or Body.
    /// </summary>
    static EntityState State(CharacterBody body, string machine) => EntityStateMachine.FindByCustomName(body.gameObject, machine).state;

    [Fact]
    public void ViltrumiteComboHitsThreeTimesThenStartsOver()
    {
        CharacterBody front = SpawnEnemy(new Vector3(0f, 0f, 1.5f)), behind = SpawnEnemy(new Vector3(0f, 0f, -2f));
        CharacterBody omni = SpawnOmni();
        InputBankTest bank = omni.inputBank;
        string log = Output.Of(() =>
        {
            // Presses primary one step at a time, up to 150 times, until the front enemy has taken
            // three hits.
            for (int i = 0; i < 150 && Damage(front).Length < 3; i++)
            {
                front.transform.position = omni.transform.position + new Vector3(0f, 0f, 1.5f);   // he lunges into it
                Hold(ref bank.skill1, 1);
            }
            Host.Step(60);
        });
        // Two hits of 35 and a third of 56, and only the third stuns; the enemy behind is never
        // hit.
        Assert.Equal([35f, 35f, 56f], Damage(front));
        Assert.Equal([DamageType.Generic, DamageType.Generic, DamageType.Stun1s], PluginFixture.Hits.Select(h => h.info.damageType.damageType));
        Assert.Empty(Damage(behind));
        // The Primary1 to Primary3 animation lines print in order, and a playbackRate of 0.00 must
        // also be logged.
        Assert.True(log.IndexOf("Primary1") < log.IndexOf("Primary2") && log.IndexOf("Primary2") < log.IndexOf("Primary3"));
        Assert.Contains("Attack.playbackRate = 0.00", log);
        Assert.True(omni.transform.position.z > 0.3f);
        // After one more press and 60 idle steps, the next press starts over at Primary1.
        Hold(ref bank.skill1, 1);
        Host.Step(60);
        Assert.Contains("Primary1", Output.Of(() => Hold(ref bank.skill1, 1)));
    }

    [Fact]
    public void APunchHoldsOffOtherPressesUntilItsStrikeIsOver()
    {
        CharacterBody omni = SpawnOmni();
        Hold(ref omni.inputBank.skill1, 1);
        EntityStateMachine weapon = EntityStateMachine.FindByCustomName(omni.gameObject, "Weapon");
        Assert.IsType<Punch>(weapon.state);
        // Just after the press, Punch refuses Any-priority interrupts but accepts Skill priority;
        // 15 steps later it accepts Any.
        Assert.False(weapon.CanInterruptState(InterruptPriority.Any));
        Assert.True(weapon.CanInterruptState(InterruptPriority.Skill));
        Host.Step(15);
        Assert.True(weapon.CanInterruptState(InterruptPriority.Any));
    }

    [Fact]
    public void SupersonicClapHitsTheConeAheadAndCoolsDown()
    {
        // Enemies sit ahead at 10 and 25, behind at 5 and to the side at 5, and only the one at 10
        // is expected to be hit.
        CharacterBody front = SpawnEnemy(new Vector3(0f, 0f, 10f)), far = SpawnEnemy(new Vector3(0f, 0f, 25f));
        CharacterBody behind = SpawnEnemy(new Vector3(0f, 0f, -5f)), side = SpawnEnemy(new Vector3(5f, 0f, 0f));
        CharacterBody omni = SpawnOmni();
        Hold(ref omni.inputBank.skill2, 1);
        for (int i = 0; i < 40 && PluginFixture.Hits.Count == 0; i++) Host.Step();
        var hit = Assert.Single(PluginFixture.Hits);
        Assert.Same(front.healthComponent, hit.victim);
        // One hit of 63 with a stun, which pushes the victim faster than 40 along +z while the
        // caster recoils to -4 along z.
        Assert.Equal((63f, DamageType.Stun1s), (hit.info.damage, hit.info.damageType.damageType));
        Assert.True(hit.velocity.z > 40f);
        Assert.Equal(-4f, omni.characterMotor.velocity.z, 3);

        // A second press 30 steps later lands nothing, and secondary stock stays at 0.
        Host.Step(30);
        Hold(ref omni.inputBank.skill2, 1);
        Host.Step(40);
        Assert.Single(PluginFixture.Hits);
        Assert.Equal(0, omni.skillLocator.secondary.stock);
    }

    static CharacterBody Flying(CharacterBody omni)
    {
        // Presses utility once and steps so the Body machine is in HypersonicFlight before
        // returning.
        Hold(ref omni.inputBank.skill3, 1);
        Host.Step();
        Assert.IsType<HypersonicFlight>(State(omni, "Body"));
        return omni;
    }

    [Fact]
    public void HypersonicFlightFliesRamsAndEndsOnUtilityAgain()
    {
        CharacterBody enemy = SpawnEnemy(new Vector3(0f, 0f, -50f));
        CharacterBody omni = Flying(SpawnOmni());
        CharacterMotor motor = omni.characterMotor;
        InputBankTest bank = omni.inputBank;
        // Flight holds exactly one anti-gravity granter.
        Assert.Equal(1, motor.gravityParameters.channeledAntiGravityGranterCount);
        bank.moveVector = Vector3.forward;
        string log = Output.Of(() => Host.Step(15));
        // Forward input gives moveDirection a length of 2.5. Jump then sets its y to 1.6, and
        // sprint to -1.6.
        Assert.Equal(2.5f, motor.moveDirection.magnitude, 3);
        Assert.Contains("Play_treeBot_m2_launch", log);
        Hold(ref bank.jump, 1);
        Assert.Equal(1.6f, motor.moveDirection.y, 3);
        Hold(ref bank.sprint, 1);
        Assert.Equal(-1.6f, motor.moveDirection.y, 3);

        Output.Of(() =>
        {
            // Keeps the enemy 1.5 ahead for 30 steps, yet only two rams of 42 land in that time.
            for (int i = 0; i < 30; i++)
            {
                enemy.transform.position = omni.transform.position + new Vector3(0f, 0f, 1.5f);
                Host.Step();
            }
        });
        Assert.Equal([42f, 42f], Damage(enemy));

        // Holding utility for two steps ends the flight. Body returns to GenericCharacterMain, the
        // granter is released, flying is off and air control is 1.
        Hold(ref bank.skill3, 2);
        Assert.IsType<GenericCharacterMain>(State(omni, "Body"));
        Assert.Equal((0, false, 1f), (motor.gravityParameters.channeledAntiGravityGranterCount, motor.isFlying, motor.airControl));
        Host.Step(30);
        // 30 steps later air control is 0.25, and the utility cooldown has not begun; it only
        // starts counting once he is grounded.
        Assert.Equal((0.25f, 0f), (motor.airControl, omni.skillLocator.utility.rechargeStopwatch));
        motor.isGrounded = true;
        Host.Step(2);
        Assert.True(omni.skillLocator.utility.rechargeStopwatch > 0f);
    }

    [Fact]
    public void HypersonicFlightEndsOnAPrimaryPress()
    {
        CharacterBody omni = Flying(SpawnOmni());
        Host.Step(5);
        Hold(ref omni.inputBank.skill1, 2);
        Assert.IsType<GenericCharacterMain>(State(omni, "Body"));
    }

    [Fact]
    public void HoveringHurtsNothingAndAfterTenSecondsHeDescendsAndLands()
    {
        CharacterBody omni = Flying(SpawnOmni());
        CharacterBody enemy = SpawnEnemy(omni.transform.position + new Vector3(0f, 0f, 1.5f));
        // Hovering with no move input beside an enemy for 100 steps deals no damage.
        Host.Step(100);
        Assert.Empty(Damage(enemy));
        Object.Destroy(enemy.gameObject);
        // After 500 steps in total he descends at -2.4 along y while still in flight, and touching
        // the ground ends it.
        Host.Step(400);
        Assert.Equal(-2.4f, omni.characterMotor.moveDirection.y, 3);
        Assert.IsType<HypersonicFlight>(State(omni, "Body"));
        omni.characterMotor.isGrounded = true;
        Host.Step(2);
        Assert.IsType<GenericCharacterMain>(State(omni, "Body"));
    }

    [Fact]
    public void PlanetarySlamDivesSteersLittleAndBlastsAroundTheImpact()
    {
        CharacterBody omni = SpawnOmni(new Vector3(0f, 30f, 0f));
        omni.characterMotor.isGrounded = false;
        InputBankTest bank = omni.inputBank;
        // Aims down and forward before the press; two steps later he moves at 62 along that aim.
        Vector3 aim = bank.aimDirection = new Vector3(0f, -0.5f, 1f).normalized;
        Hold(ref bank.skill4, 1);
        Host.Step(2);
        Assert.Equal(62f, omni.characterMotor.velocity.magnitude, 2);
        Assert.True(Vector3.Angle(aim, omni.characterMotor.velocity) < 0.1f);
        // The new aim is about 33 degrees from the first, since their dot product is 1.05 over
        // 1.25, or 0.84. After 40 steps the velocity has turned only 13.5 to 15 degrees.
        bank.aimDirection = new Vector3(0.6f, -0.5f, 0.8f);
        Host.Step(40);
        Assert.InRange(Vector3.Angle(aim, omni.characterMotor.velocity), 13.5f, 15f);

        // Steps until the GroundPound line prints, up to 40 more. The dive's fixedAge then reads
        // 1.4 to one decimal.
        for (int i = 0; i < 40 && !Output.Of(Host.Step).Contains("GroundPound"); i++) { }
        Assert.Equal(1.4f, State(omni, "Body").fixedAge, 1);
        Vector3 at = omni.footPosition;
        // Targets are placed around the impact point only after impact, and the blast is checked
        // 14 steps later.
        CharacterBody nearBoss = SpawnEnemy(at + new Vector3(3f, 0f, 0f)), farBoss = SpawnEnemy(at + new Vector3(-8f, 0f, 0f));
        CharacterBody enemy = SpawnEnemy(at + new Vector3(0f, 0f, 12f)), outside = SpawnEnemy(at + new Vector3(0f, 0f, -16f));
        CharacterBody ally = Spawn(at + new Vector3(0f, 0f, 5f), TeamIndex.Player);
        nearBoss.isBoss = farBoss.isBoss = true;
        Host.Step(14);
        // Three hits land on the bosses at 3 and 8 and the enemy at 12, while the enemy at 16 and
        // the ally are spared. Each deals 181.44 with a stun and lifts its victim above 20 upward.
        Assert.Equal(3, PluginFixture.Hits.Count);
        Assert.All(PluginFixture.Hits, h => Assert.Equal((181.44f, DamageType.Stun1s), (h.info.damage, h.info.damageType.damageType)));
        Assert.All(PluginFixture.Hits, h => Assert.True(h.velocity.y > 20f));
        Assert.Empty(Damage(outside).Concat(Damage(ally)));
        // Pulverized goes to the boss at 3 but not to the one at 8.
        Assert.Equal((1, 0), (nearBoss.GetBuffCount(RoR2Content.Buffs.Pulverized), farBoss.GetBuffCount(RoR2Content.Buffs.Pulverized)));
    }

    [Theory]
    [InlineData("ground", true)]
    [InlineData("wall", true)]
    [InlineData("enemy", true)]
    [InlineData("ally", false)]
    public void TheDiveImpactsOnGroundAWallOrAnEnemyAhead(string ahead, bool impacts)
    {
        // He starts at height 10, with the target point 0.9 below and 4 ahead along z.
        Vector3 there = new Vector3(0f, 9.1f, 4f);
        GameObject wall = new GameObject("Wall") { layer = LayerIndex.world.intVal };
        // The object is on the world layer in every case, but only the wall case gives it a
        // collider at the target point.
        if (ahead == "wall") wall.AddComponent<CapsuleCollider>().transform.position = there;
        if (ahead == "enemy") SpawnEnemy(there);
        if (ahead == "ally") Spawn(there, TeamIndex.Player);
        CharacterBody omni = SpawnOmni(new Vector3(0f, 10f, 0f));
        omni.characterMotor.isGrounded = false;
        Hold(ref omni.inputBank.skill4, 1);
        Host.Step();
        // In the ground case he is marked grounded one step into the dive.
        if (ahead == "ground") omni.characterMotor.isGrounded = true;
        // An impact shows as a GroundPound line within the next 3 steps, and an ally ahead must
        // not cause one.
        Assert.Equal(impacts, Output.Of(() => Host.Step(3)).Contains("GroundPound"));
        Object.Destroy(wall);
    }
}
