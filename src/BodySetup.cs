using System;
using System.Linq;
using System.Reflection;
using OmniManMod.States;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace OmniManMod;

internal static class BodySetup
{
    public static GameObject CreateBody()
    {
        var commandoBody = OmniManPlugin.LoadGame("RoR2/Base/Commando/CommandoBody.prefab");

        var body = PrefabAPI.InstantiateClone(commandoBody, "OmniManBody");
        var cb = body.GetComponent<CharacterBody>();
        cb.baseNameToken = "OMNIMAN_NAME";
        cb.subtitleNameToken = "OMNIMAN_SUBTITLE";
        cb.bodyColor = new Color(0.86f, 0.2f, 0.18f);
        cb.baseMaxHealth = 180f;
        cb.levelMaxHealth = 54f;
        cb.baseDamage = 14f;
        cb.levelDamage = 2.8f;
        cb.baseArmor = 30f;
        cb.baseRegen = 2.5f;
        cb.levelRegen = 0.5f;
        cb.baseMoveSpeed = 8f;
        body.GetComponent<CharacterMotor>().mass = 300f;
        cb.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
        cb.portraitIcon = OmniManPlugin.Portrait;

        // unarmed 3D model under Base
        var modelLocator = body.GetComponent<ModelLocator>();
        var commandoModel = commandoBody.GetComponent<ModelLocator>().modelTransform;
        // The new model must sit where the commando model sat; the fallback covers bodies without
        // a model base.
        var parent = modelLocator.modelBaseTransform ? modelLocator.modelBaseTransform : modelLocator.modelTransform.parent;
        // Destroyed immediately rather than at frame end because the clone is a prefab being built
        // now and the old model would otherwise stay in it.
        UnityEngine.Object.DestroyImmediate(modelLocator.modelTransform.gameObject);

        var model = UnityEngine.Object.Instantiate(OmniManPlugin.Bundle.LoadAsset<GameObject>(ModelPath), parent);
        model.name = "mdlOmniMan";
        model.transform.localPosition = Vector3.zero;
        model.transform.localRotation = Quaternion.identity;
        // ModelLocator must point at the new model before SetupModel and the item rules look it
        // up.
        modelLocator.modelTransform = model.transform;

        // re-aim the stock commando item anchors onto the Omni-Man skeleton, so item
        // holograms stay on the model instead of floating in the middle of it
        BorrowCommandoRig(model.transform, commandoModel);

        SetupModel(model, cb);

        // item displays: borrow the commando bone map wholesale
        model.GetComponent<CharacterModel>().itemDisplayRuleSet =
            commandoModel.GetComponent<CharacterModel>().itemDisplayRuleSet;

        // footstep splats and sounds, copied from the commando's own setup
        var cmdFeet = commandoModel.GetComponent<FootstepHandler>();
        var footsteps = model.AddComponent<FootstepHandler>();
        footsteps.baseFootstepString = "Play_player_footstep";
        footsteps.enableFootstepDust = true;
        // If the commando has no handler, footsteps still play but without dust.
        footsteps.footstepDustPrefab = cmdFeet ? cmdFeet.footstepDustPrefab : null;

        body.AddComponent<States.OmniFeet>();

        // main hurtbox, also the body's bullseye
        var mainHurtbox = new GameObject("MainHurtbox");
        mainHurtbox.transform.SetParent(model.transform, false);
        mainHurtbox.layer = LayerIndex.entityPrecise.intVal;
        var hbCollider = mainHurtbox.AddComponent<CapsuleCollider>();
        hbCollider.center = new Vector3(0f, 0.97f, 0f);
        hbCollider.radius = 0.45f;
        hbCollider.height = 1.95f;
        var mainHb = mainHurtbox.AddComponent<HurtBox>();
        var group = model.AddComponent<HurtBoxGroup>();
        mainHb.healthComponent = body.GetComponent<HealthComponent>();
        // The single hurtbox is the bullseye, so bullseyeCount stays 1 and indexInGroup 0.
        mainHb.isBullseye = true;
        mainHb.hurtBoxGroup = group;
        mainHb.indexInGroup = 0;
        group.hurtBoxes = [mainHb];
        group.mainHurtBox = mainHb;
        group.bullseyeCount = 1;

        // Smart Atoms
        body.AddComponent<SmartAtoms>();

        ContentAddition.AddBody(body);
        return body;
    }

