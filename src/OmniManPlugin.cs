/*
 * Registers the survivor when the plugin loads. Awake loads the asset bundle and portrait, then
 * fetches game effect prefabs and sound events into static fields that other code reads. It then
 * creates the body, skills and survivor in that order. The hooks it installs depend on the body
 * index, which is resolved only once the game's catalogs load, so each hook checks it first. A
 * hidden stacking buff marks the body for one second after each kill it lands, on the server.
 */
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using R2API;
using R2API.ContentManagement;
using RoR2;
using RoR2.SurvivorMannequins;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace OmniManMod
{
    /// <summary>
    /// The R2API prefab, language and content-management modules are declared as dependencies so
    /// BepInEx loads them before this plugin.
    /// </summary>
    [BepInDependency("com.bepis.r2api.prefab")]
    [BepInDependency("com.bepis.r2api.language")]
    [BepInDependency("com.bepis.r2api.content_management")]
    [BepInPlugin(GUID, "OmniManMod", "0.2.0")]
    public class OmniManPlugin : BaseUnityPlugin
    {
        public const string GUID = "local.omniman.survivor";
        internal static ManualLogSource Log;
        internal static AssetBundle Bundle;
        /// <summary>
        /// Stays None until RoR2Application.onLoad sets it, and remains None if the catalog has no
        /// body named OmniManBody.
        /// </summary>
        internal static BodyIndex BodyIdx = BodyIndex.None;
        internal static Texture2D Portrait;

        internal static GameObject PunchHitEffect;
        internal static GameObject ClapEffect;
        internal static GameObject BoomEffect;
        internal static GameObject BigSlamEffect;
        internal static GameObject ClapChargeVfx;
        internal static GameObject TakeoffDust;
        internal static BuffDef KillSignal;

        private void Awake()
        {
            Log = Logger;

            string dir = Path.GetDirectoryName(Info.Location);
            Bundle = AssetBundle.LoadFromFile(Path.Combine(dir, "omniman"));
            if (!Bundle)
            {
                Log.LogError("omniman asset bundle not found next to OmniManMod.dll");
                // Returning here skips all later registration, so without the bundle no body,
                // survivor, hooks or buff are created.
                return;
            }
            string pngPath = Path.Combine(dir, "portrait.png");
            if (File.Exists(pngPath))
            {
                // The 2 by 2 size is only a placeholder; LoadImage resizes the texture to the
                // PNG's own dimensions.
                Portrait = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                ImageConversion.LoadImage(Portrait, File.ReadAllBytes(pngPath));
            }
            else
            {
                Portrait = Icons.Portrait();
            }
            PunchHitEffect = LoadGame("RoR2/Base/Loader/OmniImpactVFXLoader.prefab");
            ClapEffect = LoadGame("RoR2/Base/Treebot/TreebotShockwaveEffect.prefab");
            States.Snd.PunchHit = SoundDef("Play_loader_m1_impact");
            States.Snd.HeavyHit = SoundDef("Play_captain_m1_hit");
            States.Snd.RamHit = SoundDef("Play_bison_charge_attack_collide");
            BoomEffect = LoadGame("RoR2/Base/FallBoots/BootShockwave.prefab");
            BigSlamEffect = LoadGame("RoR2/Base/Brother/BrotherSlamImpact.prefab");
            ClapChargeVfx = LoadGame("RoR2/Base/Golem/GolemClapCharge.prefab");
            TakeoffDust = LoadGame("RoR2/Base/Common/VFX/GenericLargeFootstepDust.prefab");
            WinAudio.Init(Path.Combine(dir, "audio"));
            Tokens.Add();
            GameObject body = BodySetup.CreateBody();
            Skills.Setup(body);
            BodySetup.CreateSurvivor(body);

            RoR2Application.onLoad += () =>
            {
                // Body indices are assigned when the body catalog is built, after Awake, so the
                // lookup waits for onLoad.
                BodyIdx = BodyCatalog.FindBodyIndex("OmniManBody");
            };

            Passive.Hook();

            // Selected skin palette carried onto the lobby mannequin.
            FieldInfo loadoutField = typeof(SurvivorMannequinSlotController)
                .GetField("currentLoadout", BindingFlags.Instance | BindingFlags.NonPublic);
            FieldInfo mannequinField = typeof(SurvivorMannequinSlotController)
                .GetField("mannequinInstanceTransform", BindingFlags.Instance | BindingFlags.NonPublic);
            On.RoR2.SurvivorMannequins.SurvivorMannequinSlotController.ApplyLoadoutToMannequinInstance += (orig, self) =>
            {
                orig(self);
                Transform mannequin = mannequinField.GetValue(self) as Transform;
                Loadout loadout = loadoutField.GetValue(self) as Loadout;
                if (!mannequin || loadout == null
                        || BodyIdx == BodyIndex.None || Skills.PaletteSlot < 0)
                {
                    return;
                }
                PaletteApplier applier = mannequin.GetComponentInChildren<PaletteApplier>();
                if (applier)
                {
                    // The variant index chosen in the palette skill slot is passed straight to the
                    // applier as an int.
                    applier.Set((int)loadout.bodyLoadoutManager.GetSkillVariant(BodyIdx, Skills.PaletteSlot));
                }
            };

            KillSignal = ScriptableObject.CreateInstance<BuffDef>();
            KillSignal.name = "OmniManKillSignal";
            KillSignal.canStack = true;
            KillSignal.isHidden = true;
            KillSignal.buffColor = Color.white;
            ContentAddition.AddBuffDef(KillSignal);

            GlobalEventManager.onCharacterDeathGlobal += killedReport =>
            {
                CharacterBody killer = killedReport.attackerBody;
                if (killer && killer.bodyIndex == BodyIdx && NetworkServer.active)
                {
                    // Only the server adds the buff; because it can stack, each kill adds its own
                    // stack, which expires after 1 second.
                    killer.AddTimedBuff(KillSignal, 1f);
                }
            };

            // Reports whether the armor backing field was found, since Passive's armour bonus is
            // skipped when it is null.
            Log.LogInfo($"Omni-Man registered (armor field resolved: {Passive.ArmorField != null})");
        }

        private static NetworkSoundEventDef SoundDef(string evt)
        {
            NetworkSoundEventDef def = ScriptableObject.CreateInstance<NetworkSoundEventDef>();
            def.eventName = evt;
            // Each asset is named nse plus its event, for example nsePlay_loader_m1_impact.
            def.name = "nse" + evt;
            ContentAddition.AddNetworkSoundEventDef(def);
            return def;
        }

        internal static GameObject LoadGame(string key)
        {
            // WaitForCompletion blocks Awake until the addressable asset has loaded, so the caller
            // gets a ready prefab.
            return Addressables.LoadAssetAsync<GameObject>(key).WaitForCompletion();
        }
    }
}
