/*
 * Keeps the model's renderers painted with the selected palette's materials. FixedUpdate turns the
 * skill def in the palette slot into a palette index. Set re-applies only when that index changes.
 * The skin controller's applied event re-applies after each skin change, so the new skin's
 * materials get replaced again.
 */
using RoR2;
using UnityEngine;

namespace OmniManMod
{
    // Keeps the swatch palette applied. Re-applied on every skin change and whenever the
    // selection in the palette skill slot changes.
    public class PaletteApplier : MonoBehaviour
    {
        int palette;
        ModelSkinController msc;
        CharacterModel cm;

        void Awake()
        {
            cm = GetComponent<CharacterModel>();
            msc = GetComponent<ModelSkinController>();
            // The event argument is ignored; Apply reads the current skin index itself.
            if (msc) msc.onSkinApplied += _ => Apply();
        }

        public void Set(int p)
        {
            // Returns early on an unchanged index, so the per-tick poll does not repaint every
            // tick.
            if (p == palette) return;
            palette = p;
            Apply();
        }

        void FixedUpdate()
        {
            CharacterBody body = cm && cm.body ? cm.body : null;
            if (!body || Skills.PaletteSlot < 0) return;
            GenericSkill[] all = body.GetComponents<GenericSkill>();
            if (Skills.PaletteSlot >= all.Length) return;
            // IndexOf gives -1 when the slot's skill def is not in PaletteDefs, and Math.Max turns
            // that into palette 0.
            Set(System.Math.Max(0, System.Array.IndexOf(Skills.PaletteDefs, all[Skills.PaletteSlot].skillDef)));
        }

        void Apply()
        {
            if (!cm || !msc) return;
            int idx = msc.currentSkinIndex;
            string outfit = BodySetup.SkinOutfit(idx);
            SkinDef skin = BodySetup.Skin(idx);
            if (outfit == null || !skin) return;

            CharacterModel.RendererInfo[] infos = cm.baseRendererInfos;
            CharacterModel.RendererInfo[] backing = skin.skinDefParams.rendererInfos;
            for (int i = 0; i < infos.Length; i++)
            {
                Renderer r = infos[i].renderer;
                // Only renderers whose name maps to the current skin's outfit are repainted.
                if (!r || BodySetup.Outfit(r.name) != outfit) continue;
                Material pm = BodySetup.PaletteMaterial(outfit, palette, r.name);
                // With no palette material, this falls back to the skin's own material at the same
                // renderer index, if the skin has that many entries.
                if (!pm && i < backing.Length) pm = backing[i].defaultMaterial;
                if (pm)
                {
                    infos[i].defaultMaterial = pm;
                    r.sharedMaterial = pm;
                }
            }
            // The edits went into the struct elements of infos, and that array is stored back on
            // the model here.
            cm.baseRendererInfos = infos;
        }
    }
}