    private static void BorrowCommandoRig(Transform omni, Transform commando)
    {
        var srcLoc = commando.GetComponent<ChildLocator>();
        // The pairs array is private on ChildLocator, so it is read and later written through
        // reflection; if the field is renamed, GetValue fails here.
        var field = typeof(ChildLocator).GetField("transformPairs",
            BindingFlags.NonPublic | BindingFlags.Instance);
        var pairs = (ChildLocator.NameTransformPair[])field.GetValue(srcLoc);

        // Bone lookup by exact name; with repeated names only the first transform found is kept,
        // so OmniBone must return names as they appear in the rig.
        var bones = omni.GetComponentsInChildren<Transform>(true)
                        .GroupBy(t => t.name).ToDictionary(g => g.Key, g => g.First()); // duplicate names keep the first

        // scale = how much bigger the omni skeleton is at a body part's own height -
        // the stock item transforms were tuned to commando proportions and come out
        // comically tiny on this much taller model
        var cmdHead = srcLoc.FindChild("Head");
        // Ratio of head height above the model root, Omni-Man over commando, used to scale every
        // anchor; the 0.01 floor avoids dividing by zero, and 1.2 is used when either skeleton has
        // no head.
        float heightRatio = cmdHead && bones.TryGetValue("head", out var omHead)
            ? omni.InverseTransformPoint(omHead.position).y
              / Mathf.Max(0.01f, commando.InverseTransformPoint(cmdHead.position).y)
            : 1.2f;

        var newPairs = new System.Collections.Generic.List<ChildLocator.NameTransformPair>();
        var report = new System.Text.StringBuilder();
        foreach (var p in pairs)
        {
            // Commando entries without a transform are dropped, so the new locator may hold fewer
            // names than the commando's.
            if (!p.transform) continue;
            var bone = OmniBone(p.name);
            // With no mapped bone, or a bone name the rig lacks, the anchor hangs off the model
            // root.
            var parent = bone != null && bones.TryGetValue(bone, out var t) ? t : omni;

            var anchor = new GameObject("anchor_" + p.name).transform;
            anchor.SetParent(parent, false);
            anchor.localPosition = Vector3.zero;
            // Keeps the commando anchor's rotation relative to its own root, re-expressed relative
            // to the Omni-Man root.
            anchor.rotation = omni.rotation * (Quaternion.Inverse(commando.rotation) * p.transform.rotation);
            // World scale of the commando anchor relative to its root, carried over and grown by
            // the height ratio.
            float scale = omni.lossyScale.x * (p.transform.lossyScale.x / commando.lossyScale.x) * heightRatio;
            // Divides out the parent bone's world scale so the anchor ends up at the intended
            // world scale; the 1e-5 floor guards a zero-scaled bone. Example: target 1.5 under a
            // bone of world scale 0.01 gives local scale 150.
            anchor.localScale = Vector3.one * (scale / Mathf.Max(1e-5f, parent.lossyScale.x));

            newPairs.Add(new ChildLocator.NameTransformPair { name = p.name, transform = anchor });
            report.Append(p.name).Append("->").Append(parent.name).Append(' ');
        }

        // ChildLocator was built when the model was instantiated - re-init it in place
        var destLoc = omni.GetComponent<ChildLocator>();
        if (!destLoc) destLoc = omni.gameObject.AddComponent<ChildLocator>();
        // Replaces the whole pairs array, so anchors the model prefab defined itself are no longer
        // findable by name.
        field.SetValue(destLoc, newPairs.ToArray());

        OmniManPlugin.Log.LogInfo($"[OmniMan] item anchors (height ratio {heightRatio:F2}): {report}");
    }

