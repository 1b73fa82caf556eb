// Does the mod loader's part and no more: loads OmniManMod.dll from this folder, adds each plugin
// class to a new GameObject (its Awake runs at once), raises the game's "loading done", and prints
// what the plugin registered.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using R2API;
using R2API.ContentManagement;
using RoR2;
using Console = System.Console;
using UnityEngine;

Assembly plugin = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "OmniManMod.dll"));
foreach (Type type in plugin.GetTypes().Where(t => t.GetCustomAttribute<BepInPlugin>() != null))
    new GameObject(type.Name).AddComponent(type);
RoR2Application.onLoad?.Invoke();

foreach (SurvivorDef survivor in AddedContent.survivors)
    Console.WriteLine($"survivor: {survivor.name} (display {survivor.displayPrefab.name})");
foreach (GameObject body in AddedContent.bodies)
    Console.WriteLine($"body: {body.name}, index {BodyCatalog.FindBodyIndex(body.name)}");
Console.WriteLine("skill defs: " + string.Join(", ", AddedContent.skillDefs.Select(s => s.skillName)));
Console.WriteLine("skill families: " + string.Join(", ", AddedContent.skillFamilies.Select(f => f.name)));
Console.WriteLine("entity states: " + string.Join(", ", AddedContent.entityStates.Select(t => t.Name)));
Console.WriteLine("buffs: " + string.Join(", ", AddedContent.buffDefs.Select(b => b.name)));
Console.WriteLine("sound defs: " + string.Join(", ", AddedContent.soundDefs.Select(s => s.eventName)));
foreach (SurvivorDef survivor in AddedContent.survivors)
    Console.WriteLine("skins: " + string.Join(", ", survivor.displayPrefab.GetComponent<ModelSkinController>().skins.Select(s => s.name)));
Console.WriteLine($"tokens: {LanguageAPI.tokens.Count}");
