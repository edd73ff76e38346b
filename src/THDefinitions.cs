/*
 * Shared enums, delegates and small structs for the game: creature and device state machines,
 * bit-flag sets for allegiance, collision sides, damage, input and tiles, and plain data records
 * for particles, attachments and animation keys. Flag enums are combined with bitwise OR and
 * tested with AND, so their members are distinct powers of two apart from named combinations.
 * Several values are chosen to line up with each other: THDamageType members equal the damage bits
 * of THTileFlags, and START or COUNT members mark the bounds of ranges that loops and arrays use.
 * The three delegates give the signatures for building creatures, game states and weapons from
 * loaded content.
 */
namespace WelveRex;
#region Required Imports

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using WelveRex;
using WelveRex.Source.Engine;
using System;
using System.Xml.Serialization;
#endregion

/// <summary>
/// The order is that of the aiming animation names: THAimingSprite casts 0 to 5 to build its table.
/// INVALID means a state sets no override.
/// </summary>
public enum THAimingDirs
{
    NONE,
    H,
    UH,
    U,
    DH,
    D,
    /// <summary>
    /// INVALID is 6, one past the 0 to 5 range cast into the aiming table, so it never names an
    /// animation.
    /// </summary>
    INVALID
}

/// <summary>
/// Two sides are enemies when their flags share no bit, so ALL is nobody's enemy and NONE is
/// everybody's.
/// </summary>
[Flags]
public enum THAllegiance
{
    NONE = 0,
    FRIEND = 1,
    FOE = 2,
    NEUTRAL = 4,
    /// <summary>
    /// ALL is 7, so ANDed with any non-zero side it gives a non-zero result; FRIEND (1) and FOE (2)
    /// AND to 0, which makes them enemies.
    /// </summary>
    ALL = FRIEND | FOE | NEUTRAL
}

/// <summary>
/// Area1 to Area9 are 0 to 8: loops over the main areas run while the value is below 9. Each
/// member's name is an area's automap name.
/// </summary>
public enum THAreaMapEnum
{
    Area1,
    Area2,
    Area3,
    Area4,
    Area5,
    Area6,
    Area7,
    Area8,
    Area9,
    /// <summary>
    /// Area10 is 9, so the below-9 loops skip it along with Station (10) and Secret (11).
    /// </summary>
    Area10,
    Station,
    Secret,
    /// <summary>
    /// Num_Areas is 12, the count of members before it, and gives the size of a range indexed by
    /// this enum.
    /// </summary>
    Num_Areas
}

public enum THBackgroundType
{
    BITMAP,
    SPRITE,
    GRADIENT,
    BREACH,
    PARTICLE
}

internal enum THBliteState
{
    IDLE,
    RISE,
    DIVE
}

internal enum THBlurstState
{
    WALK,
    BURST
}

internal enum THBreachAttractorStates
{
    INACTIVE,
    WAITING_FOR_POWER_CELL,
    IDLE
}

public enum THCollidableType
{
    NONE,
    POINT,
    RECTANGLE,
    ORIENTEDRECTANGLE,
    CIRCLE,
    LINESEGMENT,
    MULTI
}

/// <summary>
/// Read from map properties by name (case-insensitive) and combined as flags.
/// </summary>
[Flags]
public enum THCollisionDirs
{
    /// <summary>
    /// Each side is its own bit, so sides combine freely: Left|Top is 5 and all four sides are 15.
    /// </summary>
    None = 0,
    Left = 1,
    Right = 2,
    Top = 4,
    Bottom = 8
}

public enum THCollisionReactionType
{
    None,
    Reflected,
    Tangential
}

/// <summary>
/// Signature of a factory that builds a THCreature for a map object from its creature data at a
/// position, with separate horizontal and vertical flips.
/// </summary>
internal delegate THCreature THCreatureCreationDelegate(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV);

public enum THCutsceneEventType
{
    DIALOGUE,
    PAUSE,
    FADE_OUT_MUSIC,
    KILL_TRACE
}

