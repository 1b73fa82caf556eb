using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using BepInEx;
using RoR2;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OmniManMod.Tests;

/// <summary>Loads the plugin once per run, as the example does, and records every hit taken.</summary>
public class PluginFixture
{
    public readonly string LoadLog;
    public static readonly List<(HealthComponent victim, DamageInfo info, float dealt, Vector3 velocity)> Hits = new();

    public PluginFixture()
    {
        LoadLog = Output.Of(() => Start(Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "OmniManMod.dll"))));
        RoR2Application.onLoad?.Invoke();
        On.RoR2.HealthComponent.TakeDamage += (orig, self, info) =>
        {
            float before = self.health;
            orig(self, info);
            CharacterMotor motor = self.GetComponent<CharacterMotor>();
            Hits.Add((self, info, before - self.health, motor ? motor.velocity : Vector3.zero));
        };
    }

    /// <summary>The loader's part: each [BepInPlugin] class on a new GameObject.</summary>
    public static void Start(Assembly plugin)
    {
        foreach (Type type in plugin.GetTypes().Where(t => t.GetCustomAttribute<BepInPlugin>() != null))
            new GameObject(type.Name).AddComponent(type);
    }

    /// <summary>A copy of the plugin in its own load context, started from the given folder.</summary>
    public static (Assembly plugin, string log) StartCopy(string dir)
    {
        File.Copy(Path.Combine(AppContext.BaseDirectory, "OmniManMod.dll"), Path.Combine(dir, "OmniManMod.dll"), true);
        Assembly copy = new AssemblyLoadContext(dir).LoadFromAssemblyPath(Path.Combine(dir, "OmniManMod.dll"));
        return (copy, Output.Of(() => Start(copy)));
    }
}

[CollectionDefinition("plugin")]
public class PluginCollection : ICollectionFixture<PluginFixture> { }

/// <summary>What the stand-in host prints, managed and native (the winmm device), while an action runs.</summary>
public static class Output
{
    [DllImport("libc")] static extern int dup(int fd);
    [DllImport("libc")] static extern int dup2(int from, int to);
    [DllImport("libc")] static extern int close(int fd);
    [DllImport("libc")] static extern int open(string path, int flags, int mode);

    public static string Of(Action action)
    {
        var managed = new StringWriter();
        TextWriter saved = System.Console.Out;
        string file = Path.GetTempFileName();
        int fd = open(file, 1 | 0x200, 420), savedFd = dup(1);   // O_WRONLY | O_TRUNC
        dup2(fd, 1);
        close(fd);
        System.Console.SetOut(managed);
        try { action(); }
        finally
        {
            System.Console.SetOut(saved);
            dup2(savedFd, 1);
            close(savedFd);
        }
        return managed + File.ReadAllText(file);
    }
}

/// <summary>Spawns bodies as the game does, and destroys them after each test.</summary>
[Collection("plugin")]
public abstract class GameTest : IDisposable
{
    readonly List<GameObject> spawned = new();
    protected static GameObject OmniPrefab => R2API.ContentManagement.AddedContent.bodies[0];

    protected CharacterBody Spawn(Vector3 at, TeamIndex team = TeamIndex.Player, GameObject prefab = null)
    {
        prefab ??= UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Commando/CommandoBody.prefab").WaitForCompletion();
        GameObject body = UnityEngine.Object.Instantiate(prefab, at, Quaternion.identity);
        body.GetComponent<TeamComponent>().teamIndex = team;
        spawned.Add(body);
        return body.GetComponent<CharacterBody>();
    }

    /// <summary>Omni-Man (at the origin by default), facing +z, after his first step.</summary>
    protected CharacterBody SpawnOmni(Vector3 at = default)
    {
        CharacterBody omni = Spawn(at, TeamIndex.Player, OmniPrefab);
        Host.Step();
        PluginFixture.Hits.Clear();
        return omni;
    }

    protected CharacterBody SpawnEnemy(Vector3 at, float health = 1000f)
    {
        CharacterBody enemy = Spawn(at, TeamIndex.Monster);
        Host.Step();
        enemy.healthComponent.health = health;
        return enemy;
    }

    /// <summary>Steps with the button held (pushed each step, as the player's input does), then lets go.</summary>
    protected static void Hold(ref InputBankTest.ButtonState button, int steps)
    {
        for (int i = 0; i < steps; i++)
        {
            button.PushState(true);
            Host.Step();
        }
        button.PushState(false);
    }

    public void Dispose()
    {
        foreach (GameObject g in spawned) UnityEngine.Object.Destroy(g);
        PluginFixture.Hits.Clear();
    }
}
