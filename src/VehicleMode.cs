/// <summary>
/// Commands give these by name, exactly as written, since Enum.Parse is case-sensitive here.
/// </summary>
public enum VehicleMode
{
    MyCar,
    AICar,
    AIRacer
}

public enum ControlMode
{
    simple,
    touch
}