public enum THCutsceneProgressionType
{
    INPUT,
    PROMPT,
    TIMED
}

/// <summary>
/// NONE must be 0: callers test a result against 0. NIL is NONE under the name THFurglot uses.
/// </summary>
[Flags]
public enum THDamageResult
{
    NONE = 0,
    NIL = NONE,
    WOUNDED = 1,
    /// <summary>
    /// Being flags, one result can carry both bits: WOUNDED|DIED is 3, so testing with == DIED
    /// misses that case while a bit test finds it.
    /// </summary>
    DIED = 2
}

/// <summary>
/// The values are the tile damage bits of THTileFlags, so a weapon's types OR into the mask the
/// tile queries test.
/// </summary>
public enum THDamageType : uint
{
    DAMAGEABLE = 0x01000000,
    TRIGGERABLE = 0x02000000,
    /// <summary>
    /// The three values are bits 24, 25 and 26; together they make 0x07000000, which equals
    /// THTileFlags.MASK_DAMAGE_FLAGS.
    /// </summary>
    GLITCHABLE = 0x04000000
}

/// <summary>
/// NORMAL is 0, the default of a new settings file; anything from HARD up counts as hard.
/// </summary>
public enum THDifficultySetting
{
    NORMAL,
    HARD,
    EASY
}

public enum THDoorOrientation
{
    HORIZONTAL,
    VERTICAL
}

internal enum THDoubleTapState
{
    DT_NONE,
    AwaitFirstTap,
    FirstTap,
    Release,
    SecondTap,
    HeldTooLong
}

internal enum THDrillState
{
    RETRACTED,
    EMERGING,
    EMERGED,
    RETRACTING
}

internal enum THDrometonState
{
    IDLE,
    RUN,
    TURN,
    HIDE,
    TURNTOHIDE
}

internal enum THDummyEnum
{
    DUMMY
}

internal enum THElsenovaState
{
    OFFSCREEN,
    EMERGE_1,
    IDLE_1,
    ATTACK_1,
    RETURN_1,
    EMERGE_2,
    WAIT_FOR_BREACH_ATTRACTOR_TO_EXPLODE,
    KILL_TRACE,
    KILLING_BLOW,
    ENDING
}

internal enum THEyeCopterState
{
    IDLE,
    RISE,
    DIVE
}

public enum THFacingDirs
{
    Left,
    Right,
    None
}

internal enum THFatBeamState
{
    IDLE,
    TARGETING,
    FIRING,
    COOLDOWN,
    FINISHED
}

internal enum THFlynnStoneState
{
    IDLE,
    WALK,
    REV,
    CHARGE,
    FALL
}

internal enum THForceShieldState
{
    INACTIVE,
    FADEIN,
    ACTIVE,
    FADEOUT
}

/// <summary>
/// Picked at random with Next(0, 3), so the values are 0 to 2.
/// </summary>
internal enum THFungineMovinDir
{
    LEFT,
    RIGHT,
    STRAIGHT
}

internal enum THFungineState
{
    SWIMMING,
    FIRE
}

/// <summary>
/// Signature of a factory that builds a game state from a content manager alone.
/// </summary>
internal delegate THGameState THGameStateCreationDelegate(ContentManager content);

internal enum THGlitchTeleportLevel
{
    None,
    WallTeleport,
    AirTeleport,
    Overclock
}

internal enum THGlitchTeleportState
{
    TELEPORT_NONE,
    TELEPORT_BEGIN,
    TELEPORT_CHARGING,
    TELEPORT_IN_PROGRESS,
    TELEPORT_FINISHED,
    AIR_TELEPORT_COOLDOWN
}

[Flags]
public enum THGlitchType
{
    NONE = 0,
    ADDRESS = 1
}

public enum THItemLanguage
{
    Default = 0,
    PrimordialCode = 1,
    PrimordialScript = 2,
    Vykhya = 3,
}

public enum THItemSelectUIStyle
{
    LINEAR,
    RING
}