    /// <summary>Which omni-Man bone a commando ChildLocator anchor hangs off.</summary>
    private static string OmniBone(string n)
    {
        var l = n.ToLowerInvariant();
        // Anything ending in "r" or containing "right" counts as right, so a name like "Chest" has
        // no r ending and gets "_l", while "Calf_R" lowercases to "calf_r" and gets "_r".
        var side = l.EndsWith("r") || l.Contains("right") ? "_r" : "_l";
        // Null makes the anchor attach to the model root.
        if (l == "base" || l == "root") return null;        // the anchor's own base
        // Order matters: "hand" is tested before arm checks so "HandR" does not fall through to
        // the fallback, and lowerarm before upperarm.
        if (l.Contains("head")) return "head";
        if (l.Contains("hand") || l.Contains("gun") || l.Contains("muzzle")) return "hand" + side;
        if (l.Contains("lowerarm") || l.Contains("forearm")) return "lowerarm" + side;
        if (l.Contains("upperarm") || l.Contains("shoulder")) return "upperarm" + side;
        if (l.Contains("thigh")) return "thigh" + side;
        if (l.Contains("calf") || l.Contains("shin")) return "calf" + side;
        if (l.Contains("foot") || l.Contains("toe")) return "foot" + side;
        if (l.Contains("stomach")) return "spine_02";
        if (l.Contains("pelvis") || l.Contains("hip")) return "pelvis";
        if (l.Contains("neck")) return "neck_01";
        // Anything unmatched lands on the upper spine.
        return "spine_04";                                  // chest/jetpack/backpack
    }

    private const string ModelPath = "assets/omniman/mdlomniman.prefab";
    private static SkinDef[] skins;

    /// <summary>Renderer-name prefix -> outfit: "COP__Body" belongs to the COP outfit.</summary>
    internal static string Outfit(string rendererName)
        => rendererName.Contains("__") ? rendererName[..rendererName.IndexOf("__")] : "Base";

    /// <summary>Materials, icon sprite and the skin list, shared by the body and the SurvivorDef display.</summary>
    private static SkinDef[] BuildSkins(GameObject model, CharacterModel.RendererInfo[] infos)
    {
        var list = new System.Collections.Generic.List<SkinDef>();
        SkinDef Make(string outfit, string dir, string name, Texture2D icon)
        {
            // localised name per skin - otherwise everything reads as the default body
            var token = "OMNIMAN_SKIN_" + (dir ?? "DEFAULT").ToUpperInvariant();
            LanguageAPI.Add(token, name);
            var p = ScriptableObject.CreateInstance<SkinDefParams>();
            p.rendererInfos = infos.Select(ri =>
            {
                // The default skin loads no materials and keeps each renderer's original material;
                // a skin missing a material for some renderer also keeps the original for that
                // one.
                var m = dir == null ? null
                    : OmniManPlugin.Bundle.LoadAsset<Material>($"assets/omniman/skins/{dir.ToLowerInvariant()}/mat{ri.renderer.name.ToLowerInvariant()}.mat");
                if (m) ri.defaultMaterial = m;
                return ri;
            }).ToArray();
            // each skin shows only its own outfit's renderers
            p.gameObjectActivations = infos.Select(ri => new SkinDefParams.GameObjectActivation
            {
                gameObject = ri.renderer.gameObject,
                shouldActivate = Outfit(ri.renderer.name) == outfit,
            }).ToArray();
            p.meshReplacements = [];
            p.projectileGhostReplacements = [];
            p.minionSkinReplacements = [];
            p.lightReplacements = [];
            var sd = ScriptableObject.CreateInstance<SkinDef>();
            sd.name = "skinOmniMan" + (dir ?? "Default");
            sd.nameToken = token;
            sd.rootObject = model;
            sd.skinDefParams = p;
            sd.baseSkins = [];
            sd.icon = Sprite.Create(icon, new Rect(0, 0, icon.width, icon.height), new Vector2(0.5f, 0.5f));
            return sd;
        }

        Texture2D Png(string dir) => OmniManPlugin.Bundle.LoadAsset<Texture2D>($"assets/omniman/skins/{dir.ToLowerInvariant()}/icon.png");

        // the default skin, then every other outfit in its default colours
        list.Add(Make("Base", null, "Default", OmniManPlugin.Portrait));   // the unmaterialled set
        foreach (var (outfit, name, colours) in Outfits)
        {
            if (outfit == "Base") continue;
            var dir = outfit + "_Default";
            // A missing icon skips the whole skin, which shifts every later skin index.
            if (Png(dir) is { } icon) list.Add(Make(outfit, dir, name, icon));
            else OmniManPlugin.Log.LogWarning($"[OmniMan] skin {dir} missing from bundle");
        }

        // extra named skins: their own icon, materials and outfit
        foreach (var (outfit, dir, name) in Specials)
        {
            if (Png(dir) is { } icon) list.Add(Make(outfit, dir, name, icon));
            else OmniManPlugin.Log.LogWarning($"[OmniMan] skin {dir} missing from bundle");
        }
        OmniManPlugin.Log.LogInfo($"[OmniMan] skins: {list.Count}");
        return list.ToArray();
    }

