using System;

namespace WelveRex.Source.Engine
{
    /// <summary>
    /// Abilities an item grants and a location needs. Flags combine, and the names reach the
    /// tracker through ToString.
    /// </summary>
    [Flags]
    public enum Powers
    {
        None = 0,
        Gun = 1 << 0,
        Nova = 1 << 1,
        Kilver = 1 << 2,
        LongKilver = 1 << 3,
        FatBeam = 1 << 4,
        AddressDisruptor1 = 1 << 5,
        AddressDisruptor2 = 1 << 6,
        AddressBombs = 1 << 7,
        TeleReset = 1 << 8,
        Grapple = 1 << 9,
        HighJump = 1 << 10,
        DroneTeleport = 1 << 11,
        SudranKey = 1 << 12,
        ExtendedDroneLaunch = 1 << 13,
        Drill = 1 << 14,
        Drone = 1 << 15,
        Password = 1 << 16,
        Labcoat = 1 << 17,
        Trenchcoat = 1 << 18,
        RedCoat = 1 << 19
    }
}
