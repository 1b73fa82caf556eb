/*
 * Checks how the palette skill slot picks body materials on the lobby mannequin, on a spawned
 * body, and through BodySetup's static rules. Palette variant 0 leaves the model's own material.
 * Other variants, combined with the current skin's outfit, resolve to a bundle material named by
 * its asset path under assets/omniman/skins. The mannequin test drives
 * SurvivorMannequinSlotController with hand-built loadouts. The in-game test sets the palette
 * GenericSkill directly and reapplies skins through ModelSkinController.
 */
using System.Linq;
using R2API.ContentManagement;
using RoR2;
using RoR2.SurvivorMannequins;
using UnityEngine;
using Xunit;

namespace OmniManMod.Tests;

public class PaletteTests : GameTest
{
    /// <summary>
    /// Returns the material name on the named child renderer. Bundle materials carry their asset
    /// path as name, while the model's own material has a short name.
    /// </summary>
    static string Material(Transform model, string renderer) => model.Find(renderer).GetComponent<Renderer>().sharedMaterial.name;

    [Fact]
    public void TheLobbyMannequinWearsTheLoadoutsPalette()
    {
        // A slot with no survivor set gets a loadout first, so the test fails if the plugin's
        // mannequin handling throws when no survivor is present.
        var empty = new GameObject("EmptySlot").AddComponent<SurvivorMannequinSlotController>();
        empty.SetLoadout(new Loadout());
        Object.Destroy(empty.gameObject);

        var slot = new GameObject("Slot").AddComponent<SurvivorMannequinSlotController>();
        slot.currentSurvivorDef = AddedContent.survivors[0];
        var loadout = new Loadout();
        // On the default skin, variant 3 resolves to the base_navy body material.
        loadout.bodyLoadoutManager.SetSkillVariant(OmniManPlugin.BodyIdx, Skills.PaletteSlot, 3);
        slot.SetLoadout(loadout);
        Transform mannequin = slot.GetComponentInChildren<ModelSkinController>().transform;
        Assert.Equal("assets/omniman/skins/base_navy/matbody.mat", Material(mannequin, "Body"));

        // Switching back to variant 0 and reapplying restores the model's own material named Body.
        loadout.bodyLoadoutManager.SetSkillVariant(OmniManPlugin.BodyIdx, Skills.PaletteSlot, 0);
        slot.ApplyLoadoutToMannequinInstance();
        Assert.Equal("Body", Material(mannequin, "Body"));

        // With skin 1 set, variant 6 resolves to the viltrumite_default material on the
        // Viltrumite__Body renderer.
        loadout.bodyLoadoutManager.SetSkinIndex(OmniManPlugin.BodyIdx, 1);
        loadout.bodyLoadoutManager.SetSkillVariant(OmniManPlugin.BodyIdx, Skills.PaletteSlot, 6);
        slot.ApplyLoadoutToMannequinInstance();
        Assert.Equal("assets/omniman/skins/viltrumite_default/matviltrumite__body.mat", Material(mannequin, "Viltrumite__Body"));
        Object.Destroy(slot.gameObject);
    }

    [Fact]
    public void InGameThePaletteFollowsTheSlotAndEachSkinChange()
    {
        CharacterBody omni = SpawnOmni();
        // The palette GenericSkill is picked by its position among the body's GenericSkills, the
        // same index as Skills.PaletteSlot. One step lets the change reach the model.
        omni.GetComponents<GenericSkill>()[Skills.PaletteSlot].skillDef = Skills.PaletteDefs[2];
        Host.Step();
        Transform model = omni.GetComponent<ModelLocator>().modelTransform;
        Assert.Equal("assets/omniman/skins/base_black/matbody.mat", Material(model, "Body"));

        ModelSkinController skins = model.GetComponent<ModelSkinController>();
        // Reapplying skins keeps the palette choice: skin 2 gets the cop_alt2 material, and skin
        // 4, a Base outfit, returns to base_black.
        skins.ApplySkin(2);
        Assert.Equal("assets/omniman/skins/cop_alt2/matcop__body.mat", Material(model, "COP__Body"));
        skins.ApplySkin(4);
        Assert.Equal("assets/omniman/skins/base_black/matbody.mat", Material(model, "Body"));
    }

    [Fact]
    public void PaletteMaterialAndSkinOutfitRules()
    {
        // Variant 0 gives null, as does variant 5 for Viltrumite and the Cape outfit paired with
        // renderer Body.
        Assert.Null(BodySetup.PaletteMaterial("Base", 0, "Body"));
        Assert.Null(BodySetup.PaletteMaterial("Viltrumite", 5, "Viltrumite__Body"));
        Assert.Null(BodySetup.PaletteMaterial("Cape", 1, "Body"));
        Assert.Equal("assets/omniman/skins/pedestrian_alt4/matpedestrian__body.mat", BodySetup.PaletteMaterial("Pedestrian", 4, "Pedestrian__Body").name);
        // SkinOutfit gives names for indices 0, 3, 4 and 10, and null for 11 and -1.
        Assert.Equal(["Base", "Pedestrian", "Base", "Viltrumite", null, null], new[] { 0, 3, 4, 10, 11, -1 }.Select(BodySetup.SkinOutfit));
    }
}