    /// <summary>Palette material for one renderer in the outfit's index-th colour variant (null if that palette doesn't recolour it - it keeps the outfit's own colours).</summary>
    internal static Material PaletteMaterial(string outfit, int palette, string rendererName)
    {
        var outfitDef = Outfits.FirstOrDefault(x => x.Outfit == outfit);
        // Palette 0 means no recolour; indices past the outfit's colour count also return null, so
        // Viltrumite palettes 5-8 keep outfit colours.
        if (palette <= 0 || outfitDef.Colours == null || palette > outfitDef.Colours.Length) return null;
        // Palette 1 maps to the first colour, e.g. Base palette 3 loads "base_navy".
        var dir = $"{outfit}_{outfitDef.Colours[palette - 1]}".ToLowerInvariant();
        return OmniManPlugin.Bundle.LoadAsset<Material>($"assets/omniman/skins/{dir}/mat{rendererName.ToLowerInvariant()}.mat");
    }

    /// <summary>Which outfit a ModelSkinController skin index belongs to (same order as <see cref="BuildSkins"/>).</summary>
    internal static string SkinOutfit(int skinIndex)
        => skinIndex < 0 || skinIndex >= Outfits.Length + Specials.Length ? null
            : skinIndex < Outfits.Length ? Outfits[skinIndex].Outfit : Specials[skinIndex - Outfits.Length].Outfit;

    internal static SkinDef Skin(int i) => skins != null && i >= 0 && i < skins.Length ? skins[i] : null;

    internal static void SetupModel(GameObject model, CharacterBody cb)
    {
        var renderers = model.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        var cm = model.AddComponent<CharacterModel>();
        cm.body = cb;
        cm.autoPopulateLightInfos = true;
        cm.baseRendererInfos = renderers.Select(r => new CharacterModel.RendererInfo
        {
            renderer = r,
            defaultMaterial = r.sharedMaterial,
            defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
            ignoreOverlays = r.name.Contains("eyes_mouth") || r.name.Contains("Hair"),
        }).ToArray();

        // outfit parts are toggled by SkinDefs, nothing else
        foreach (var r in renderers)
            r.gameObject.SetActive(Outfit(r.name) == "Base");

        // SkinDefs are built once and shared by the body and the display
        if (skins == null)
            skins = BuildSkins(model, cm.baseRendererInfos);

        model.AddComponent<PaletteApplier>();

        var animator = model.GetComponent<Animator>();
        if (!animator) animator = model.AddComponent<Animator>();
        // Always animating keeps the pose updated when off screen, which the bone-parented anchors
        // rely on.
        animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        animator.applyRootMotion = false;
        animator.runtimeAnimatorController = OmniManPlugin.Bundle.LoadAsset<RuntimeAnimatorController>("animOmniMan");
        OmniManPlugin.Log.LogInfo($"[OmniMan] SetupModel {model.name} rends={renderers.Length} ctrl={(animator.runtimeAnimatorController ? "ok" : "NULL")} avatar={(animator.avatar ? "ok" : "NULL")}");

        var ms = model.AddComponent<ModelSkinController>();
        ms.skins = skins;
        // the skin controller gets the animator's controller and avatar directly
        ms._animatorController = animator.runtimeAnimatorController;
        ms._avatar = animator.avatar;
        ms.DelayLoadingAnimatorUntilMaterialsHaveCompleted = false;

        // melee hitbox that follows the model
        if (!model.GetComponents<HitBoxGroup>().Any(g => g.groupName == "Melee"))
        {
            var hitbox = new GameObject("MeleeHitbox");
            hitbox.transform.SetParent(model.transform, false);
            hitbox.transform.localPosition = new Vector3(0f, 1.1f, 1.4f);
            hitbox.transform.localScale = new Vector3(2.8f, 2.6f, 3f);
            var group = model.AddComponent<HitBoxGroup>();
            group.groupName = "Melee";
            group.hitBoxes = [hitbox.AddComponent<HitBox>()];
        }

        // longer thrust hitbox, registered independently of the Melee group above
        if (!model.GetComponents<HitBoxGroup>().Any(g => g.groupName == "Thrust"))
        {
            var hitbox = new GameObject("ThrustHitbox");
            hitbox.transform.SetParent(model.transform, false);
            // Pushed 3.5 forward with depth 7, so the box reaches from about the chest out to 7 in
            // front.
            hitbox.transform.localPosition = new Vector3(0f, 1.2f, 3.5f);   // the punch arm
            hitbox.transform.localScale = new Vector3(1.8f, 1.8f, 7f);
            var group = model.AddComponent<HitBoxGroup>();
            group.groupName = "Thrust";
            group.hitBoxes = [hitbox.AddComponent<HitBox>()];
        }
    }

