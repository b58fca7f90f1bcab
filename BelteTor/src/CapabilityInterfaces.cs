namespace BelteTor
{
    // Capabilities a product class declares and the device layer only tests for (is / GetInterface);
    // no member is called through them.

    /// <summary>Bluetooth device; its LED functions are not offered.</summary>
    public interface IBluetooth
    {
    }

    /// <summary>Lift-off distance on the Jm family (beside ILifted).</summary>
    public interface ILiftedJm
    {
    }

    public interface IAngleSnapping
    {
    }

    public interface IRippleControl
    {
    }

    /// <summary>Key travel on the Hy families: travel information is read with the hardware.</summary>
    public interface ITravel
    {
    }

    /// <summary>Tg key travel, first firmware: travels are single bytes in 0.02 mm steps.</summary>
    public interface ITgTravel
    {
    }

    /// <summary>Tg key travel, 16-bit values in 0.01 mm steps.</summary>
    public interface ITgTravelV2
    {
    }

    /// <summary>Tg key travel, 16-bit values in 0.005 mm steps.</summary>
    public interface ITgTravelV3
    {
    }

    public interface IHighPrecisionTravel
    {
    }

    /// <summary>The device checks a checksum in the last report byte.</summary>
    public interface ICheckCRC
    {
    }

    /// <summary>Rapid trigger and SOCD can be set on the same key.</summary>
    public interface IRTSOCDCoexist
    {
    }

    /// <summary>Wireless device that still takes macro updates.</summary>
    public interface INearLink
    {
    }

    /// <summary>Keys take several assignments at once (advanced mode).</summary>
    public interface IMutiKeyAssign
    {
    }

    /// <summary>Offers the extra application shortcuts.</summary>
    public interface IMutiAppShortCut
    {
    }

    public interface ILedV2
    {
    }

    public interface INewLedAlgorithm
    {
    }
}
