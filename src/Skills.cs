/*
 * Builds the survivor's skill loadout: a passive, one SkillDef for each of the four skill slots,
 * and a separate palette selector holding nine choices. Fill gives every SkillDef the same
 * defaults and registers its entity state, and Assign wraps the defs in a new SkillFamily and puts
 * it on the slot. PaletteDefs and PaletteSlot are filled during Setup, so until it has run they
 * are null and -1.
 */
using System;
using System.Linq;
using EntityStates;
using OmniManMod.States;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace OmniManMod;

internal static class Skills
{
    /// <summary>One SkillDef per palette, in order; created in <see cref="SetupPalette"/>.</summary>
    internal static SkillDef[] PaletteDefs;

    public static void Setup(GameObject body)
    {
        // The locator's primary, secondary, utility and special slots must already hold
        // GenericSkills, because Assign writes into them.
        var locator = body.GetComponent<SkillLocator>();

        locator.passiveSkill = new SkillLocator.PassiveSkill
        {
            enabled = true,
            skillNameToken = "OMNIMAN_PASSIVE_NAME",
            skillDescriptionToken = "OMNIMAN_PASSIVE_DESC",
            icon = Icons.Sprite(Icons.Portrait()),
        };

        // ---- primary: Viltrumite Combo -----------------------------------------
        var combo = ScriptableObject.CreateInstance<SteppedSkillDef>();
        // Three combo steps; the step counter resets if the skill is not used again within 0.6
        // seconds.
        combo.stepCount = 3;
        combo.stepGraceDuration = 0.6f;
        // A cooldown of 0 makes Fill set stockToConsume to 0, so the jab never uses up its single
        // stock.
        Fill(combo, "PRIMARY", typeof(Punch), "Weapon", 0f, InterruptPriority.Any, true);
        // These overrides only work because they come after Fill, which would otherwise set
        // cancelSprintingOnActivation from the combat flag.
        combo.cancelSprintingOnActivation = false;   // strafe-jab keeps you running
        combo.keywordTokens = ["KEYWORD_AGILE"];     // usable while sprinting
        combo.icon = Icons.Sprite(Icons.Slashes());
        Assign(locator.primary, combo);

        // ---- secondary: Supersonic Clap (4s CD) --------
        var clap = ScriptableObject.CreateInstance<SkillDef>();
        Fill(clap, "SECONDARY", typeof(SupersonicClap), "Weapon", 4f, InterruptPriority.Skill, true);
        clap.icon = Icons.Sprite(Icons.Fireball());
        Assign(locator.secondary, clap);

        // ---- utility: Hypersonic Flight (12s CD) ------------------------
        var flight = ScriptableObject.CreateInstance<SkillDef>();
        Fill(flight, "UTILITY", typeof(HypersonicFlight), "Body", 12f, InterruptPriority.Any, false);
        flight.cancelSprintingOnActivation = false;
        flight.icon = Icons.Sprite(Icons.Dash());
        Assign(locator.utility, flight);

        // The palette slot is added after the four slots are assigned, so the index it gets is
        // recorded only now.
        SetupPalette(body);

        // ---- special: Planetary Slam (10s CD) --------------------------------
        var slam = ScriptableObject.CreateInstance<SkillDef>();
        Fill(slam, "SPECIAL", typeof(PlanetarySlam), "Body", 10f,
            InterruptPriority.PrioritySkill, true);
        slam.icon = Icons.Sprite(Icons.Shockwave());
        Assign(locator.special, slam);
    }