/// <summary>
/// Values do not match ItemType: the extra GLITCH_BOMB_DROP and HEALTH_DROP shift the rest, so
/// HEALTH_NODE is 1 here but 0 there and WEAPON is 11 versus 9, and a numeric cast between the two
/// changes the item.
/// </summary>
public enum THItemType
{
    GLITCH_BOMB_DROP,
    HEALTH_NODE,
    HEALTH_NODE_FRAGMENT,
    HEALTH_DROP,
    LORE,
    PERMANENT_UPGRADE,
    POWER_NODE,
    POWER_NODE_FRAGMENT,
    RANGE_NODE,
    SIZE_NODE,
    TOOL,
    WEAPON
}

public enum THInputConfigType
{
    KEYBOARD,
    CONTROLLER
}

internal enum THInputConfigResult
{
    DONE,
    CANCEL,
    CONTINUE,
}

public enum THLanguageOption
{
    English,
    French,
    German,
    Italian,
    Portuguese,
    Spanish,
    Russian,
    Japanese
}

public enum THLeaderboardPercent
{
    Any,
    OneHundred,
    Low
}

public enum THLeaderboardScope
{
    Global,
    GlobalAroundUser,
    Friends
}

internal enum THLogPriority
{
    /// <summary>
    /// Priorities rise in steps of 100 and INFO (500) sits above FATAL (400), so numeric
    /// comparisons order INFO as the higher value; NEVER at 1000 is above every other member.
    /// </summary>
    DEBUG = 100,
    WARN = 200,
    ERROR = 300,
    FATAL = 400,
    INFO = 500,
    NEVER = 1000
}

[Flags]
public enum THInputActions : uint
{
    None = 0,
    /// <summary>
    /// One bit per action across all 32 bits of a uint; WeaponQuickSelect10 takes the top bit 1u
    /// &lt;&lt; 31, which a signed int would turn negative.
    /// </summary>
    Up = 1u << 0,
    Down = 1u << 1,
    Left = 1u << 2,
    Right = 1u << 3,
    Jump = 1u << 4,
    Fire = 1u << 5,
    Drone = 1u << 6,
    Grapple = 1u << 7,
    LockPosition = 1u << 8,
    GlitchBomb = 1u << 9,
    AddressDisruptor = 1u << 10,
    Drill = 1u << 11,
    /// <summary>
    /// AnyTool is bits 6, 7, 9, 10 and 11, that is 64 + 128 + 512 + 1024 + 2048 = 3776, so one AND
    /// tests for any tool input.
    /// </summary>
    AnyTool = AddressDisruptor | Drill | GlitchBomb | Drone | Grapple,
    Back = 1u << 12,
    Menu = 1u << 13,
    ToggleFullScreen = 1u << 14,
    InventoryLeft = 1u << 15,
    InventoryRight = 1u << 16,
    WeaponSelectUp = 1u << 17,
    WeaponSelectDown = 1u << 18,
    WeaponSelectLeft = 1u << 19,
    WeaponSelectRight = 1u << 20,
    Map = 1u << 21,
    WeaponQuickSelect1 = 1u << 22,
    WeaponQuickSelect2 = 1u << 23,
    WeaponQuickSelect3 = 1u << 24,
    WeaponQuickSelect4 = 1u << 25,
    WeaponQuickSelect5 = 1u << 26,
    WeaponQuickSelect6 = 1u << 27,
    WeaponQuickSelect7 = 1u << 28,
    WeaponQuickSelect8 = 1u << 29,
    WeaponQuickSelect9 = 1u << 30,
    WeaponQuickSelect10 = 1u << 31,
    /// <summary>
    /// Any is 4294967295, all 32 bits set, so ANDing it with any non-empty action set is non-zero.
    /// </summary>
    Any = 4294967295u
}

internal enum THJumpSubState
{
    STARTJUMP,
    MIDJUMP,
    FALL,
    LAND,
}

