/*
 * Registers the survivor's display strings with R2API's LanguageAPI. These cover the name,
 * subtitle, select-screen description and two outro lines, plus a name and description for the
 * passive and each of the four skills. The text uses the game's rich-text style tags for colour.
 * Its numbers are only descriptive, so changing a skill's values needs a matching edit here.
 */
using R2API;

namespace OmniManMod
{
    internal static class Tokens
    {
        /// <summary>
        /// Matches the start of every key registered below, though those keys are written out in
        /// full rather than built from it.
        /// </summary>
        public const string Prefix = "OMNIMAN_";

        public static void Add()
        {
            LanguageAPI.Add("OMNIMAN_NAME", "Omni-Man");
            LanguageAPI.Add("OMNIMAN_SUBTITLE", "Viltrumite");
            // All the notes sit inside one colour tag, and each starts a new paragraph after two
            // line breaks.
            LanguageAPI.Add("OMNIMAN_DESCRIPTION",
                "Omni-Man is a Viltrumite: overwhelming strength, durability and flight." +
                "<color=#CCD3E0>\n\n< ! > Smart Atoms make him tougher the more hurt he is." +
                "\n\n< ! > Viltrumite Combo keeps working while sprinting; the third hit pierces and bleeds." +
                "\n\n< ! > Supersonic Clap swats flying enemies out of the sky." +
                "\n\n< ! > Hypersonic Flight is a toggle: Jump climbs, Sprint descends, press Utility again to land." +
                "\n\n< ! > Planetary Slam hits harder the faster you are.</color>");
            LanguageAPI.Add("OMNIMAN_OUTRO", "..and so he left, to report to the Empire.");
            LanguageAPI.Add("OMNIMAN_OUTRO_FAIL", "..and so he fell, his strength not enough.");

            LanguageAPI.Add("OMNIMAN_PASSIVE_NAME", "Smart Atoms");
            // The armour and halving figures mirror Passive, which adds 10 armour per SmartAtoms
            // bracket and halves damage-over-time hits and attacker-less armour-bypassing hits.
            LanguageAPI.Add("OMNIMAN_PASSIVE_DESC",
                "Gain <style=cIsHealing>+10 armor</style> for every 10% of missing health (up to +90). " +
                "Immune to fall damage. Take <style=cIsUtility>50% less</style> damage from burns, damage over time and the void fog.");

            LanguageAPI.Add("OMNIMAN_PRIMARY_NAME", "Viltrumite Combo");
            // Style names such as cIsDamage and cIsUtility select the game's highlight colours for
            // the enclosed words.
            LanguageAPI.Add("OMNIMAN_PRIMARY_DESC",
                "<style=cIsUtility>Agile</style>. Strike in a 3-hit combo for " +
                "<style=cIsDamage>250%</style>, <style=cIsDamage>250%</style> and <style=cIsDamage>400% damage</style>. The final thrust pierces in a line and inflicts <style=cIsDamage>Bleed</style>.");

            LanguageAPI.Add("OMNIMAN_SECONDARY_NAME", "Supersonic Clap");
            LanguageAPI.Add("OMNIMAN_SECONDARY_DESC",
                "<style=cIsDamage>Stunning</style>. Clap a concussive blast in front of you for <style=cIsDamage>450% damage</style>, knocking enemies back, even in the air.");

            LanguageAPI.Add("OMNIMAN_UTILITY_NAME", "Hypersonic Flight");
            LanguageAPI.Add("OMNIMAN_UTILITY_DESC",
                "Toggle <style=cIsUtility>flight</style> for up to <style=cIsUtility>10s</style> at " +
                "<style=cIsUtility>+150% movement speed</style>. <style=cIsUtility>Jump</style> ascends, " +
                "<style=cIsUtility>Sprint</style> descends. Enemies you fly through take <style=cIsDamage>300% damage</style> and are knocked away. " +
                "Using another skill ends the flight with your momentum. Cooldown starts when you land.");

            LanguageAPI.Add("OMNIMAN_SPECIAL_NAME", "Planetary Slam");
            LanguageAPI.Add("OMNIMAN_SPECIAL_DESC",
                "<style=cIsDamage>Stunning</style>. Rocket toward the crosshair and crater the impact point for " +
                "<style=cIsDamage>800% damage</style>, plus more the faster you move. Launches enemies; bosses at the centre are <style=cIsDamage>Pulverized</style>.");
        }
    }
}
