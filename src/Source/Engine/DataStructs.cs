namespace WelveRex.Source.Engine;

#region Required Imports

using System.Xml.Serialization;

#endregion Required Imports

/// <summary>
/// Item types
/// </summary> 
public enum ItemType
{
    /// <summary>
    /// HEALTH_NODE
    /// </summary> 
    HEALTH_NODE = 0,
    /// <summary>
    /// HEALTH_NODE_FRAGMENT
    /// </summary> 
    HEALTH_NODE_FRAGMENT = 1,
    /// <summary>
    /// LORE
    /// </summary> 
    LORE = 2,
    /// <summary>
    /// PERMANENT_UPGRADE
    /// </summary> 
    PERMANENT_UPGRADE = 3,
    /// <summary>
    /// POWER_NODE
    /// </summary> 
    POWER_NODE = 4,
    /// <summary>
    /// POWER_NODE_FRAGMENT
    /// </summary> 
    POWER_NODE_FRAGMENT = 5,
    /// <summary>
    /// RANGE_NODE
    /// </summary> 
    RANGE_NODE = 6,
    /// <summary>
    /// SIZE_NODE
    /// </summary> 
    SIZE_NODE = 7,
    /// <summary>
    /// TOOL
    /// </summary> 
    TOOL = 8,
    /// <summary>
    /// WEAPON
    /// </summary> 
    WEAPON = 9
}

/// <summary>
/// Controller settings
/// </summary> 
public enum ControllerSettings
{
    /// <summary>
    /// XBOX
    /// </summary> 
    XBOX = 0,
    /// <summary>
    /// PLAYSTATION
    /// </summary> 
    PLAYSTATION = 1,
    /// <summary>
    /// NINTENDO
    /// </summary> 
    NINTENDO = 2
}

/// <summary>
/// Randomizer difficulty settings
/// </summary> 
public enum RandomizerDifficultySetting
{
    /// <summary>
    /// DEFAULT
    /// </summary> 
    DEFAULT = 0,
    /// <summary>
    /// Other names for DEFAULT used by the generator, final score and HUD
    /// </summary>
    CASUAL = DEFAULT,
    LIGHT = DEFAULT,
    RANDOMIZER = DEFAULT,
    /// <summary>
    /// ADVANCED
    /// </summary> 
    ADVANCED = 1,
    /// <summary>
    /// MASOCHIST
    /// </summary> 
    MASOCHIST = 2,
    /// <summary>
    /// EASY
    /// </summary> 
    EASY = 3,
    /// <summary>
    /// NORMAL
    /// </summary> 
    NORMAL = 4,
    /// <summary>
    /// HARD
    /// </summary> 
    HARD = 5

}
