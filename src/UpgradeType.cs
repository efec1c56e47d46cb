// The upgrades a vehicle offers; SimpleControlVehicle.Start switches on their numbers.
public enum UpgradeType
{
    /// <summary>
    /// Renumbering breaks the switch on these values in SimpleControlVehicle.Start.
    /// </summary>
    Engine = 0,
    Suspensions = 1,
    Tracks = 2,
    AirControl = 3,
    Fuel = 4,
    Chasis = 5,
    Downforce = 6,
    FourByFour = 7
}
