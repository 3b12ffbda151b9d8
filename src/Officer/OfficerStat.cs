/*
 * Builds one officer's profile from four JSON blocks: localized texts keyed by officer type, unit
 * and command cards, a battle perk, and passive benefits. The constructor does all the work in a
 * fixed order: type first, then cards, then the perk, then passives. The perk is registered in the
 * shared OfficerManager.OfficerBattlePerks collection under the officer's type. An implicit bool
 * conversion lets callers test an instance for null directly in an if.
 */
using CharacterModule;
using CommandModule;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace Officer
{
    public class OfficerStat
    {
        /// <summary>
        /// Filled from cardsData; each card slot lands in at most one of these two lists.
        /// </summary>
        internal List<CommandManager.CommandTypes> SpecificCommands = new List<CommandManager.CommandTypes>();
        internal List<CharacterManager.SquadTypes> SpecificUnits = new List<CharacterManager.SquadTypes>();
        /// <summary>
        /// Holds only passives whose IsValid is true after construction.
        /// </summary>
        internal List<PassiveBenefitData> PassiveBenefits = new List<PassiveBenefitData>();

        internal OfficerType Type { get; private set; }
        internal string Name { get; private set; }
        internal string Description { get; private set; }
        internal string Title { get; private set; }
        internal string PerkDescription { get; private set; }

        public OfficerStat(JSONObject baseData, JSONObject cardsData, JSONObject passivesData, JSONObject battlePerksData)
        {
            // Type must be read first, because all four localization keys and the perk
            // registration are keyed on it; for a type X the keys are "Cards/X",
            // "Cards/X_DESCRIPTION", "Cards/X_TITLE" and "Cards/X_PERK".
            Type = baseData.GetEnum<OfficerType>("officer_type", OfficerType.NONE);
            Name = I2.Loc.ScriptLocalization.Get("Cards/" + Type.ToString());
            Description = I2.Loc.ScriptLocalization.Get("Cards/" + Type.ToString() + "_DESCRIPTION");
            Title = I2.Loc.ScriptLocalization.Get("Cards/" + Type.ToString() + "_TITLE");
            PerkDescription = I2.Loc.ScriptLocalization.Get("Cards/" + Type.ToString() + "_PERK");

            
            // Slots are read as card_0 up to card_(Count-1), so the keys must be numbered
            // contiguously from zero for every card to be seen.
            for (var i = 0; i < cardsData.Count; i++)
            {
                
                var cardString = string.Format("card_{0}", i);
                // A slot is first tried as a squad type, and only when that gives NONE is the same
                // key tried as a command type; if both give NONE the slot is dropped.
                var cardUnitType = cardsData.GetEnum<CharacterManager.SquadTypes>(cardString, CharacterManager.SquadTypes.NONE);
                if(cardUnitType != CharacterManager.SquadTypes.NONE)
                {
                    SpecificUnits.Add(cardUnitType);
                    continue;
                }
                else
                {
                    var cardCommandType = cardsData.GetEnum<CommandManager.CommandTypes>(cardString, CommandManager.CommandTypes.NONE);
                    if(cardCommandType != CommandManager.CommandTypes.NONE)
                    {
                        SpecificCommands.Add(cardCommandType);
                    }
                }
            }

            // Starting from the default perk means any field that no entry sets keeps its default
            // value.
            var officerBattlePerk = OfficerHelperTools.GetDefaultBattlePerk();
            
            if(battlePerksData != null && battlePerksData.Count > 0)
            {
                // Entries are applied in order, each using the current values as fallbacks, so a
                // later entry overrides only the fields it names; if entry 0 sets
                // infantry_damage_increase to 0.1 and entry 1 sets it to 0.2, the result is 0.2.
                for (var i = 0; i < battlePerksData.Count; i++)
                {
                    var commandString = battlePerksData[i];
                    if (commandString == null)
                        continue;

                    SetOfficerBattlePerkFromJSON(ref officerBattlePerk, commandString);
                }
            }

            // Registration happens even without perk data, so every constructed type gets an entry
            // holding at least the defaults.
            OfficerManager.OfficerBattlePerks.Add(Type, officerBattlePerk);
            
            // Unlike battlePerksData, passivesData has no null check before this line, so it must
            // be non-null.
            if (passivesData.Count == 0)
                return;

            for (var i = 0; i < passivesData.Count; i++)
            {
                var gainDataString = string.Format("passive_{0}", i);
                var gainData = passivesData.GetField(gainDataString);
                // A missing slot here, or a missing part below, stops reading all later passives,
                // whereas an invalid benefit only skips its own slot.
                if (gainData == null)
                    return;

                var gains = gainData.GetField("gains");
                var triggers = gainData.GetField("triggers");
                var trigerDetails = gainData.GetField("triggers_details");

                if (gains == null || triggers == null || trigerDetails == null)
                    return;

                var passiveBenefitData = new PassiveBenefitData(gains, triggers, trigerDetails);
                if (passiveBenefitData.IsValid)
                {
                    PassiveBenefits.Add(passiveBenefitData);
                }
                else
                {
                    passiveBenefitData = null;
                    continue;
                }
            }
        }
        
        /// <summary>
        /// Each field reads its key with the field's current value as the fallback, so keys absent
        /// from data leave that field unchanged.
        /// </summary>
        void SetOfficerBattlePerkFromJSON(ref OfficerBattlePerk officerBattlePerk, JSONObject data)
        {
            officerBattlePerk.InfantryDamageInrcease = data.GetFloat("infantry_damage_increase", officerBattlePerk.InfantryDamageInrcease);
            officerBattlePerk.VehicleDamageIncrease = data.GetFloat("vehicle_damage_increase", officerBattlePerk.VehicleDamageIncrease);
            officerBattlePerk.BuildingDamageIncrease = data.GetFloat("building_damage_increase", officerBattlePerk.BuildingDamageIncrease);

            officerBattlePerk.InfantryHealthIncrease = data.GetFloat("infantry_health_increase", officerBattlePerk.InfantryHealthIncrease);
            officerBattlePerk.VehicleHealthIncrease = data.GetFloat("vehicle_health_increase", officerBattlePerk.VehicleHealthIncrease);
            officerBattlePerk.BuildingHealthIncrease = data.GetFloat("building_health_increase", officerBattlePerk.BuildingHealthIncrease);

            officerBattlePerk.InfantryConditionDamage = data.GetFloat("infantry_condition_damage", officerBattlePerk.InfantryConditionDamage);
            officerBattlePerk.VehicleConditionDamage = data.GetFloat("vehicle_condition_damage", officerBattlePerk.VehicleConditionDamage);
            officerBattlePerk.BuildingConditionDamage = data.GetFloat("building_condition_damage", officerBattlePerk.BuildingConditionDamage);
            officerBattlePerk.ConditionDamageInterval = data.GetFloat("condition_damage_interval", officerBattlePerk.ConditionDamageInterval);
        }

        /// <summary>
        /// Turns a type name such as HEAVY_GUNNER into "Heavy Gunner": the first letter or digit is
        /// uppercased and later characters are lowercased. A character after an underscore is
        /// uppercased again, and the underscore becomes a space.
        /// </summary>
        string GetNameFromType()
        {
            if (Type == OfficerType.NONE)
                return string.Empty;

            var convertString = Type.ToString().ToCharArray();
            bool firstLetter = false;
            int start = 0;
            for (int i = 0; i < convertString.Length; i++)
            {
                if(!firstLetter && char.IsLetterOrDigit(convertString[i]))
                {
                    start = i;
                    firstLetter = true;
                }
                if (!firstLetter)
                    continue;

                if (convertString[i] != ' ' && convertString[i] != '_')
                {
                    if (i > start)
                        convertString[i] = char.ToLower(convertString[i]);
                    else
                        convertString[i] = char.ToUpper(convertString[i]);
                }

                if (i != 0 && convertString[i - 1] == '_')
                {
                    convertString[i] = char.ToUpper(convertString[i]);
                    convertString[i - 1] = ' ';
                }
            }

            return new string(convertString);
        }

        /// <summary>
        /// Lets an instance be used as a condition: true when non-null.
        /// </summary>
        public static implicit operator bool(OfficerStat officerStat)
        {
            return officerStat != null;
        }
    }
}
