/*
 * Drives an AI car around a chain of waypoints and tracks its race and lap times. Each frame
 * Update runs the race timer and shows or hides a number label that faces the camera. In AICar
 * mode it also casts six short rays ahead to brake and push the steering away from racers or
 * colliders. AIRaceWayPoints then advances the waypoint and resets stuck or off-course cars, and
 * Update turns the angle to the next point into a smoothed steer value. The accel, steer and brake
 * fields are only written here; nothing in this class applies them to the car.
 */
using UnityEngine;

public class AIVehicle : MonoBehaviour
{
    [HideInInspector]
    public int playerNumber;
    [HideInInspector]
    public int currentLap;
    [HideInInspector]
    public int randomStart;

    public Transform startPoint;
    public Transform hitFront;
    public float restTime = 5;
    public float nextPointDistance = 5;
    public float steerSpeed = 3;
    public Renderer body;
    public TextMesh topText;

    [HideInInspector]
    public float pointTime;
    [HideInInspector]
    public float timerNumber;
    [HideInInspector]
    public float playerCurrentTime;
    [HideInInspector]
    public float playerBestTime;
    [HideInInspector]
    public float playerLastTime;
    [HideInInspector]
	public float accel;
    [HideInInspector]
    public float steer;
    [HideInInspector]
    public float pointspeed;
	[HideInInspector]
	public float PointDistance;
    [HideInInspector]
    public string myStatue;
    [HideInInspector]
    public bool topTextActive;
    [HideInInspector]
    public bool brake;
	[HideInInspector]
	public bool wrongWay;

    [HideInInspector]
    public Transform currentPoint;
    [HideInInspector]
    public Transform next_point;

    RacePath RPScript;
    VehicleControl carScript;

    bool wayActive;

    bool waysActive;
    float steerEvent;
    RaycastHit carHit;
    float targetAngle;
    bool restPosition;
    float restTimer;
    bool getLap;

    void Start()
    {
        // The timer starts full, and the waypoint-advance check requires restTimer == restTime, so
        // a car partway through a reset countdown cannot advance.
        restTimer = restTime;
        currentLap = 0;
        carScript = transform.GetComponent<VehicleControl>();
        // Both fields start at startPoint, so the first step forward comes from the VehicleWay
        // block in AIRaceWayPoints, not from the distance check.
        next_point = startPoint;
        currentPoint = next_point;

        // A leading slash makes Find look for a root-level object by that name; if there is none,
        // RPScript stays null.
        if (transform.Find("/AIContoller"))
        {
            RPScript = transform.Find("/AIContoller").GetComponent<RacePath>();
        }

        // The best time is stored per level, and a missing key yields 0, which the lap code reads
        // as no best time yet.
        playerBestTime = PlayerPrefs.GetFloat("BestTime" + PlayerPrefs.GetInt("CurrentLevelNumber", 0));
    }