public enum THMapObjectType
{
    Boss,
    Creature,
    Damageable,
    DamageTrigger,
    Door,
    ForceField,
    Generic,
    GlitchableTile,
    GenericRegion,
    Item,
    ParticleObject,
    Room,
    RoomAction,
    PasscodeAction,
    SavePoint,
    SecretWorld,
    SecretWorldEntrance,
    SecretWorldItem,
    TriggerRegion,
}

public enum THMapScreenSubScreen
{
    START,
    /// <summary>
    /// MAP shares 0 with START, so INVENTORY is 1 through CONSOLE at 4 and COUNT is 5, the number
    /// of sub-screens from START up to COUNT.
    /// </summary>
    MAP = THMapScreenSubScreen.START,
    INVENTORY,
    NOTES,
    PASSWORD,
    CONSOLE,
    COUNT,
}

internal enum THMessageboxResult
{
    CONTINUE,
    OK,
    NO,
    CANCEL,
    CLOSED,
}

internal enum THMograState
{
    IDLE,
    WALK,
    FALL
}

internal enum THMutantState
{
    UNDERGROUND,
    SLEEP,
    IDLE,
    RUN,
    TONGUE,
    JUMP,
    DYING,
}

internal enum THMantaBossState
{
    HOVER,
    BOMBING,
};

internal enum THOracaState
{
    IDLE,
    WALK,
    TURN
}

public enum THOwnerType
{
    PC,
    NPC
}

public enum THRenderLayer
{
    FRONT,
    BACK,
    COUNT
}

public enum THRenderType
{
    START,
    /// <summary>
    /// Additive shares 0 with START; UIAlpha is 5 and COUNT is 6, the number of render types from
    /// START up to COUNT.
    /// </summary>
    Additive = THRenderType.START,
    Alpha,
    Distortion,
    Lighten,
    Darken,
    UIAlpha,
    COUNT,
    /// <summary>
    /// INVALID is 7, past COUNT, so a loop or array bounded by COUNT never reaches it.
    /// </summary>
    INVALID
}

internal enum THRepairDroneState
{
    NONEXISTENT,
    EGG,
    EGGFALL,
    HATCH,
    SUCKINTODOOR,
    IDLE,
    RUN,
    DRILL,
    JUMP,
    DYING,
}

public enum THRoomType
{
    None,
    Generic,
    BossFoyer,
    Boss,
    FinalBoss,
    Save,
    AreaEntrance,
    Rusalka,
    Generated,
    GeneratedItem,
    RepairDrone,
}

internal enum THRoomAction
{
    CopyTiles,
}

internal enum THSaveResult
{
    Ok,
    Corrupted,
    OutOfDiskSpace,
    GenericError
}

internal enum THSaveStationGlowState
{
    HIDDEN,
    FADE_IN,
    FADE_OUT
}

internal enum THSaveStationState
{
    CLOSED,
    OPENING,
    OPEN,
    CLOSING
}

internal enum THSeamkMovinDir
{
    LEFT,
    RIGHT,
    STRAIGHT
}

internal enum THSecretEntranceStampType
{
    PASSABLEWALL,
    DRILLABLEWALL,
    MISSINGWALL,
    FLICKERINGWALL,
    CORRUPTEDWALL,
    WALLTELEPORT,
    DRONEACCESS,
    PASSWORD,
    OVERCLOCK
}

internal enum THSecretWorldRoomType
{
    CORRIDOR,
    SHAFT,
    PRIMARYITEM
}

internal enum THSecurityWormState
{
    FIRING,
    BOMBING
}

public enum THSpawnShape
{
    POINT,
    RECTANGLE
}

internal enum THSpidlerState
{
    IDLE,
    DESCEND,
    RISE,
}

internal enum THSpitBugBossSpawnState
{
    IDLE,
    DIVE,
    RISE
}

internal enum THSpitBugState
{
    IDLE,
    FIRE,
}

public enum THSpriteChainType
{
    UNIDIRECTIONAL,
    BIDIRECTIONAL
}

[Flags]
public enum THSpriteCollisionFlags
{
    NONE = 0,
    CAUSES_DAMAGE = 1,
    INVULNERABLE = 2,
    SOLID_SURFACE = 4,
    DISABLED = 8
}

