/*
 * Models one item location for a randomizer: its area, name, the item found there in the
 * unmodified game, and alternative sets of Powers that make it reachable at each difficulty tier.
 * The constructors store the sets and also turn each set into a list of power-name strings.
 * CanPlace picks a tier, and the tiers build on each other: masochist logic first tries advanced
 * logic, which first tries default logic. A location passes a tier when the current powers include
 * every flag of at least one of that tier's sets.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace WelveRex.Source.Engine
{
    public class Location
    {
        public string Area;
        public string Name;
        public string VanillaItemName;

        /// <summary>
        /// Each array holds alternatives, so one satisfied entry is enough; an entry may combine
        /// several powers that are all needed together.
        /// </summary>
        public Powers[] RequiredPowers;
        public Powers[] RequiredPowersAdvanced;
        public Powers[] RequiredPowersMasochist;
        public Powers[] RequiredPowersHallucination;
        /// <summary>
        /// Each inner list names the powers of one entry from the matching Powers array, in the
        /// same order.
        /// </summary>
        public List<List<string>> RequiredPowersString;
        public List<List<string>> RequiredPowersStringAdvanced;
        public List<List<string>> RequiredPowersStringMasochist;
        public List<List<string>> RequiredPowersStringHallucination;
        public int LocationId;

        /// <summary>
        /// The three-tier overload leaves the hallucination arrays unassigned; every array passed
        /// in must be non-null or the loops below throw.
        /// </summary>
        public Location(string area_name, string location_name, string item_name, Powers[] required_powers, Powers[] required_powers2, Powers[] required_powers3, int location_id)
        {
            this.Area = area_name;
            this.Name = location_name;
            this.VanillaItemName = item_name;
            this.RequiredPowers = required_powers;
            this.RequiredPowersAdvanced = required_powers2;
            this.RequiredPowersMasochist = required_powers3;
            this.RequiredPowersString = new List<List<string>>();
            foreach (var power in this.RequiredPowers)
            {
                // Removing spaces and splitting on commas turns a combined value's text such as
                // "A, B" into the list ["A", "B"].
                this.RequiredPowersString.Add(new List<string>(power.ToString().Replace(" ", "").Split(new[] { ',' })));
            }
            this.RequiredPowersStringAdvanced = new List<List<string>>();
            foreach (var power in this.RequiredPowersAdvanced)
            {
                this.RequiredPowersStringAdvanced.Add(new List<string>(power.ToString().Replace(" ", "").Split(new[] { ',' })));
            }
            this.RequiredPowersStringMasochist = new List<List<string>>();
            foreach (var power in this.RequiredPowersMasochist)
            {
                this.RequiredPowersStringMasochist.Add(new List<string>(power.ToString().Replace(" ", "").Split(new[] { ',' })));
            }
            this.LocationId = location_id;
        }

        /// <summary>
        /// Same as the three-tier overload, with a fourth set of alternatives and its string form
        /// also built.
        /// </summary>
        public Location(string area_name, string location_name, string item_name, Powers[] required_powers, Powers[] required_powers2, Powers[] required_powers3, Powers[] required_powers4, int location_id)
        {
            this.Area = area_name;
            this.Name = location_name;
            this.VanillaItemName = item_name;
            this.RequiredPowers = required_powers;
            this.RequiredPowersAdvanced = required_powers2;
            this.RequiredPowersMasochist = required_powers3;
            this.RequiredPowersHallucination = required_powers4;
            this.RequiredPowersString = new List<List<string>>();
            foreach (var power in this.RequiredPowers)
            {
                this.RequiredPowersString.Add(new List<string>(power.ToString().Replace(" ", "").Split(new[] { ',' })));
            }
            this.RequiredPowersStringAdvanced = new List<List<string>>();
            foreach (var power in this.RequiredPowersAdvanced)
            {
                this.RequiredPowersStringAdvanced.Add(new List<string>(power.ToString().Replace(" ", "").Split(new[] { ',' })));
            }
            this.RequiredPowersStringMasochist = new List<List<string>>();
            foreach (var power in this.RequiredPowersMasochist)
            {
                this.RequiredPowersStringMasochist.Add(new List<string>(power.ToString().Replace(" ", "").Split(new[] { ',' })));
            }
            this.RequiredPowersStringHallucination = new List<List<string>>();
            foreach (var power in this.RequiredPowersHallucination)
            {
                this.RequiredPowersStringHallucination.Add(new List<string>(power.ToString().Replace(" ", "").Split(new[] { ',' })));
            }
            this.LocationId = location_id;
        }

        /// <summary>
        /// Any difficulty other than ADVANCED or MASOCHIST uses only the default requirements.
        /// </summary>
        public bool CanPlace(Powers current_powers, RandomizerDifficultySetting progression_difficulty)
        {
            if (progression_difficulty == RandomizerDifficultySetting.ADVANCED)
            {
                return AdvancedLogic(current_powers);
            }
            else if (progression_difficulty == RandomizerDifficultySetting.MASOCHIST)
            {
                return MasochistLogic(current_powers);
            }
            else { return DefaultLogic(current_powers);}
        }

        public bool DefaultLogic(Powers current_powers)
        {
            var can_place = IsPlaceable(current_powers, this.RequiredPowers);
            return can_place;
        }

        public bool AdvancedLogic(Powers current_powers)
        {
            var can_place = DefaultLogic(current_powers);
            // Own sets are tried only when the easier tier failed, so advanced never rejects what
            // default accepts; an empty array adds no extra ways to pass.
            if (this.RequiredPowersAdvanced.Length > 0 && !can_place)
            {
                can_place = IsPlaceable(current_powers, this.RequiredPowersAdvanced);
            }
            return can_place;
        }

        public bool MasochistLogic(Powers current_powers)
        {
            // Reusing AdvancedLogic makes the masochist tier accept anything default or advanced
            // accepts.
            var can_place = AdvancedLogic(current_powers);
            if (this.RequiredPowersMasochist.Length > 0 && !can_place)
            {
                can_place = IsPlaceable(current_powers, this.RequiredPowersMasochist);
            }
            return can_place;
        }

        /// <summary>
        /// Returns on the first satisfied entry; an empty array returns false, so a location with
        /// no entries is never placeable under that tier.
        /// </summary>
        public bool IsPlaceable(Powers current_powers, Powers[] required_powers)
        {
           foreach (var set in required_powers)
            {
                // HasFlag is true only when all bits of the entry are set in current_powers, so an
                // entry of value zero is always satisfied.
                if (current_powers.HasFlag(set))
                {
                    return true;
                }
            }
           return false;
        }
    }
}
