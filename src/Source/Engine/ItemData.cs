/*
 * Defines three fixed item catalogues, EasyItems, NormalItems and HardItems, each a list of 125
 * Item entries built from a name string, an ItemType, a Powers value and a boolean. The private
 * static Powers fields at the top are reusable flag combinations built with bitwise OR. The lists
 * read those fields while they are being initialised, so C# static initialisation order, which
 * runs top to bottom, is what gives each combination its full value when a list reads it. The
 * three lists open with the same 39 weapon, tool and upgrade names in the same order, and differ
 * in which Powers bits those entries carry and in how many node, fragment and note entries follow.
 */
using System.Collections.Generic;

namespace WelveRex.Source.Engine
{
    /// <summary>
    /// The class has only static fields and no methods or constructor, so nothing needs an instance
    /// of it. The Powers fields are private and can only be changed from inside this class. The
    /// three lists are public, non-readonly List&lt;Item&gt; objects, though: any caller can add,
    /// remove or replace entries or assign a new list. Since there is one static list per field,
    /// such a change is seen by every later reader for the rest of the process.
    /// </summary>
    public class ItemData
    {
        /// <summary>
        /// Base combination holding only the Gun flag. It must stay declared above Nova and
        /// Kilver2, which read it during static initialisation. C# runs static field initialisers
        /// in textual order, so if Gun were moved below them they would read default(Powers), the
        /// zero value, and silently lose the Gun bit. Every weapon built on those fields would then
        /// lose it too.
        /// </summary>
        private static Powers Gun = Powers.Gun;
        /// <summary>
        /// Gun plus the enum member Powers.Nova. Inside this class the unqualified or
        /// ItemData-qualified name Nova means this field, while Powers.Nova means the single enum
        /// flag. The two differ because the field also carries Gun. For example, Reflect in
        /// NormalItems and HardItems is written inline as Powers.Gun | Powers.Nova, which equals
        /// this field, but Drone2 below uses Powers.Nova and gets no Gun bit from it. Nova,
        /// TetheredCharge, VerticalSpread and WallTrace use this field in NormalItems and
        /// HardItems.
        /// </summary>
        private static Powers Nova = Gun | Powers.Nova;
        /// <summary>
        /// Powers.Nova and Powers.Kilver with no Gun ORed in, unlike Kilver2 on the next line. Only
        /// EasyItems uses it, for DistortionField and Kilver. NormalItems and HardItems give those
        /// two weapons Kilver2 instead, so the Gun bit is missing only from the Easy entries.
        /// </summary>
        private static Powers Kilver = Powers.Nova | Powers.Kilver;
        /// <summary>
        /// Gun, Nova and Kilver together, the same set as the Nova field ORed with Powers.Kilver.
        /// Several weapons OR more bits onto it inline. FlameThrower, FatBeam and WebSlicer add
        /// Powers.LongKilver in all three lists, and Scythe does so only in HardItems. FatBeam also
        /// adds Powers.FatBeam, so its value is the union of Gun, Nova, Kilver, LongKilver and
        /// FatBeam.
        /// </summary>
        private static Powers Kilver2 = Gun | Powers.Nova | Powers.Kilver;
        /// <summary>
        /// AddressDisruptor1 plus TeleReset, used for the AddressDisruptor1 tool in all three
        /// lists. AD2 and AB on the next lines repeat the AddressDisruptor1 flag, so both still
        /// contain it.
        /// </summary>
        private static Powers AD1 = Powers.AddressDisruptor1 | Powers.TeleReset;
        /// <summary>
        /// AD1's two flags plus Powers.AddressDisruptor2, used for the AddressDisruptor2 tool in
        /// every list. Every bit of AD1 is also set here, so a mask test for AD1, (value &amp; AD1)
        /// == AD1, succeeds on this value too.
        /// </summary>
        private static Powers AD2 = Powers.AddressDisruptor1 | Powers.AddressDisruptor2 | Powers.TeleReset;
        /// <summary>
        /// Both AddressDisruptor flags plus Powers.AddressBombs, used for GlitchBomb in all three
        /// lists. Unlike AD1 and AD2, TeleReset is not ORed in here.
        /// </summary>
        private static Powers AB = Powers.AddressDisruptor1 | Powers.AddressDisruptor2 | Powers.AddressBombs;
        /// <summary>
        /// Equal to Powers.Grapple alone. EasyItems and NormalItems use it for the Grapple tool.
        /// HardItems writes Powers.Gun | Powers.Grapple inline instead, so editing this field
        /// changes only the first two lists.
        /// </summary>
        private static Powers Grapple = Powers.Grapple;
        /// <summary>
        /// Equal to Powers.HighJump, used unchanged for the HighJump upgrade in all three lists, so
        /// editing it changes that entry everywhere at once.
        /// </summary>
        private static Powers HighJump = Powers.HighJump;
        /// <summary>
        /// Equal to Powers.DroneTeleport, shared by the DroneTeleport upgrade entry in all three
        /// lists.
        /// </summary>
        private static Powers DroneTeleport = Powers.DroneTeleport;
        /// <summary>
        /// Equal to Powers.SudranKey. The entry that carries it is named BreachSuppressor in every
        /// list, so searching the name strings for SudranKey finds nothing.
        /// </summary>
        private static Powers SudranKey = Powers.SudranKey;
        /// <summary>
        /// Holds Powers.ExtendedDroneLaunch, a member whose name matches neither this field nor the
        /// EnhancedLaunch entry that uses it in all three lists.
        /// </summary>
        private static Powers ExtendedLaunch = Powers.ExtendedDroneLaunch;
        /// <summary>
        /// Powers.Drill plus Powers.TeleReset. Only EasyItems uses this field, for the Drill tool.
        /// NormalItems and HardItems write Powers.Gun | Powers.Drill inline, which replaces the
        /// TeleReset bit with the Gun bit. As with Nova, the bare name Drill inside this class
        /// means this field, so the initialisers below must keep Powers.Drill qualified to get the
        /// single flag.
        /// </summary>
        private static Powers Drill = Powers.Drill | Powers.TeleReset;
        /// <summary>
        /// Powers.Drill and Powers.Drone, built from the enum member rather than the Drill field,
        /// so TeleReset is not ORed in. Only the EasyItems DroneGun entry uses it.
        /// </summary>
        private static Powers Drone = Powers.Drill | Powers.Drone;
        /// <summary>
        /// Drone's two flags plus Powers.Nova. It uses the enum member Powers.Nova, not the Nova
        /// field, so Gun is not ORed in. NormalItems and HardItems use it for DroneGun.
        /// </summary>
        private static Powers Drone2 = Powers.Nova | Powers.Drill | Powers.Drone;
        /// <summary>
        /// Equal to Powers.Password, used for the PasswordTool upgrade in every list.
        /// </summary>
        private static Powers Password = Powers.Password;
        /// <summary>
        /// Equal to Powers.Labcoat; the enum spells the member with a lowercase c while this field
        /// does not. It is the base of the coat chain: GlitchTeleport uses it in all three lists,
        /// and TrenchCoat and RedCoat below both include its bit.
        /// </summary>
        private static Powers LabCoat = Powers.Labcoat;
        /// <summary>
        /// Labcoat plus Trenchcoat, used for BlackCoat in NormalItems and HardItems. EasyItems
        /// passes the bare Powers.Trenchcoat to BlackCoat, so the Easy entry lacks the Labcoat bit
        /// this field adds.
        /// </summary>
        private static Powers TrenchCoat = Powers.Labcoat | Powers.Trenchcoat;
        /// <summary>
        /// The full coat chain: Labcoat, Trenchcoat and RedCoat. NormalItems and HardItems use it
        /// for the RedCoat upgrade. EasyItems writes Powers.RedCoat, which means the single enum
        /// flag, so that entry carries only one bit. An unqualified RedCoat written inside this
        /// class would pick up this field instead, which is easy to confuse when editing the lists.
        /// </summary>
        private static Powers RedCoat = Powers.Labcoat | Powers.Trenchcoat | Powers.RedCoat;

