/*
 * Checks what the plugin registers on load, and how loading reacts to a missing bundle or to
 * entries removed from it. The first two tests read content the shared fixture already loaded.
 * They index from the start of each AddedContent list, so they rely on the fixture's load coming
 * before any copy's. The other tests start fresh copies from temporary folders through
 * PluginFixture.StartCopy and read their logs. Since the collection shares one fixture and
 * parallel runs are off, counts taken before a copy starts can be compared with counts after it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using R2API;
using R2API.ContentManagement;
using RoR2;
using StbImageWriteSharp;
using UnityEngine;
using Xunit;

namespace OmniManMod.Tests;

/// <summary>
/// Joining the plugin collection gives these tests the one shared fixture, so the plugin assembly
/// is loaded once for the whole collection.
/// </summary>
[Collection("plugin")]
public class LoadTests(PluginFixture fixture)
{
    [Fact]
    public void AwakeRegistersTheSurvivorAndOnLoadResolvesItsIndex()
    {
        // The log line was printed by the plugin's startup when the fixture loaded the assembly.
        Assert.Contains("Omni-Man registered (armor field resolved: True)", fixture.LoadLog);
        Assert.Equal("OmniManBody", AddedContent.bodies[0].name);
        Assert.Equal("OmniMan", AddedContent.survivors[0].name);
        Assert.Same(AddedContent.bodies[0], AddedContent.survivors[0].bodyPrefab);
        Assert.Equal("OmniManDisplay", AddedContent.survivors[0].displayPrefab.name);
        Assert.Equal(["Punch", "SupersonicClap", "HypersonicFlight", "PlanetarySlam"], AddedContent.entityStates.Take(4).Select(t => t.Name));
        // The first 13 skill defs split into 4 skills and 9 palette variants, told apart by the
        // OmniManPalette prefix (4 + 9 = 13).
        Assert.Equal(4, AddedContent.skillDefs.Take(13).Count(d => !d.skillName.StartsWith("OmniManPalette")));
        Assert.Equal(9, AddedContent.skillDefs.Take(13).Count(d => d.skillName.StartsWith("OmniManPalette")));
        // The palette family sits fourth, between utility and special, in the order the families
        // were added.
        Assert.Equal(["OmniManPRIMARYFamily", "OmniManSECONDARYFamily", "OmniManUTILITYFamily", "OmniManPalette0Family", "OmniManSPECIALFamily"],
            AddedContent.skillFamilies.Take(5).Select(f => f.name));
        Assert.Equal("OmniManKillSignal", AddedContent.buffDefs[0].name);
        Assert.Equal(3, AddedContent.soundDefs.Take(3).Count(d => d.name.StartsWith("nsePlay_")));
        Assert.Equal("Omni-Man", LanguageAPI.tokens["OMNIMAN_NAME"]);
        Assert.Equal("Coalition of Planets", LanguageAPI.tokens["OMNIMAN_SKIN_COP_DEFAULT"]);
        Assert.Equal("Color Variant 3", LanguageAPI.tokens["OMNIMAN_PALETTE_3"]);
        // BodyIdx must match the catalog lookup after RoR2Application.onLoad, which the fixture
        // invokes after loading, and must not be None.
        Assert.Equal(BodyCatalog.FindBodyIndex("OmniManBody"), OmniManPlugin.BodyIdx);
        Assert.NotEqual(BodyIndex.None, OmniManPlugin.BodyIdx);
        // The fixture's portrait is 128 by 128, while the last test shows a portrait.png beside
        // the dll keeping its own size.
        Assert.Equal((128, 128), (OmniManPlugin.Portrait.width, OmniManPlugin.Portrait.height));
    }

    [Fact]
    public void SkillIconsAreTheGeneratedOnesForTheirSkills()
    {
        SkillLocator skills = AddedContent.bodies[0].GetComponent<SkillLocator>();
        // Pixel arrays are compared rather than texture references, so this holds whether or not
        // Icons hands back the same texture objects.
        Assert.Equal(Icons.Slashes().GetPixels(), skills.primary.skillFamily.variants[0].skillDef.icon.texture.GetPixels());
        Assert.Equal(Icons.Fireball().GetPixels(), skills.secondary.skillFamily.variants[0].skillDef.icon.texture.GetPixels());
        Assert.Equal(Icons.Dash().GetPixels(), skills.utility.skillFamily.variants[0].skillDef.icon.texture.GetPixels());
        Assert.Equal(Icons.Shockwave().GetPixels(), skills.special.skillFamily.variants[0].skillDef.icon.texture.GetPixels());
    }

    /// <summary>
    /// Makes a fresh temp folder for StartCopy. With no arguments it stays empty, so no bundle is
    /// found. Otherwise it holds a copy of the shipped omniman bundle with every line equal to an
    /// argument removed.
    /// </summary>
    static string Folder(params string[] bundleLinesLeftOut)
    {
        string dir = Directory.CreateTempSubdirectory("omniman").FullName;
        if (bundleLinesLeftOut.Length == 0) return dir;
        File.WriteAllLines(Path.Combine(dir, "omniman"), File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "omniman"))
            .Where(l => !bundleLinesLeftOut.Contains(l)));
        return dir;
    }

    [Fact]
    public void WithoutTheBundleNothingIsRegistered()
    {
        // Counts are taken first so the assert can show the failed copy appended nothing to the
        // shared AddedContent lists.
        int bodies = AddedContent.bodies.Count, skills = AddedContent.skillDefs.Count;
        var (_, log) = PluginFixture.StartCopy(Folder());
        Assert.Contains("omniman asset bundle not found next to OmniManMod.dll", log);
        // Not even the substring appears, so no registration message of any kind was printed.
        Assert.DoesNotContain("registered", log);
        Assert.Equal((bodies, skills), (AddedContent.bodies.Count, AddedContent.skillDefs.Count));
    }

    [Fact]
    public void APortraitBesideTheDllIsUsedAtItsOwnSizeAndAMissingSkinIconDropsThatSkin()
    {
        // Removing the cop_default icon line leaves that skin without an icon in the copied
        // bundle.
        string dir = Folder("assets/omniman/skins/cop_default/icon.png");
        using (FileStream png = File.Create(Path.Combine(dir, "portrait.png")))
            new ImageWriter().WritePng(new byte[64 * 48 * 4], 64, 48, ColorComponents.RedGreenBlueAlpha, png);
        var (plugin, log) = PluginFixture.StartCopy(dir);
        // The copy lives in its own load context, so its static Portrait is read by reflection
        // from that assembly; OmniManPlugin here refers to the fixture's copy.
        var portrait = (Texture2D)plugin.GetType("OmniManMod.OmniManPlugin").GetField("Portrait", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        Assert.Equal((64, 48), (portrait.width, portrait.height));
        Assert.Contains("[OmniMan] skin COP_Default missing from bundle", log);
        // With COP_Default dropped, the copy logs a skin count of 10.
        Assert.Contains("[OmniMan] skins: 10", log);
    }
}