    /// <summary>The character-select display model and its <see cref="SurvivorDef"/>.</summary>
    public static void CreateSurvivor(GameObject body)
    {
        var display = PrefabAPI.InstantiateClone(OmniManPlugin.Bundle.LoadAsset<GameObject>(ModelPath), "OmniManDisplay", false);
        // A null body is allowed here; skins already exist from the body call so they are shared.
        SetupModel(display, null);    // same model setup as the body, without a CharacterBody

        var def = ScriptableObject.CreateInstance<SurvivorDef>();
        def.bodyPrefab = body;
        def.displayPrefab = display;
        def.displayNameToken = "OMNIMAN_NAME";
        def.descriptionToken = "OMNIMAN_DESCRIPTION";
        def.outroFlavorToken = "OMNIMAN_OUTRO";
        def.mainEndingEscapeFailureFlavorToken = "OMNIMAN_OUTRO_FAIL";
        def.primaryColor = new Color(0.86f, 0.2f, 0.18f);
        def.desiredSortPosition = 101f;
        def.name = "OmniMan";
        ContentAddition.AddSurvivorDef(def);
    }

    /// <summary>Skin outfits and their Invincible VS colour variants, in <see cref="BuildSkins"/> / <see cref="SkinOutfit"/> order.</summary>
    private static readonly (string Outfit, string Name, string[] Colours)[] Outfits =
    [
        ("Base", "Omni-Man", ["Classic", "Black", "Navy", "Magenta", "Sky", "Halloween", "Crimson", "Gold"]),
        ("Viltrumite", "Viltrumite", ["Alt1", "Alt2", "Alt3", "Alt4"]),
        ("COP", "Coalition of Planets", ["Alt1", "Alt2", "Alt3", "Alt4"]),
        ("Pedestrian", "Omni-Dad", ["Alt1", "Alt2", "Alt3", "Alt4"]),
    ];

    /// <summary>Extra named skins: own texture dir per skin, any outfit's geometry.</summary>
    private static readonly (string Outfit, string Dir, string Name)[] Specials =
    [
        ("Base", "Base_Cosmic1", "Cosmic"),
        ("Base", "Base_Cosmic2", "Cosmic II"),
        ("Base", "Base_Rift1", "Rift"),
        ("Base", "Base_Rift2", "Rift II"),
        ("Base", "Base_Distortion1", "Distortion"),
        ("Base", "Base_Distortion2", "Distortion II"),
        ("Viltrumite", "Viltrumite_Distortion", "Viltrumite Distortion"),
    ];
}