        /// <summary>
        /// Contains 125 entries: 23 weapons, 6 tools, 10 permanent upgrades, 12 health nodes, 10
        /// power nodes, 20 health node fragments, 30 power node fragments, 5 range nodes, 5 size
        /// nodes and 4 LORE notes. It is the only list with LORE entries. Compared with
        /// NormalItems, FireWall, MultiDisruptor and TetheredCharge pass Powers.None, and Reflect
        /// has Gun alone. DistortionField and Kilver lack Gun, Drill and DroneGun use the Drill and
        /// Drone fields, and BlackCoat and RedCoat get single flags. As in all three lists, the
        /// last argument is true only for the six tools and for the eight upgrades from HighJump to
        /// PasswordTool.
        /// </summary>
        public static List<Item> EasyItems = new List<Item>
        {
            new Item("DataDisruptor", ItemType.WEAPON, ItemData.Gun, false),
            new Item("DataGrenade", ItemType.WEAPON, ItemData.Gun, false),
            new Item("FireWall", ItemType.WEAPON, Powers.None, false),
            new Item("InertialPulse", ItemType.WEAPON, ItemData.Gun, false),
            new Item("IonBeam", ItemType.WEAPON, ItemData.Gun, false),
            new Item("LightningGun", ItemType.WEAPON, ItemData.Gun, false),
            new Item("MultiDisruptor", ItemType.WEAPON, Powers.None, false),
            new Item("Reflect", ItemType.WEAPON, ItemData.Gun, false),
            new Item("Shards", ItemType.WEAPON, ItemData.Gun, false),
            new Item("Swim", ItemType.WEAPON, ItemData.Gun, false),
            new Item("TriCone", ItemType.WEAPON, ItemData.Gun, false),
            new Item("Voranj", ItemType.WEAPON, ItemData.Gun, false),
            new Item("Nova", ItemType.WEAPON, ItemData.Nova, false),
            new Item("TetheredCharge", ItemType.WEAPON, Powers.None, false),
            new Item("VerticalSpread",ItemType.WEAPON, ItemData.Nova, false),
            new Item("WallTrace", ItemType.WEAPON, ItemData.Nova, false),
            new Item("DistortionField", ItemType.WEAPON, ItemData.Kilver, false),
            new Item("FlameThrower", ItemType.WEAPON, ItemData.Kilver2 | Powers.LongKilver, false),
            new Item("Kilver", ItemType.WEAPON, ItemData.Kilver, false),
            new Item("Scythe", ItemType.WEAPON, ItemData.Kilver2, false),
            new Item("FatBeam", ItemType.WEAPON, ItemData.Kilver2 | Powers.LongKilver | Powers.FatBeam, false),
            new Item("HeatSeeker", ItemType.WEAPON, ItemData.Gun, false),
            new Item("WebSlicer", ItemType.WEAPON, ItemData.Kilver2 | Powers.LongKilver, false),
            new Item("AddressDisruptor1", ItemType.TOOL, ItemData.AD1, true),
            new Item("AddressDisruptor2", ItemType.TOOL, ItemData.AD2, true),
            new Item("Drill", ItemType.TOOL, ItemData.Drill, true),
            new Item("DroneGun", ItemType.TOOL, ItemData.Drone, true),
            new Item("GlitchBomb", ItemType.TOOL, ItemData.AB, true),
            new Item("Grapple", ItemType.TOOL, ItemData.Grapple, true),
            new Item("HighJump", ItemType.PERMANENT_UPGRADE, ItemData.HighJump, true),
            new Item("GlitchTeleport", ItemType.PERMANENT_UPGRADE, ItemData.LabCoat, true),
            new Item("BlackCoat", ItemType.PERMANENT_UPGRADE, Powers.Trenchcoat, true),
            new Item("RedCoat", ItemType.PERMANENT_UPGRADE, Powers.RedCoat, true),
            new Item("BreachSuppressor", ItemType.PERMANENT_UPGRADE, ItemData.SudranKey, true),
            new Item("EnhancedLaunch", ItemType.PERMANENT_UPGRADE, ItemData.ExtendedLaunch, true),
            new Item("DroneTeleport", ItemType.PERMANENT_UPGRADE, ItemData.DroneTeleport, true),
            new Item("PasswordTool", ItemType.PERMANENT_UPGRADE, ItemData.Password, true),
            new Item("TendrilsTop",ItemType.PERMANENT_UPGRADE, Powers.None, false),
            new Item("TendrilsBottom",ItemType.PERMANENT_UPGRADE, Powers.None, false),
            new Item("HealthNode1", ItemType.HEALTH_NODE, Powers.None, false),
            new Item("HealthNode2", ItemType.HEALTH_NODE, Powers.None, false),
            new Item("HealthNode3", ItemType.HEALTH_NODE, Powers.None, false),
            new Item("HealthNode4", ItemType.HEALTH_NODE, Powers.None, false),
            new Item("HealthNode5", ItemType.HEALTH_NODE, Powers.None, false),
            new Item("HealthNode6", ItemType.HEALTH_NODE, Powers.None, false),
            new Item("HealthNode7", ItemType.HEALTH_NODE, Powers.None, false),
            new Item("HealthNode8", ItemType.HEALTH_NODE, Powers.None, false),
            new Item("HealthNode9", ItemType.HEALTH_NODE, Powers.None, false),
            new Item("HealthNode10", ItemType.HEALTH_NODE, Powers.None, false),
            new Item("HealthNode11", ItemType.HEALTH_NODE, Powers.None, false),
            new Item("HealthNode12", ItemType.HEALTH_NODE, Powers.None, false),
            new Item("PowerNode1", ItemType.POWER_NODE, Powers.None, false),
            new Item("PowerNode2", ItemType.POWER_NODE, Powers.None, false),
            new Item("PowerNode3", ItemType.POWER_NODE, Powers.None, false),
            new Item("PowerNode4", ItemType.POWER_NODE, Powers.None, false),
            new Item("PowerNode5", ItemType.POWER_NODE, Powers.None, false),
            new Item("PowerNode6", ItemType.POWER_NODE, Powers.None, false),
            new Item("PowerNode7", ItemType.POWER_NODE, Powers.None, false),
            new Item("PowerNode8", ItemType.POWER_NODE, Powers.None, false),
            new Item("PowerNode9", ItemType.POWER_NODE, Powers.None, false),
            new Item("PowerNode10", ItemType.POWER_NODE, Powers.None, false),

            new Item("HealthNodeFragment1", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment2", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment3", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment4", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment5", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment6", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment7", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment8", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment9", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment10", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment11", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment12", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment13", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment14", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment15", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment16", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment17", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment18", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment19", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment20", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment1", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment2", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment3", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment4", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment5", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment6", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment7", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment8", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment9", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment10", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment11", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment12", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment13", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment14", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment15", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment16", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment17", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment18", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment19", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment20", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment21", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment22", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment23", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment24", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment25", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment26", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment27", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment28", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment29", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment30", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),

            new Item("RangeNode1", ItemType.RANGE_NODE, Powers.None, false),
            new Item("RangeNode2", ItemType.RANGE_NODE, Powers.None, false),
            new Item("RangeNode3", ItemType.RANGE_NODE, Powers.None, false),
            new Item("RangeNode4", ItemType.RANGE_NODE, Powers.None, false),
            new Item("RangeNode5", ItemType.RANGE_NODE, Powers.None, false),
            new Item("SizeNode1", ItemType.SIZE_NODE, Powers.None, false),
            new Item("SizeNode2", ItemType.SIZE_NODE, Powers.None, false),
            new Item("SizeNode3", ItemType.SIZE_NODE, Powers.None, false),
            new Item("SizeNode4", ItemType.SIZE_NODE, Powers.None, false),
            new Item("SizeNode5", ItemType.SIZE_NODE, Powers.None, false),

            new Item("Note6", ItemType.LORE, Powers.None, false),
            new Item("Note19", ItemType.LORE, Powers.None, false),
            new Item("Note20", ItemType.LORE, Powers.None, false),
            new Item("Note27", ItemType.LORE, Powers.None, false)
        };

        /// <summary>
        /// Also holds 125 entries, opening with the same 39 names in the same order. It has 10
        /// health nodes, 8 power nodes, 30 health node fragments, 30 power node fragments, 4 range
        /// nodes, 4 size nodes and no LORE entries. Every weapon here has the Gun bit ORed in. In
        /// EasyItems, by contrast, three weapons pass Powers.None and two use Kilver. It differs
        /// from HardItems in only two Powers values: Scythe lacks LongKilver, and Grapple lacks
        /// Gun. The trailing comma after the last initialiser is legal in a C# collection
        /// initialiser and adds no entry.
        /// </summary>
        public static List<Item> NormalItems = new List<Item>
        {
            new Item("DataDisruptor", ItemType.WEAPON, ItemData.Gun, false),
            new Item("DataGrenade", ItemType.WEAPON, ItemData.Gun, false),
            new Item("FireWall", ItemType.WEAPON, ItemData.Gun, false),
            new Item("InertialPulse", ItemType.WEAPON, ItemData.Gun, false),
            new Item("IonBeam", ItemType.WEAPON, ItemData.Gun, false),
            new Item("LightningGun", ItemType.WEAPON, ItemData.Gun, false),
            new Item("MultiDisruptor", ItemType.WEAPON, ItemData.Gun, false),
            new Item("Reflect", ItemType.WEAPON, Powers.Gun | Powers.Nova, false),
            new Item("Shards", ItemType.WEAPON, ItemData.Gun, false),
            new Item("Swim", ItemType.WEAPON, ItemData.Gun, false),
            new Item("TriCone", ItemType.WEAPON, ItemData.Gun, false),
            new Item("Voranj", ItemType.WEAPON, ItemData.Gun, false),
            new Item("Nova", ItemType.WEAPON, ItemData.Nova, false),
            new Item("TetheredCharge", ItemType.WEAPON, ItemData.Nova, false),
            new Item("VerticalSpread",ItemType.WEAPON, ItemData.Nova, false),
            new Item("WallTrace", ItemType.WEAPON, ItemData.Nova, false),
            new Item("DistortionField", ItemType.WEAPON, ItemData.Kilver2, false),
            new Item("FlameThrower", ItemType.WEAPON, ItemData.Kilver2 | Powers.LongKilver, false),
            new Item("Kilver", ItemType.WEAPON, ItemData.Kilver2, false),
            new Item("Scythe", ItemType.WEAPON, ItemData.Kilver2, false),
            new Item("FatBeam", ItemType.WEAPON, ItemData.Kilver2 | Powers.LongKilver | Powers.FatBeam, false),
            new Item("HeatSeeker", ItemType.WEAPON, ItemData.Gun, false),
            new Item("WebSlicer", ItemType.WEAPON, ItemData.Kilver2 | Powers.LongKilver, false),
            new Item("AddressDisruptor1", ItemType.TOOL, ItemData.AD1, true),
            new Item("AddressDisruptor2", ItemType.TOOL, ItemData.AD2, true),
            new Item("Drill", ItemType.TOOL, Powers.Gun | Powers.Drill, true),
            new Item("DroneGun", ItemType.TOOL, ItemData.Drone2, true),
            new Item("GlitchBomb", ItemType.TOOL, ItemData.AB, true),
            new Item("Grapple", ItemType.TOOL, ItemData.Grapple, true),
            new Item("HighJump", ItemType.PERMANENT_UPGRADE, ItemData.HighJump, true),
            new Item("GlitchTeleport", ItemType.PERMANENT_UPGRADE, ItemData.LabCoat, true),
            new Item("BlackCoat", ItemType.PERMANENT_UPGRADE, ItemData.TrenchCoat, true),
            new Item("RedCoat", ItemType.PERMANENT_UPGRADE, ItemData.RedCoat, true),
            new Item("BreachSuppressor", ItemType.PERMANENT_UPGRADE, ItemData.SudranKey, true),
            new Item("EnhancedLaunch", ItemType.PERMANENT_UPGRADE, ItemData.ExtendedLaunch, true),
            new Item("DroneTeleport", ItemType.PERMANENT_UPGRADE, ItemData.DroneTeleport, true),
            new Item("PasswordTool", ItemType.PERMANENT_UPGRADE, ItemData.Password, true),
            new Item("TendrilsTop",ItemType.PERMANENT_UPGRADE, Powers.None, false),
            new Item("TendrilsBottom",ItemType.PERMANENT_UPGRADE, Powers.None, false),
            new Item("HealthNode1", ItemType.HEALTH_NODE, Powers.None, false),
            new Item("HealthNode2", ItemType.HEALTH_NODE, Powers.None, false),
            new Item("HealthNode3", ItemType.HEALTH_NODE, Powers.None, false),
            new Item("HealthNode4", ItemType.HEALTH_NODE, Powers.None, false),
            new Item("HealthNode5", ItemType.HEALTH_NODE, Powers.None, false),
            new Item("HealthNode6", ItemType.HEALTH_NODE, Powers.None, false),
            new Item("HealthNode7", ItemType.HEALTH_NODE, Powers.None, false),
            new Item("HealthNode8", ItemType.HEALTH_NODE, Powers.None, false),
            new Item("HealthNode9", ItemType.HEALTH_NODE, Powers.None, false),
            new Item("HealthNode10", ItemType.HEALTH_NODE, Powers.None, false),
            new Item("PowerNode1", ItemType.POWER_NODE, Powers.None, false),
            new Item("PowerNode2", ItemType.POWER_NODE, Powers.None, false),
            new Item("PowerNode3", ItemType.POWER_NODE, Powers.None, false),
            new Item("PowerNode4", ItemType.POWER_NODE, Powers.None, false),
            new Item("PowerNode5", ItemType.POWER_NODE, Powers.None, false),
            new Item("PowerNode6", ItemType.POWER_NODE, Powers.None, false),
            new Item("PowerNode7", ItemType.POWER_NODE, Powers.None, false),
            new Item("PowerNode8", ItemType.POWER_NODE, Powers.None, false),

            new Item("HealthNodeFragment1", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment2", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment3", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment4", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment5", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment6", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment7", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment8", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment9", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment10", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment11", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment12", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment13", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment14", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment15", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment16", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment17", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment18", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment19", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment20", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment21", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment22", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment23", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment24", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment25", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment26", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment27", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment28", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment29", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment30", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment1", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment2", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment3", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment4", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment5", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment6", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment7", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment8", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment9", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment10", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment11", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment12", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment13", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment14", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment15", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment16", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment17", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment18", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment19", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment20", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment21", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment22", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment23", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment24", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment25", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment26", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment27", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment28", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment29", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment30", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("RangeNode1", ItemType.RANGE_NODE, Powers.None, false),
            new Item("RangeNode2", ItemType.RANGE_NODE, Powers.None, false),
            new Item("RangeNode3", ItemType.RANGE_NODE, Powers.None, false),
            new Item("RangeNode4", ItemType.RANGE_NODE, Powers.None, false),
            new Item("SizeNode1", ItemType.SIZE_NODE, Powers.None, false),
            new Item("SizeNode2", ItemType.SIZE_NODE, Powers.None, false),
            new Item("SizeNode3", ItemType.SIZE_NODE, Powers.None, false),
            new Item("SizeNode4", ItemType.SIZE_NODE, Powers.None, false),
        };

        /// <summary>
        /// Holds 125 entries again: 9 health nodes, 7 power nodes, 30 fragments of each kind, 5
        /// range nodes, 5 size nodes and no LORE entries. Its Powers values match NormalItems
        /// except for two entries. Scythe adds Powers.LongKilver, like FlameThrower and WebSlicer.
        /// Grapple writes Powers.Gun | Powers.Grapple inline and bypasses the Grapple field.
        /// Tracing Scythe: Kilver2 gives Gun, Nova and Kilver, and the inline OR adds LongKilver.
        /// That leaves the FatBeam flag as the only bit FatBeam's value adds beyond Scythe's.
        /// </summary>
        public static List<Item> HardItems = new List<Item>
        {
            new Item("DataDisruptor", ItemType.WEAPON, ItemData.Gun, false),
            new Item("DataGrenade", ItemType.WEAPON, ItemData.Gun, false),
            new Item("FireWall", ItemType.WEAPON, ItemData.Gun, false),
            new Item("InertialPulse", ItemType.WEAPON, ItemData.Gun, false),
            new Item("IonBeam", ItemType.WEAPON, ItemData.Gun, false),
            new Item("LightningGun", ItemType.WEAPON, ItemData.Gun, false),
            new Item("MultiDisruptor", ItemType.WEAPON, ItemData.Gun, false),
            new Item("Reflect", ItemType.WEAPON, Powers.Gun | Powers.Nova, false),
            new Item("Shards", ItemType.WEAPON, ItemData.Gun, false),
            new Item("Swim", ItemType.WEAPON, ItemData.Gun, false),
            new Item("TriCone", ItemType.WEAPON, ItemData.Gun, false),
            new Item("Voranj", ItemType.WEAPON, ItemData.Gun, false),
            new Item("Nova", ItemType.WEAPON, ItemData.Nova, false),
            new Item("TetheredCharge", ItemType.WEAPON, ItemData.Nova, false),
            new Item("VerticalSpread",ItemType.WEAPON, ItemData.Nova, false),
            new Item("WallTrace", ItemType.WEAPON, ItemData.Nova, false),
            new Item("DistortionField", ItemType.WEAPON, ItemData.Kilver2, false),
            new Item("FlameThrower", ItemType.WEAPON, ItemData.Kilver2 | Powers.LongKilver, false),
            new Item("Kilver", ItemType.WEAPON, ItemData.Kilver2, false),
            new Item("Scythe", ItemType.WEAPON, ItemData.Kilver2 | Powers.LongKilver, false),
            new Item("FatBeam", ItemType.WEAPON, ItemData.Kilver2 | Powers.LongKilver | Powers.FatBeam, false),
            new Item("HeatSeeker", ItemType.WEAPON, ItemData.Gun, false),
            new Item("WebSlicer", ItemType.WEAPON, ItemData.Kilver2 | Powers.LongKilver, false),
            new Item("AddressDisruptor1", ItemType.TOOL, ItemData.AD1, true),
            new Item("AddressDisruptor2", ItemType.TOOL, ItemData.AD2, true),
            new Item("Drill", ItemType.TOOL, Powers.Gun | Powers.Drill, true),
            new Item("DroneGun", ItemType.TOOL, ItemData.Drone2, true),
            new Item("GlitchBomb", ItemType.TOOL, ItemData.AB, true),
            new Item("Grapple", ItemType.TOOL, Powers.Gun | Powers.Grapple, true),
            new Item("HighJump", ItemType.PERMANENT_UPGRADE, ItemData.HighJump, true),
            new Item("GlitchTeleport", ItemType.PERMANENT_UPGRADE, ItemData.LabCoat, true),
            new Item("BlackCoat", ItemType.PERMANENT_UPGRADE, ItemData.TrenchCoat, true),
            new Item("RedCoat", ItemType.PERMANENT_UPGRADE, ItemData.RedCoat, true),
            new Item("BreachSuppressor", ItemType.PERMANENT_UPGRADE, ItemData.SudranKey, true),
            new Item("EnhancedLaunch", ItemType.PERMANENT_UPGRADE, ItemData.ExtendedLaunch, true),
            new Item("DroneTeleport", ItemType.PERMANENT_UPGRADE, ItemData.DroneTeleport, true),
            new Item("PasswordTool", ItemType.PERMANENT_UPGRADE, ItemData.Password, true),
            new Item("TendrilsTop",ItemType.PERMANENT_UPGRADE, Powers.None, false),
            new Item("TendrilsBottom",ItemType.PERMANENT_UPGRADE, Powers.None, false),
            new Item("HealthNode1", ItemType.HEALTH_NODE, Powers.None, false),
            new Item("HealthNode2", ItemType.HEALTH_NODE, Powers.None, false),
            new Item("HealthNode3", ItemType.HEALTH_NODE, Powers.None, false),
            new Item("HealthNode4", ItemType.HEALTH_NODE, Powers.None, false),
            new Item("HealthNode5", ItemType.HEALTH_NODE, Powers.None, false),
            new Item("HealthNode6", ItemType.HEALTH_NODE, Powers.None, false),
            new Item("HealthNode7", ItemType.HEALTH_NODE, Powers.None, false),
            new Item("HealthNode8", ItemType.HEALTH_NODE, Powers.None, false),
            new Item("HealthNode9", ItemType.HEALTH_NODE, Powers.None, false),
            new Item("PowerNode1", ItemType.POWER_NODE, Powers.None, false),
            new Item("PowerNode2", ItemType.POWER_NODE, Powers.None, false),
            new Item("PowerNode3", ItemType.POWER_NODE, Powers.None, false),
            new Item("PowerNode4", ItemType.POWER_NODE, Powers.None, false),
            new Item("PowerNode5", ItemType.POWER_NODE, Powers.None, false),
            new Item("PowerNode6", ItemType.POWER_NODE, Powers.None, false),
            new Item("PowerNode7", ItemType.POWER_NODE, Powers.None, false),

            new Item("HealthNodeFragment1", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment2", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment3", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment4", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment5", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment6", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment7", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment8", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment9", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment10", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment11", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment12", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment13", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment14", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment15", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment16", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment17", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment18", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment19", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment20", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment21", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment22", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment23", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment24", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment25", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment26", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment27", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment28", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment29", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("HealthNodeFragment30", ItemType.HEALTH_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment1", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment2", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment3", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment4", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment5", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment6", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment7", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment8", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment9", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment10", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment11", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment12", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment13", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment14", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment15", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment16", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment17", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment18", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment19", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment20", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment21", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment22", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment23", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment24", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment25", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment26", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment27", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment28", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment29", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("PowerNodeFragment30", ItemType.POWER_NODE_FRAGMENT, Powers.None, false),
            new Item("RangeNode1", ItemType.RANGE_NODE, Powers.None, false),
            new Item("RangeNode2", ItemType.RANGE_NODE, Powers.None, false),
            new Item("RangeNode3", ItemType.RANGE_NODE, Powers.None, false),
            new Item("RangeNode4", ItemType.RANGE_NODE, Powers.None, false),
            new Item("RangeNode5", ItemType.RANGE_NODE, Powers.None, false),
            new Item("SizeNode1", ItemType.SIZE_NODE, Powers.None, false),
            new Item("SizeNode2", ItemType.SIZE_NODE, Powers.None, false),
            new Item("SizeNode3", ItemType.SIZE_NODE, Powers.None, false),
            new Item("SizeNode4", ItemType.SIZE_NODE, Powers.None, false),
            new Item("SizeNode5", ItemType.SIZE_NODE, Powers.None, false),
        };

    }
}