    void Update()
    {
        if (carScript.GameUIScript != null && carScript.GameUIScript.gameStart)
        {
            playerCurrentTime += Time.deltaTime;
        }

        if (topTextActive)
        {
            topText.text = playerNumber.ToString();
            topText.fontSize = 100;
            topText.gameObject.SetActive(true);
            topText.transform.rotation = Quaternion.LookRotation(Camera.main.transform.forward);
            // The character size grows with camera distance, so the label stays about the same
            // size on screen; at 150 units the size is 1.
            topText.characterSize = Vector3.Distance(topText.transform.position, Camera.main.transform.position) / 150;
        }
        else
        {
            topText.gameObject.SetActive(false);
        }

        if (transform.GetComponent<VehicleControl>().vehicleMode == VehicleMode.AICar)
        {
            brake = false;
            pointspeed = 10;
            float distanceRay = 0;
            float angle = 0;

            // This decays the avoidance offset toward 0 each frame, so the push fades once the
            // side rays stop hitting.
            if (steerEvent != 0)
            {
                steerEvent = Mathf.SmoothStep(steerEvent, 0, Time.deltaTime * 10);
            }

            // A hit on rays 0–2 only changes the debug colour. Rays 3–5 brake, and the two side
            // rays also nudge steerEvent.
            for (int i = 0; i < 6; i++)
            {
                if (i == 0)
                {
                    angle = -0.3f;
                    distanceRay = 2;
                }
                if (i == 1)
                {
                    angle = 0;
                    distanceRay = 3;
                }
                if (i == 2)
                {
                    angle = 0.3f;
                    distanceRay = 2;
                }
                if (i == 3)
                {
                    angle = -3;
                    distanceRay = 1;
                }
                if (i == 4)
                {
                    angle = 0;
                    distanceRay = 3;
                }
                if (i == 5)
                {
                    angle = 3;
                    distanceRay = 1;
                }

                // Mathf.Repeat(i, 3) - 1 gives x offsets of -10, 0 and 10 for i = 0, 1, 2 and
                // again for i = 3, 4, 5. Each triple starts from the left, centre and right of
                // hitFront.
                Vector3 nextHit = hitFront.TransformPoint((Mathf.Repeat(i, 3) - 1) * 10, 0, 0);

                Debug.DrawRay(nextHit, hitFront.TransformDirection(angle, 0, distanceRay), Color.red);

                // Raycast uses only the direction, so each ray is distanceRay long. Rays 3 and 5
                // point along (±3, 0, 1), which is mostly sideways, and reach 1 unit.
                if (Physics.Raycast(nextHit, hitFront.TransformDirection(angle, 0, distanceRay), out carHit, distanceRay))
                {
                    Debug.DrawRay(nextHit, hitFront.TransformDirection(angle, 0, distanceRay), Color.green);

                    if (carHit.transform.CompareTag("Racer") || carHit.transform.CompareTag("Collider"))
                    {
                        // A hit on the left ray pushes steerEvent toward +30 degrees (steer
                        // right), a hit on the right ray pushes it toward -30, and a hit on the
                        // centre ray only brakes.
                        if (i == 3)
                        {
                            steerEvent = Mathf.SmoothStep(steerEvent, 30, Time.deltaTime * 10);
                            brake = true;
                        }
                        else if (i == 4)
                        {
                            brake = true;
                        }
                        else if (i == 5)
                        {
                            steerEvent = Mathf.SmoothStep(steerEvent, -30, Time.deltaTime * 10);
                            brake = true;
                        }
                    }
                }
            }
        }

        // The waypoints update first, so the steering below aims at the next_point chosen this
        // frame.
        AIRaceWayPoints();

        Vector3 relative = transform.InverseTransformPoint(next_point.position);
        // Atan2(x, z) gives a signed heading in local space, positive to the right. A point at
        // local (1, 0, 1) gives 45 degrees.
        targetAngle = Mathf.Atan2(relative.x, relative.z);
        targetAngle *= Mathf.Rad2Deg;
        targetAngle = Mathf.Clamp(targetAngle + steerEvent, -65, 65);
        if (!carScript.finishRace)
        {
            // Dividing by 60 maps the clamped ±65 degrees to about ±1.08. SmoothStep clamps t to
            // 0..1, so the default steerSpeed of 3 gives t = 1 and steer jumps straight to the
            // target.
            steer = Mathf.SmoothStep(steer, targetAngle / 60, steerSpeed / 3);
        }
        else
        {
            steer = 0;
        }
    }

