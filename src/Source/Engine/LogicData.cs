namespace WelveRex.Source.Engine
{
    /// <summary>
    /// Go-mode masks: once every listed power is held, the generator stops forcing key items.
    /// Casual forces every key range; advanced leaves the launch upgrade and password tool free;
    /// masochist needs only the basic kit, the grapple route and the red coat.
    /// </summary>
    public class LogicData
    {
        public static Powers EasyLogic = Powers.Gun | Powers.Nova | Powers.Drill | Powers.Kilver | Powers.AddressDisruptor1 |
            Powers.HighJump | Powers.Labcoat | Powers.Drone | Powers.AddressDisruptor2 | Powers.Grapple |
            Powers.ExtendedDroneLaunch | Powers.Trenchcoat | Powers.AddressBombs | Powers.DroneTeleport |
            Powers.SudranKey | Powers.RedCoat | Powers.Password;

        public static Powers NormalLogic = Powers.Gun | Powers.Nova | Powers.Drill | Powers.Kilver | Powers.AddressDisruptor1 |
            Powers.HighJump | Powers.Labcoat | Powers.Drone | Powers.AddressDisruptor2 | Powers.Grapple |
            Powers.Trenchcoat | Powers.AddressBombs | Powers.DroneTeleport | Powers.SudranKey | Powers.RedCoat;

        public static Powers HardLogic = Powers.Gun | Powers.Nova | Powers.Drill | Powers.Kilver | Powers.AddressDisruptor1 |
            Powers.HighJump | Powers.Grapple | Powers.RedCoat;
    }
}
