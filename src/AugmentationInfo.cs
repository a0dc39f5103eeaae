/*
 * Gives names and help lines for augmentations, all fixed in code, with nothing kept between
 * calls. byID maps each character property id that counts an augmentation to the name its list row
 * shows. getHelpText takes such a row name, not an id, so a caller joins the two tables through
 * the name strings.
 */
using System;
using System.Collections.Generic;

namespace SelveRio
{
    /// <summary>
    /// The augmentations by the character property that counts them, under the names the
    /// augmentation list shows, and a short help line for each row of that list.
    /// </summary>
    public static class AugmentationInfo
    {
        /// <summary>
        /// Builds a new dictionary on every call, so a caller may change or keep the result without
        /// touching anyone else's copy.
        /// </summary>
        public static Dictionary<int, String> byID()
        {
            // Add, unlike the indexer, throws ArgumentException on a repeated key, so giving two
            // names the same id fails on the first call instead of silently keeping the later
            // name.
            Dictionary<int, String> augs = new Dictionary<int, String>();
            augs.Add(218, "Innate Strength");
            augs.Add(219, "Innate Endurance");
            augs.Add(220, "Innate Coordination");
            augs.Add(221, "Innate Quickness");
            augs.Add(222, "Innate Focus");
            augs.Add(223, "Innate Self");
            augs.Add(224, "Specialize Salvaging");
            augs.Add(225, "Specialize Item Tinkering");
            augs.Add(226, "Specialize Armor Tinkering");
            augs.Add(227, "Specialize Magic Item Tinkering");
            augs.Add(228, "Specialize Weapon Tinkering");
            augs.Add(229, "Extra pack slot");
            augs.Add(230, "+20% burden capacity");
            augs.Add(231, "-5 items dropped on death");
            augs.Add(232, "Spells not lost on death");
            augs.Add(233, "25% negation of critical hits");
            augs.Add(234, "+5% experience bonus");
            augs.Add(235, "+25% salvage material");
            augs.Add(236, "+5% chance of imbue");
            augs.Add(237, "+100% bonus to regen");
            augs.Add(238, "+20% spell duration");
            augs.Add(240, "Slashing Resistance");
            augs.Add(241, "Piercing Resistance");
            augs.Add(242, "Bludgeoning Resistance");
            augs.Add(243, "Acid Resistance");
            augs.Add(244, "Fire Resistance");
            augs.Add(245, "Cold Resistance");
            augs.Add(246, "Lightning Resistance");
            augs.Add(293, "Specialize Gearcraft");
            augs.Add(294, "Infused Creature Magic");
            augs.Add(295, "Infused Item Magic");
            augs.Add(296, "Infused Life Magic");
            augs.Add(297, "Infused War Magic");
            augs.Add(298, "+1% Critical Hits");
            augs.Add(299, "+3 Critical Damage rating");
            augs.Add(300, "+10 Melee Skills");
            augs.Add(301, "+10 Missile Skills");
            augs.Add(302, "+10 Magic Skills");
            augs.Add(309, "+3 Damage rating");
            augs.Add(310, "+3 Damage reduction");
            augs.Add(326, "+5 ALL Skills");
            augs.Add(327, "Nether Resistance");
            augs.Add(328, "Infused Void Magic");
            return augs;
        }

        /// <summary>
        /// Null for a name that has no help line.
        /// </summary>
        public static String getHelpText(String name)
        {
            // The match is exact and case-sensitive: "+5% Experience Bonus" gets null, while "+5%
            // experience bonus" gets its line.
            switch (name)
            {
                case "+20% spell duration": return "Each purchase makes your spells last a fifth longer.";
                case "-5 items dropped on death": return "Each purchase lets you keep five more items when you die.";
                case "Spells not lost on death": return "Your active spells stay on you when you die.";
                case "+5% experience bonus": return "Adds five percent to the experience you earn.";
                case "+100% bonus to regen": return "Doubles how fast health, stamina and mana come back.";
                // No byID value is "Resistances", so this line serves only a row with that exact
                // name. Asking with a single resistance name such as "Fire Resistance" gets null.
                case "Resistances": return "Each purchase raises your resistance to one damage type; two may be bought in all.";
                case "25% negation of critical hits": return "A quarter of the critical hits against you land as normal hits.";
                case "+3 Damage rating": return "Adds 3 to your damage rating.";
                case "+1% Critical Hits": return "Raises your chance of a critical hit by one percent.";
                case "+3 Critical Damage rating": return "Adds 3 to your critical damage rating.";
                case "+3 Damage reduction": return "Adds 3 to your damage reduction rating.";
                case "+25% salvage material": return "Each purchase brings a quarter more material when you salvage.";
                case "+5% chance of imbue": return "Raises your chance to succeed at imbuing by five percent.";
                case "Specialize Armor Tinkering": return "Makes Armor Tinkering a specialized skill without spending credits.";
                case "Specialize Item Tinkering": return "Makes Item Tinkering a specialized skill without spending credits.";
                case "Specialize Magic Item Tinkering": return "Makes Magic Item Tinkering a specialized skill without spending credits.";
                case "Specialize Weapon Tinkering": return "Makes Weapon Tinkering a specialized skill without spending credits.";
                case "Specialize Salvaging": return "Makes Salvaging a specialized skill without spending credits.";
                case "+10 Melee Skills": return "Adds 10 to all your melee weapon skills.";
                case "+10 Magic Skills": return "Adds 10 to all your magic skills.";
                case "+10 Missile Skills": return "Adds 10 to all your missile weapon skills.";
                case "+5 ALL Skills": return "Adds 5 to every skill you have.";
                case "+20% burden capacity": return "Each purchase lets you carry a fifth more before you are slowed.";
                case "Infused Creature Magic": return "Creature Magic spells no longer use up their components.";
                case "Infused Item Magic": return "Item Magic spells no longer use up their components.";
                case "Infused Life Magic": return "Life Magic spells no longer use up their components.";
                case "Infused Void Magic": return "Void Magic spells no longer use up their components.";
                case "Infused War Magic": return "War Magic spells no longer use up their components.";
                // Names from byID with no case here also get null, for example the Innate ones,
                // "Extra pack slot", "Specialize Gearcraft" and "Nether Resistance".
                default: return null;
            }
        }
    }
}
