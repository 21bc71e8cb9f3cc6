/*
 * Orbits this transform around the target about the world up axis. While areaTouch is set,
 * one-finger horizontal drags drive the orbit; otherwise it drifts slowly on its own. The field of
 * view eases toward 50 while dragging and toward 60 otherwise, and SetAreaTouchValue toggles the
 * mode.
 */
using UnityEngine;

public class CameraAround : MonoBehaviour
{
    [HideInInspector]
    public bool areaTouch;

    public Transform target;
    public float speed = 5;

    float x;
    float y;

    void Update()
    {
        if (Input.touchCount == 1 && areaTouch)
        {
            Touch touch = Input.GetTouch(0);
            switch (touch.phase)
            {
                case TouchPhase.Moved:

                    // The drag delta is clamped to ±2 and scaled by speed, then eased into x. x is
                    // the number of degrees rotated each frame.
                    x = Mathf.Lerp(x, Mathf.Clamp(touch.deltaPosition.x, -2, 2) * speed, Time.deltaTime * 5);
                    // Clamping first keeps the following lerp starting inside the 50–60 range.
                    Camera.main.fieldOfView = Mathf.Clamp(Camera.main.fieldOfView, 50, 60);
                    Camera.main.fieldOfView = Mathf.Lerp(Camera.main.fieldOfView, 50, Time.deltaTime * 3);

                    break;
            }

        }
        else
        {
            // The idle target is speed * deltaTime, about 0.08 degrees per frame at speed 5 and 60
            // fps.
            x = Mathf.Lerp(x, speed * Time.deltaTime, Time.deltaTime * 5);
            Camera.main.fieldOfView = Mathf.Lerp(Camera.main.fieldOfView, 60, Time.deltaTime * 3);
        }
        transform.RotateAround(target.position, Vector3.up, x);
    }

    public void SetAreaTouchValue(bool value)
    {
        areaTouch = value;
    }
}
