/*
 * Holds one randomizer item's name, type, granted Powers flags and progression flag, and answers
 * whether it grants a given power.
 */
namespace WelveRex.Source.Engine
{
    public class Item
    {
        public string Name;
        public ItemType Type;
        public Powers ProvidesPowers;
        public bool IsProgressional;

        public Item(string item_name, ItemType item_type, Powers powers, bool progression_state = false)
        {
            Name = item_name;
            Type = item_type;
            ProvidesPowers = powers;
            IsProgressional = progression_state;
        }

        public bool Provides(Powers power)
        {
            // Items granting None never match, even a query for None, which HasFlag alone would
            // accept.
            return (ProvidesPowers != Powers.None && ProvidesPowers.HasFlag(power));
        }
    }
}