public enum THSpriteExplosionType
{
    NORMAL,
    REBIRTH
}

internal enum THSwarmilyChildState
{
    IDLE,
    DIVE,
    RISE,
}

internal enum THSwarmilyParentState
{
    IDLE,
    FIRE,
}

internal enum THTendrilsState
{
    NONE,
    RETRACTED,
    RETRACTING,
    EMERGED
}

public enum THTextAlignment
{
    Left,
    Center,
    Right
}

internal enum THTextEffectsEnum
{
    NONE,
    SHADOWED,
    OUTLINE
}

public enum THTileCollisionShape
{
    INVALID,
    SQUARE,
    PIXEL
}

/// <summary>
/// The callee gets the whole tile array plus an index into it, not a single tile.
/// </summary>
internal delegate void THTileDelegate(THTileMapTile[] tiles, int index);

[Flags]
internal enum THTileFlags : uint
{
    /// <summary>
    /// The two flip flags hold the top bits 31 and 30 of the tile value; the damage bits sit at 24
    /// to 26 and the remaining flags in the low bits.
    /// </summary>
    FLAG_FLIPH = 2147483648u,
    FLAG_FLIPV = 1073741824u,
    /// <summary>
    /// 117440512 is 0x07000000, the OR of FLAG_GLITCHABLE, FLAG_TRIGGERABLE and FLAG_DAMAGEABLE;
    /// these three equal the THDamageType values, so the two can be compared directly.
    /// </summary>
    MASK_DAMAGE_FLAGS = 117440512u,
    FLAG_GLITCHABLE = 67108864u,
    FLAG_TRIGGERABLE = 33554432u,
    FLAG_DAMAGEABLE = 16777216u,
    FLAG_CHAIN_DESTRUCTS = 16u,
    FLAG_FIELD = 128u,
    FLAG_SURFACE = 256u,
    FLAG_ALTERNATE_RENDER = 4u,
    FLAG_PASSABLE = 2u,
    FLAG_HIDDEN = 1u
}

public enum THTileGlitchProperties
{
    RemovePassability,
    ApplyPassability,
    ApplyDamageable,
    RemoveDamageable,
    ApplyField,
    RemoveField,
    ApplySurface,
    RemoveSurface,
    ApplyGlitchable,
    RemoveGlitchable,
    RenderInBack,
    RenderInFront,
    Show,
    Hide
}

internal enum THTraceHallucinationState
{
    IDLE,
    LEAVE,
}

internal enum THTriggerAction
{
    Message,
    Dialogue,
    InstaDeath,
    BiofluxVisions,
    CheckPoint,
    EnterFinalBossRoom,
    GameState
}

internal enum THTrophies
{
    Xedur,
    Telal,
    Uruku,
    GirTab,
    Hallucination,
    Clone,
    Ukhu,
    Sentinel,
    Athetos,
    Items100,
    Map100,
    Overclocked,
    Weapons100,
    Tools100,
    Health100,
    Notes100,
    MostlyInvincible,
    Speedrunner,
    Hard,
    Hack,
    Hacker,
    Power100,
    LowPercent,
    SecretWorld,
    Pacifist,
    BubbleBreaker,
    BrickBreaker,
    Cryptologist,
    Mercy
}

internal enum THVolgState
{
    CLOSE,
    OPEN
}

internal enum THWindowFrameState
{
    OPENING,
    PAUSE1,
    OPEN,
    CLOSING,
    CLOSED
}

public enum THWeaponType
{
    PROJECTILE,
    MELEE,
    SPRAY
}

internal delegate THWeapon THWeaponCreationDelegate(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture);

internal enum THYorchugState
{
    IDLE,
    FIRE
}
internal enum ArachnoptopusMovingDirs
{
    Left,
    Right
}

internal enum ArtichokerMovingDirs
{
    Left,
    Right
}

internal enum FurglotMovingDirs
{
    Left,
    Right
}

internal enum JormMovingDirs
{
    Left,
    Right,
    UP,
    DOWN
}