    void AIRaceWayPoints()
    {
        PointDistance = Vector3.Distance(hitFront.position, next_point.position);
        // Points passed plus the remaining distance / 100 grows as the car progresses. With
        // pointTime 12 and a distance of 30, the result is 11.7.
        timerNumber = pointTime - PointDistance / 100;
        // Reaching the start point arms lap counting and clears FinishLap, so a lap counts only
        // after the car has passed the start.
        if (startPoint == currentPoint && !getLap)
        {
            carScript.FinishLap = false;
            getLap = true;
        }

        if (getLap && carScript.FinishLap)
        {
            currentLap++;
            playerLastTime = playerCurrentTime;
            // A best time of zero means none is stored yet, so the first completed lap always
            // becomes the best.
            if (playerBestTime == 0 || playerBestTime > playerCurrentTime)
            {
                playerBestTime = playerCurrentTime;
            }
            getLap = false;
            carScript.FinishLap = false;
        }

        // The car advances when it is within nextPointDistance of a point that is not already
        // current and no reset is underway. Clearing waysActive lets the VehicleWay block choose
        // the following point once.
        if (next_point && Vector3.Distance(hitFront.position, next_point.position) < nextPointDistance && next_point != currentPoint && restTimer == restTime)
        {
            currentPoint = next_point;
            pointTime++;
            waysActive = false;
        }

        if (currentPoint != null)
        {
            if (carScript.GameUIScript.gameStart)
            {
                Vector3 localDirection = next_point.position - transform.position;
                // Zeroing y keeps the reset rotation level even when waypoints differ in height.
                localDirection.y = 0;
                Quaternion rot = Quaternion.LookRotation(localDirection);
                bool orientation = false;

                if (carScript.vehicleMode == VehicleMode.AICar)
                {
                    // Below speed 5 the timer counts down from restTime. In its last second the
                    // car is frozen 1 unit above the current waypoint, facing the next one. At 0
                    // it wakes and the timer refills, and any faster speed refills it at once.
                    if (transform.GetComponent<Rigidbody>().velocity.magnitude < 5 && !orientation && !carScript.finishRace)
                    {
                        restTimer = Mathf.MoveTowards(restTimer, 0, Time.deltaTime);
                        if (restTimer < 1)
                        {
                            transform.GetComponent<Rigidbody>().Sleep();
                            transform.rotation = rot;
                            transform.position = currentPoint.position + Vector3.up;

                            if (restTimer == 0)
                            {
                                transform.GetComponent<Rigidbody>().WakeUp();
                                restTimer = restTime;
                            }
                        }
                    }
                    else
                    {
                        restTimer = restTime;
                    }
                }
                else if (carScript.vehicleMode == VehicleMode.AIRacer)
                {
					// An AIRacer more than 50 units from its next point is flagged wrongWay. Once
					// restPosition is set, the countdown runs to the end whatever the speed, and
					// the car is placed only in the final 0.2 seconds.
					if(PointDistance > 50 && !orientation && !carScript.finishRace){
						wrongWay = true;
						restPosition = true;
					}
					if (restPosition) {
						restTimer = Mathf.MoveTowards(restTimer, 0, Time.deltaTime);
						if (restTimer < 0.2f){
	                        transform.GetComponent<Rigidbody>().Sleep();
	                        transform.rotation = rot;
	                        transform.position = currentPoint.position + Vector3.up;
							wrongWay = false;
	                        if (restTimer == 0)
	                        {
	                            transform.GetComponent<Rigidbody>().WakeUp();
	                            restTimer = restTime;
								restPosition = false;
	                        }
						}
	                }
                }
            }

            if (currentPoint.GetComponent<VehicleWay>())
            {
                VehicleWay currentWay = currentPoint.GetComponent<VehicleWay>();

                // The car brakes by steering when it turns above speed 30 at a waypoint marked for
                // braking. A steer of 0.4 gives accel -0.4.
                if (Mathf.Abs(steer) > 0 && carScript.speed > 30 && currentWay.settingRace.brakeing)
                {
                    accel = -Mathf.Abs(steer);
                }
                else
                {
                    accel = 0.5f;
                }

                // This runs once per waypoint arrival; waysActive blocks repeats until the next
                // arrival clears it.
                if (!waysActive)
                {
                    // If the next point would wrap back to startPoint, the race is marked finished
                    // instead, and next_point stays on the last waypoint.
                    if (currentWay.way_next != startPoint)
                    {
                        next_point = currentWay.way_next;
                    }
                    else
                    {
                        Debug.Log("finish");
                        carScript.finishRace = true;
                        carScript.GameUIScript.racerFinish = true;
                    }

                    // Together with the increment on arrival, each waypoint passed adds 2 to
                    // pointTime.
                    pointTime++;
                    waysActive = true;
                }
            }
        }
    }
}
