/*
 * Tests the Omni Man body after the plugin loads: stats, model hierarchy, hurt and hit boxes,
 * attached components, item anchors and skins. Load-time results come from the fixture's captured
 * log, and spawned bodies are inspected through their ModelLocator. The private anchor-to-bone
 * mapping is reached by reflection so each name can be checked alone.
 */
using System.Linq;
using System.Reflection;
using RoR2;
using UnityEngine;
using Xunit;

namespace OmniManMod.Tests;

public class BodyTests(PluginFixture fixture) : GameTest
{
    [Fact]
    public void ASpawnedBodyIsWholeAndLive()
    {
        CharacterBody omni = SpawnOmni();
        Assert.Equal((180f, 30f, 8f), (omni.healthComponent.health, omni.armor, omni.moveSpeed));
        Assert.True(omni.bodyFlags.HasFlag(CharacterBody.BodyFlags.IgnoreFallDamage));
        ModelLocator locator = omni.GetComponent<ModelLocator>();
        Transform model = locator.modelTransform;
        Assert.Equal("mdlOmniMan", model.name);
        // The model hangs directly under the model base, with no mdlCommando beside it, inside the
        // spawned body.
        Assert.Same(locator.modelBaseTransform, model.parent);
        Assert.Null(locator.modelBaseTransform.Find("mdlCommando"));
        Assert.True(Under(model, omni.transform));

        HurtBoxGroup group = model.GetComponent<HurtBoxGroup>();
        Assert.Same(omni.healthComponent, group.mainHurtBox.healthComponent);
        // Exactly one hurt box may be the bullseye.
        Assert.Single(omni.GetComponentsInChildren<HurtBox>(), h => h.isBullseye);
        // Groups are compared in component order, Melee before Thrust, and each group's first box
        // must sit inside the model.
        Assert.Equal(["Melee", "Thrust"], model.GetComponents<HitBoxGroup>().Select(g => g.groupName));
        Assert.True(model.GetComponents<HitBoxGroup>().All(g => Under(g.hitBoxes[0].transform, model)));
        Assert.NotNull(model.GetComponent<FootstepHandler>());
        Assert.NotNull(omni.GetComponent<States.OmniFeet>());
        Assert.NotNull(omni.GetComponent<States.SmartAtoms>());
        Assert.Same(omni, model.GetComponent<CharacterModel>().body);
        Assert.True(model.GetComponent<CharacterModel>().baseRendererInfos.All(r => Under(r.renderer.transform, model)));
        Assert.True(model.GetComponent<PaletteApplier>().enabled);
    }

    [Fact]
    public void ItemAnchorsSitOnTheBonesOmniBoneNamesScaledByTheHeadHeights()
    {
        Assert.Contains("[OmniMan] item anchors (height ratio 1.30): Base->mdlOmniMan Pelvis->pelvis Stomach->spine_02 Chest->spine_04 "
            + "Neck->neck_01 Head->head UpperArmL->upperarm_l UpperArmR->upperarm_r LowerArmL->lowerarm_l LowerArmR->lowerarm_r "
            + "HandL->hand_l HandR->hand_r MuzzleLeft->hand_l MuzzleRight->hand_r ThighL->thigh_l ThighR->thigh_r CalfL->calf_l "
            + "CalfR->calf_r FootL->foot_l FootR->foot_r", fixture.LoadLog);
        ChildLocator anchors = SpawnOmni().GetComponent<ModelLocator>().modelTransform.GetComponent<ChildLocator>();
        Transform head = anchors.FindChild("Head");
        Assert.Equal("head", head.parent.name);
        // The Head anchor sits on the head bone, scaled by the 1.30 ratio to three decimals, at
        // the bone's exact position.
        Assert.Equal(1.30f, head.lossyScale.x, 3);
        Assert.Equal(head.parent.position, head.position);
    }

    /// <summary>
    /// Passing true includes inactive transforms, and the root counts as under itself.
    /// </summary>
    static bool Under(Transform t, Transform root) => root.GetComponentsInChildren<Transform>(true).Contains(t);

    /// <summary>
    /// OmniBone is private and static, so it is invoked by reflection with a null target.
    /// </summary>
    static string OmniBone(string anchor)
        => (string)typeof(BodySetup).GetMethod("OmniBone", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, [anchor]);

    /// <summary>
    /// Names without a bone of their own map to a nearby one, such as GunRight to hand_r or Jetpack
    /// to spine_04, while Root maps to none.
    /// </summary>
    [Theory]
    [InlineData("HandL", "hand_l")]
    [InlineData("GunRight", "hand_r")]
    [InlineData("HandR", "hand_r")]
    [InlineData("ForearmUpperR", "lowerarm_r")]
    [InlineData("UpperArmL", "upperarm_l")]
    [InlineData("ShinR", "calf_r")]
    [InlineData("Stomach", "spine_02")]
    [InlineData("Root", null)]
    [InlineData("Jetpack", "spine_04")]
    public void OmniBoneMapsAnchorNamesToBones(string anchor, string bone) => Assert.Equal(bone, OmniBone(anchor));

    /// <summary>
    /// The outfit is the part before a double underscore; a name without one belongs to Base.
    /// </summary>
    [Theory]
    [InlineData("COP__Body", "COP")]
    [InlineData("eyes_mouth", "Base")]
    public void OutfitIsTheRendererNamePrefix(string renderer, string outfit) => Assert.Equal(outfit, BodySetup.Outfit(renderer));

    [Fact]
    public void ApplyingASkinShowsOnlyItsOutfitWithItsMaterials()
    {
        Assert.Contains("[OmniMan] skins: 11", fixture.LoadLog);
        Transform model = SpawnOmni().GetComponent<ModelLocator>().modelTransform;
        ModelSkinController skins = model.GetComponent<ModelSkinController>();
        skins.ApplySkin(1);
        // Only renderers on active objects are listed here, so skin 1 leaves just the Viltrumite
        // body, with its own material.
        Assert.Equal(["Viltrumite__Body"], model.GetComponentsInChildren<SkinnedMeshRenderer>().Select(r => r.name));
        Assert.Equal("assets/omniman/skins/viltrumite_default/matviltrumite__body.mat", model.Find("Viltrumite__Body").GetComponent<Renderer>().sharedMaterial.name);
        skins.ApplySkin(0);
        // Skin 0 brings back the three base renderers, each with a material named like itself.
        Assert.Equal(["Body", "eyes_mouth", "Hair"], model.GetComponentsInChildren<SkinnedMeshRenderer>().Select(r => r.name));
        Assert.Equal(["Body", "eyes_mouth", "Hair"], model.GetComponentsInChildren<SkinnedMeshRenderer>().Select(r => r.sharedMaterial.name));

        // A separate display instance applies skin 2 and is destroyed afterwards.
        GameObject display = Object.Instantiate(R2API.ContentManagement.AddedContent.survivors[0].displayPrefab);
        display.GetComponent<ModelSkinController>().ApplySkin(2);
        Assert.Equal(["COP__Body"], display.GetComponentsInChildren<SkinnedMeshRenderer>().Select(r => r.name));
        Object.Destroy(display);
    }
}