internal enum MushroomPoofMovingDirs
{
    Left,
    Right
}

internal enum PotatoMovingDirs
{
    Left,
    Right
}

internal enum RuggMovingDirs
{
    Left,
    Right
}

internal enum ScorpiantMovingDirs
{
    Left,
    Right
}

internal enum SnailborgMovingDirs
{
    Left,
    Right,
    UP,
    DOWN
}

internal enum ZeborgMovingDirs
{
    /// <summary>
    /// With Left at 1 and Right at 3, the default value 0 names neither direction.
    /// </summary>
    Left = 1,
    Right = 3
}

/// <summary>
/// State of one particle: texture rectangle and four corner offsets for drawing, motion as
/// position, velocity and acceleration, colour, age counters, rotation and rate, a liveness flag
/// and an id.
/// </summary>
internal struct THParticle
{
    public RectangleF mTexCoords;

    public Vector2 mVertexOffset0;

    public Vector2 mVertexOffset1;

    public Vector2 mVertexOffset2;

    public Vector2 mVertexOffset3;

    public Vector2 mPosition;

    public Vector2 mVelocity;

    public Vector2 mAcceleration;

    public Color mColor;

    public float mTotalElapsedFrames;

    public float mAge;

    public float mMaxAge;

    public float mRotation;

    public float mRotationRate;

    public bool mIsAlive;

    public uint mID;
}

/// <summary>
/// Ties a particle source to a creature: position and angle offsets, a flip, and an index into the
/// creature's multi-collidable parts.
/// </summary>
internal struct THParticleAttachStruct
{
    public THCharacter mAttachCreature;
    public Vector2 mAttachOffset;
    public float mAngleOffset;
    public float mSpriteAttachAngle;
    public SpriteEffects mAttachFlip;
    public int mMultiCollidableIndex;
}

/// <summary>
/// Holds the same shape of data as THParticle's mTexCoords and four vertex offsets, so a frame's
/// values fit those fields.
/// </summary>
internal struct THParticleFrame
{
    public RectangleF mUVs;
    public Vector2 mVertexOffset0;
    public Vector2 mVertexOffset1;
    public Vector2 mVertexOffset2;
    public Vector2 mVertexOffset3;
}

public struct THVector2Key
{
	/// <summary>
	/// XmlSerializer writes mT as an attribute named mT, while mVal, with no attribute, is written
	/// as a child element.
	/// </summary>
	[XmlAttributeAttribute("mT")]
	public float mT;
	public Vector2 mVal;
}

/// <summary>
/// One transform record: origin, translation, rotation, scale, both flips and visibility, plus the
/// name of a proxy animation.
/// </summary>
internal struct THMSTransform
{
    public Vector2 mOrigin;
    public Vector2 mTranslate;
    public float mRotate;
    public Vector2 mScale;
    public bool mFlipH;
    public bool mFlipV;
    public bool mVisibility;

    public string mProxyAnimation;
}

internal struct THSecretWorldCell
{
    /// <summary>
    /// Combines THCollisionDirs bits for the cell's walls, so Left|Bottom is 9.
    /// </summary>
    public THCollisionDirs mDoorWalls;
    public string mItemPool;
}

internal struct THTriConeLaser
{
    public THLaser mLaser;
}

internal struct THDrillLaser
{
    public THLaser mLaser;
}

/// <summary>
/// Pairs a sprite with an integer index.
/// </summary>
internal struct THAttachedSprite
{
    public THBaseSprite mSprite;
    public int mIndex;
}

/// <summary>
/// Keys of THMSAnimationData's tracks, serialized like THVector2Key.
/// </summary>
public struct THBoolKey
{
	[XmlAttributeAttribute("mT")]
	public float mT;
	public bool mVal;
}

/// <summary>
/// Same layout and XML form as THVector2Key and THBoolKey, with a float value.
/// </summary>
public struct THFloatKey
{
	[XmlAttributeAttribute("mT")]
	public float mT;
	public float mVal;
}