    /// <summary>Skin-palette selector on its own generic slot.</summary>
    private static void SetupPalette(GameObject body)
    {
        var slot = body.AddComponent<GenericSkill>();
        slot.skillName = "OmniPalette";
        slot.hideInCharacterSelect = false;

        LanguageAPI.Add("OMNIMAN_PALETTE", "Palette");
        // Nine defs: index 0 is the default colours and 1 to 8 cover the Base outfit's eight
        // colours. PaletteMaterial reads Colours[i - 1] and returns null for 0 or for an index
        // past an outfit's list, such as 5 on a four-colour outfit.
        PaletteDefs = new SkillDef[9];
        for (var i = 0; i < PaletteDefs.Length; i++)
        {
            var def = ScriptableObject.CreateInstance<SkillDef>();
            def.skillName = $"OmniManPalette{i}";
            def.name = def.skillName;
            def.skillNameToken = $"OMNIMAN_PALETTE_{i}";
            def.skillDescriptionToken = "OMNIMAN_PALETTE_DESC";
            LanguageAPI.Add(def.skillNameToken, i == 0 ? "Default Colors" : $"Color Variant {i}");
            def.activationState = new SerializableEntityStateType(typeof(Idle));
            def.activationStateMachineName = "Body";
            def.baseRechargeInterval = 0f;
            // With a max stock of 0 it can never reach requiredStock 1, so choosing it only sets
            // the loadout and never fires Idle.
            def.baseMaxStock = 0;
            def.requiredStock = 1;
            // If the icon is not in the bundle, def.icon is left unset.
            if (OmniManPlugin.Bundle.LoadAsset<Texture2D>($"assets/omniman/palette/palette_{i}.png") is { } icon)
                def.icon = Sprite.Create(icon, new Rect(0, 0, icon.width, icon.height), new Vector2(0.5f, 0.5f));
            ContentAddition.AddSkillDef(def);
            PaletteDefs[i] = def;
        }
        LanguageAPI.Add("OMNIMAN_PALETTE_DESC",
            "Recolours the Default, Viltrumite, Coalition of Planets and Omni-Dad skins with Invincible VS's colour variants (Omni-Man has 8, the other outfits 4; missing ones keep the outfit's colours). The icon shows each outfit with it.");

        Assign(slot, PaletteDefs);
        // The index in GetComponents order is what PaletteSlot stores; it stays -1 if the slot
        // isn't found.
        PaletteSlot = Array.IndexOf(body.GetComponents<GenericSkill>(), slot);
    }

    /// <summary>Generic-skill index the palette selector landed on.</summary>
    internal static int PaletteSlot = -1;

    private static void Fill(SkillDef s, string slot, Type state, string machine,
        float cd, InterruptPriority prio, bool combat)
    {
        ContentAddition.AddEntityState(state, out _);
        s.skillName = $"OmniMan{slot}";
        s.name = s.skillName;
        s.skillNameToken = $"OMNIMAN_{slot}_NAME";
        s.skillDescriptionToken = $"OMNIMAN_{slot}_DESC";
        s.activationState = new SerializableEntityStateType(state);
        s.activationStateMachineName = machine;
        s.baseRechargeInterval = cd;
        s.baseMaxStock = 1;
        s.rechargeStock = 1;
        s.requiredStock = 1;
        // For example, a 4 s clap spends 1 stock and then recharges, while a 0 s skill spends
        // none.
        s.stockToConsume = cd > 0f ? 1 : 0;
        s.interruptPriority = prio;
        s.isCombatSkill = combat;    // combat skills cancel sprint on use
        s.cancelSprintingOnActivation = combat;
        s.canceledFromSprinting = false;
        // Stock is refilled whenever the def is assigned to a slot.
        s.fullRestockOnAssign = true;
        ContentAddition.AddSkillDef(s);
    }

    private static void Assign(GenericSkill slot, params SkillDef[] defs)
    {
        var family = ScriptableObject.CreateInstance<SkillFamily>();
        // The family is named after the first def, so defs must not be empty.
        family.name = defs[0].skillName + "Family";
        family.variants = defs.Select(def => new SkillFamily.Variant
        {
            skillDef = def,
            viewableNode = new(def.skillNameToken, false, null),
        }).ToArray();
        // The family is written into GenericSkill's non-public _skillFamily field by reflection;
        // if that field is missing, GetField returns null and SetValue throws.
        typeof(GenericSkill)
            .GetField("_skillFamily", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .SetValue(slot, family);
        ContentAddition.AddSkillFamily(family);
    }
}
