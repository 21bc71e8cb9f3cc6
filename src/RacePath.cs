using UnityEngine;

/// <summary>
/// Marks the scene-root object AIContoller that holds the race path's waypoints.
/// </summary>
public class RacePath : MonoBehaviour
{
}
