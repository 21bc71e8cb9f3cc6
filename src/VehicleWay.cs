using UnityEngine;

/// <summary>
/// A waypoint of the race path: way_next is the point after it, and settingRace.brakeing marks a
/// curve where AI cars brake.
/// </summary>
public class VehicleWay : MonoBehaviour
{
    [System.Serializable]
    public class SettingRace
    {
        public bool brakeing;
    }

    public Transform way_next;
    public SettingRace settingRace;
}
