/*
 * Drives a four-wheeled Rigidbody car through Unity WheelColliders, for the player, for an AI
 * driver, or for a car waiting at the start. Awake scales power, braking and steering from
 * PlayerPrefs, builds the four WheelComponent records and writes suspension and friction onto each
 * collider. For a player car in touch mode, Update smooths steering input into steer. FixedUpdate
 * turns steer, accel, brake and shift into gear changes, brake and motor torque, steering angles,
 * visual wheel motion, lights, particles and engine sound. ShiftUp and ShiftDown share one
 * timestamp, shiftDelay, so any shift blocks the next one until that time passes. Collisions and
 * the finish trigger only set flags and damp motion, and FixedUpdate reads those flags on its next
 * step.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class VehicleControl : MonoBehaviour
{
    /// <summary>
    /// Selects player input (MyCar) or AIVehicle input (AICar) in Awake and FixedUpdate. Any other
    /// value matches neither branch of those tests.
    /// </summary>
    public VehicleMode vehicleMode;

    /// <summary>
    /// In simple mode FixedUpdate reads the keyboard axes. In touch mode steer comes from Update
    /// and accel from accelFwd or accelBack.
    /// </summary>
    public ControlMode controMode = ControlMode.simple;

    public List<Transform> cameraSwitchView;

    #region Car Setting

    [System.Serializable]
    public class CarWheels
    {
        public ConnectWheel wheels;
        public WheelSetting setting;
    }

    [System.Serializable]
    public class ConnectWheel
    {
        public Transform frontRight;
        public Transform frontLeft;
        public Transform frontRightAxle;
        public Transform frontLeftAxle;
        public WheelCollider frontRightWC;
        public WheelCollider frontLeftWC;
        public Transform backRight;
        public Transform backLeft;
        public Transform backRightAxle;
        public Transform backLeftAxle;
        public WheelCollider backRightWC;
        public WheelCollider backLeftWC;
        /// <summary>
        /// If both drive flags are false, the keyboard is not read and FixedUpdate forces accel to
        /// 0 on every step.
        /// </summary>
        public bool frontWheelDrive = true;
        public bool backWheelDrive = true;
    }

    [System.Serializable]
    public class WheelSetting
    {
        /// <summary>
        /// Awake writes these to every WheelCollider's radius, mass and suspensionDistance.
        /// Distance is also how far a wheel model drops below its rest height while that wheel is
        /// off the ground.
        /// </summary>
        public float Radius = 0.4f;
        public float Weight = 1000;
        public float Distance = 0.2f;
    }

    [System.Serializable]
    public class CarLights
    {
        public Light[] brakeLights;

        public Light[] reverseLights;
    }

    [System.Serializable]
    public class CarSounds
    {
        public AudioSource IdleEngine, LowEngine, HighEngine, nitro, switchGear, carCollision;
    }

    [System.Serializable]
    public class CarParticles
    {
        public GameObject brakeParticlePerfab;
        public ParticleSystem shiftParticle1, shiftParticle2;
        GameObject[] wheelParticle = new GameObject[4];
    }

    [System.Serializable]
    public class CarSetting
    {
        public bool showNormalGizmos = false;
        public Transform carSteer;
        /// <summary>
        /// Gear ratios indexed by currentGear. Entry 0 is reverse, and its negative value flips the
        /// sign of the torque. Entries 1 and up are forward gears, and ShiftUp stops at the last
        /// index, which is 5 with these defaults.
        /// </summary>
        public float[] gears = { -10, 9, 6, 4.5f, 3, 2.5f };
        public float springs = 25000.0f, dampers = 1500.0f;
        /// <summary>
        /// carPower is the normal torque factor, and shiftPower replaces it while nitro has charge.
        /// brakePower is applied directly as brakeTorque.
        /// </summary>
        public float carPower = 120.0f, shiftPower = 150.0f, brakePower = 8000.0f;
        /// <summary>
        /// Written to the Rigidbody's centerOfMass on every FixedUpdate, so a change made at
        /// runtime takes effect on the next physics step.
        /// </summary>
        public Vector3 shiftCentre = new Vector3(0.0f, -0.8f, 0.0f);
        public float maxSteerAngle = 25.0f;
        /// <summary>
        /// These are the automatic gearbox thresholds for motorRPM. idleRPM also sets the baseline
        /// for engine pitch and the RPM used while braking in low gears.
        /// </summary>
        public float shiftDownRPM = 1500.0f, shiftUpRPM = 2500.0f, idleRPM = 500.0f;
        public float stiffness = 2.0f;
        public bool automatic = true;
        /// <summary>
        /// Matched by tag against the collider each wheel touches. The matching entry picks the
        /// skid sound, the rolling sound and the particle colour.
        /// </summary>
        public HitGround[] hitGround;
    }

    [System.Serializable]
    public class HitGround
	{
        public string tag = "street";
        /// <summary>
        /// When true, a wheel on this surface emits particles and plays its sound at speeds above 5
        /// while not braking.
        /// </summary>
        public bool grounded;
        public AudioClip brakeSound, groundSound;
        public Color brakeColor;
	}

    //Car Setting
    public Transform body;
    public Transform shadow;
    public CarWheels carWheels;
    public CarLights carLights;
    public CarSounds carSounds;
    public CarParticles carParticles;
    public CarSetting carSetting;

    #endregion //====> Car Setting

    #region Variable

    [HideInInspector]
    public bool finishRace;
    [HideInInspector]
    public bool FinishLap;
    [HideInInspector]
    public float steer;
    /// <summary>
    /// Throttle input. A negative value brakes, or drives backwards while the car is in gear 0.
    /// </summary>
    private float accel;
    [HideInInspector]
    public float slipgrounded = 1;
    [HideInInspector]
    public bool brake;
    private bool shiftMotor;
    [HideInInspector]
    public bool shift;
    /// <summary>
    /// Index into carSetting.gears. It starts at 1, the first forward gear.
    /// </summary>
    [HideInInspector]
    public int currentGear = 1;

    [HideInInspector]
    public float speed;
    [HideInInspector]
    public float motorRPM;

    [HideInInspector]
    public float curTorque = 100;
    /// <summary>
    /// Nitro charge, kept between 0 and 100.
    /// </summary>
    [HideInInspector]
    public float powerShift = 100;
    private float torque = 100;
    private AudioSource audioSource;
    /// <summary>
    /// This starting value keeps the sudden-slowdown test in FixedUpdate false on the first step.
    /// </summary>
    float lastSpeed = -10;
    /// <summary>
    /// Torque multiplier looked up by motorRPM / efficiencyTableStep, so each entry covers 250 RPM.
    /// The index is clamped to 0..21 before use.
    /// </summary>
    float[] efficiencyTable = new float[] { 0.6f, 0.65f, 0.7f, 0.75f, 0.8f, 0.85f, 0.9f, 1.0f, 1.0f, 0.95f, 0.8f, 0.7f, 0.6f, 0.5f, 0.45f, 0.4f, 0.36f, 0.33f, 0.3f, 0.2f, 0.1f, 0.05f };
    float efficiencyTableStep = 250;

    float Pitch;
    /// <summary>
    /// Holds the previous step's Pitch, so a rising pitch can keep the high engine loop audible.
    /// </summary>
    float PitchDelay;

    float shiftTime;
    /// <summary>
    /// A Time.timeSinceLevelLoad value; ShiftUp and ShiftDown do nothing before it.
    /// </summary>
    float shiftDelay;

    /// <summary>
    /// Per-wheel particle objects, indexed like wheels and created on each wheel's first ground
    /// contact.
    /// </summary>
    GameObject[] Particle = new GameObject[4];
    #endregion

    /// <summary>
    /// Smoothed target wheel RPM. A drive wheel that spins faster than this gets no motor torque.
    /// </summary>
    private float wantedRPM;
    /// <summary>
    /// Rotation copied from the last wheel handled without braking, and handed back to wheels that
    /// are being braked.
    /// </summary>
    private float w_rotate;
    private float slip;
    /// <summary>
    /// A collision with a non-vehicle sets this to 2, and it then drops by 0.1 per physics step,
    /// reaching 0 after 20 steps. While it is above 0, steering eases slowly instead of snapping.
    /// </summary>
    private float slip2;

    /// <summary>
    /// Rest rotation of the steering wheel model; FixedUpdate offsets it by steer.
    /// </summary>
    private Vector3 steerCurAngle;

    [HideInInspector]
    public AIVehicle AIVehicleScript;
    [HideInInspector]
    public GameUI GameUIScript;

    [HideInInspector]
    public float XSpeed;
    [HideInInspector]
    public float XBraking;
    [HideInInspector]
    public float XSteering;

    /// <summary>
    /// Touch throttle values. FixedUpdate uses accelFwd when it is non-zero and accelBack
    /// otherwise.
    /// </summary>
    [HideInInspector]
    public float accelFwd;
    [HideInInspector]
    public float accelBack;

    /// <summary>
    /// Each wheel overwrites this in the FixedUpdate loop, so after the loop it holds the result
    /// for the last wheel, index 3.
    /// </summary>
    private bool isGrounded;

    private Rigidbody myRigidbody;
    /// <summary>
    /// Per-wheel record. startPos and pos_y hold the wheel's rest local position, rotation is the
    /// accumulated spin in degrees, and rotation2 is the smoothed steering yaw shown on the model.
    /// </summary>
    class WheelComponent
    {
        public Transform wheel, axle;
        public WheelCollider collider;
        public Vector3 startPos;
        public float rotation;
        public float rotation2;
        public float maxSteer;
        public bool drive;
        public float pos_y;

    }

    /// <summary>
    /// The order is fixed: 0 front right, 1 front left, 2 back right, 3 back left. Steering and
    /// braking tell front from back by these indices.
    /// </summary>
    private WheelComponent[] wheels;

    /// <summary>
    /// The created GameObject is used only to read the wheel's local position under this car and is
    /// left as a child.
    /// </summary>
    private WheelComponent SetWheelComponent(Transform wheel,WheelCollider WC,Transform axle,float maxSteer, bool drive)
	{
        WheelComponent component = new WheelComponent();
        // Placed at the wheel's world position under this car, so its localPosition gives the
        // wheel's rest offset in the car's frame.
        GameObject wheelGO = new GameObject(wheel.name + "WheelCollider");
        wheelGO.transform.parent = transform;
        wheelGO.transform.position = wheel.position;
        wheelGO.transform.eulerAngles = transform.eulerAngles;
        component.wheel = wheel;
        component.axle = axle;
        component.collider = WC;
        component.drive = drive;
        // This value caps how high the wheel model may rise in FixedUpdate.
        component.pos_y = wheelGO.transform.localPosition.y;
        component.maxSteer = maxSteer;
        component.startPos = wheelGO.transform.localPosition;

        return component;
    }

    private void OnEnable()
    {
        // Unity calls Awake before OnEnable, so GameUIScript has already been looked up. When the
        // main camera has no GameUI, the car is moved to local position (0, 0.5, 0).
        if (GameUIScript == null)
        {
            transform.localPosition = new Vector3(0, 0.5f, 0);
        }
    }

    void Awake()
    {
        // Each key joins a prefix to the CurrentCar index. A missing key reads as 0, which leaves
        // the matching setting unchanged.
        XSpeed = PlayerPrefs.GetFloat("CarSpeed" + PlayerPrefs.GetInt("CurrentCar").ToString());
        XBraking = PlayerPrefs.GetFloat("CarBraking" + PlayerPrefs.GetInt("CurrentCar").ToString());
        XSteering = PlayerPrefs.GetFloat("CarSteering" + PlayerPrefs.GetInt("CurrentCar").ToString());

        // Example: XSpeed 2 adds 10 to carPower for the player car (120 to 130), while a Hard AI
        // car gets 15*2+60 = 90 (120 to 210). A GameMode that matches no case leaves AI cars as
        // they are.
        if (vehicleMode == VehicleMode.MyCar)
		{
            carSetting.carPower += (5 * XSpeed);
            carSetting.brakePower += (5000 * XBraking);
            carSetting.maxSteerAngle += (XSteering * 3f);
        }
        else if (vehicleMode == VehicleMode.AICar)
		{
			switch (PlayerPrefs.GetString("GameMode"))
			{
                case "Easy":
                    carSetting.carPower += (10 * XSpeed + 20);
                    carSetting.brakePower += (5000 * XBraking - 500);
                    carSetting.maxSteerAngle += (XSteering * 3f);
                    break;
                case "Medium":
                    carSetting.carPower += (10 * XSpeed + 30);
                    carSetting.brakePower += (5000 * XBraking - 1000);
                    carSetting.maxSteerAngle += (XSteering * 3f + 0.5f);
                    break;
                case "Hard":
                    carSetting.carPower += (15 * XSpeed + 60);
                    carSetting.brakePower += (5000 * XBraking - 1200);
                    carSetting.maxSteerAngle += (XSteering * 3f + 1f);
                    Debug.Log("carSetting: " + carSetting.carPower);
                    break;
            }
        }

        // The main camera may carry no GameUI. When this stays null, Update and FixedUpdate skip
        // all input handling.
        GameUIScript = Camera.main.GetComponent<GameUI>();
        AIVehicleScript = transform.GetComponent<AIVehicle>();

        myRigidbody = transform.GetComponent<Rigidbody>();


        // The wheels are built after the bonuses above, so each wheel's maxSteer already includes
        // the steering bonus. All four wheels, back ones included, get the same maxSteer.
        wheels = new WheelComponent[4];
        wheels[0] = SetWheelComponent(carWheels.wheels.frontRight, carWheels.wheels.frontRightWC, carWheels.wheels.frontRightAxle, carSetting.maxSteerAngle, carWheels.wheels.frontWheelDrive);
        wheels[1] = SetWheelComponent(carWheels.wheels.frontLeft, carWheels.wheels.frontLeftWC, carWheels.wheels.frontLeftAxle, carSetting.maxSteerAngle, carWheels.wheels.frontWheelDrive);
        wheels[2] = SetWheelComponent(carWheels.wheels.backRight, carWheels.wheels.backRightWC, carWheels.wheels.backRightAxle, carSetting.maxSteerAngle, carWheels.wheels.backWheelDrive);
        wheels[3] = SetWheelComponent(carWheels.wheels.backLeft, carWheels.wheels.backLeftWC, carWheels.wheels.backLeftAxle, carSetting.maxSteerAngle, carWheels.wheels.backWheelDrive);

        if (carSetting.carSteer)
        {
            steerCurAngle = carSetting.carSteer.localEulerAngles;
        }

        foreach (var w in wheels)
        {
            WheelCollider wc = w.collider;
            wc.suspensionDistance = carWheels.setting.Distance;
            // JointSpring and WheelFrictionCurve are structs, so each is read, changed and
            // assigned back. Changing only the copy would not reach the collider.
            JointSpring spring = wc.suspensionSpring;
            spring.spring = carSetting.springs;
            spring.damper = carSetting.dampers;

            wc.suspensionSpring = spring;

            wc.radius = carWheels.setting.Radius;
            wc.mass = carWheels.setting.Weight;

            // Forward and sideways friction share carSetting.stiffness, while the curve points are
            // fixed here.
            WheelFrictionCurve friction = wc.forwardFriction;
            friction.asymptoteValue = 5000.0f;
            friction.extremumSlip = 2.0f;
            friction.asymptoteSlip = 20.0f;
            friction.stiffness = carSetting.stiffness;
            wc.forwardFriction = friction;

            friction = wc.sidewaysFriction;
            friction.asymptoteValue = 7500.0f;
            friction.asymptoteSlip = 2.0f;
            friction.stiffness = carSetting.stiffness;
            wc.sidewaysFriction = friction;
        }
    }

    /// <summary>
    /// Moves up one gear unless already at the top, then locks both shift directions for 1 second.
    /// Example: after an upshift at time 10, every call made before time 11 returns at once.
    /// </summary>
    public void ShiftUp()
    {
        float ctime = Time.timeSinceLevelLoad;
        if (ctime < shiftDelay)
            return;

        if (currentGear < carSetting.gears.Length - 1)
        {
            currentGear++;
            shiftDelay = ctime + 1;
        }
    }

    /// <summary>
    /// A downshift locks shifting for only 0.1 seconds, and gear 0 (reverse) is the floor.
    /// </summary>
    public void ShiftDown()
    {
        float ctime = Time.timeSinceLevelLoad;
        if (ctime < shiftDelay)
            return;

        if (currentGear > 0)
        {
            currentGear--;
            shiftDelay = ctime + 0.1f;
        }
    }

    /// <summary>
    /// FinishLap is set only if finishRace is already true; FixedUpdate then holds the brakes.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("FinishColldier"))
        {
            if (finishRace)
            {
                FinishLap = true;
            }
        }
    }

    /// <summary>
    /// Only the player car vibrates, and only when VibrationActive is 0. Hitting anything whose
    /// root has no VehicleControl sets slip2, so steering eases slowly for a while.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
	{
        if (vehicleMode == VehicleMode.MyCar)
        {
            if (PlayerPrefs.GetInt("VibrationActive") == 0)
            {
                Handheld.Vibrate();
            }
        }

        carSounds.carCollision.Play();

        if (!collision.transform.root.GetComponent<VehicleControl>())
            slip2 = 2;

        //reduces car rolling over  
        myRigidbody.angularVelocity = new Vector3(-myRigidbody.angularVelocity.x * 0.5f, myRigidbody.angularVelocity.y * 0.5f, -myRigidbody.angularVelocity.z * 0.5f);
        myRigidbody.velocity = new Vector3(myRigidbody.velocity.x, myRigidbody.velocity.y * 0.5f, myRigidbody.velocity.z);
    }

	/// <summary>
	/// Returns the grounding flag of the last wheel, as set by the most recent FixedUpdate.
	/// </summary>
	public bool IsGrounded()
	{
        return isGrounded;
    }

    /// <summary>
    /// Touch steering target, which Update reads while the button UI is shown.
    /// </summary>
    [HideInInspector]
    public float steerAmount;

    void Update()
	{
        // Keeps the shadow flat and turning with the car's yaw only, offset by 90 degrees,
        // whatever the car's pitch or roll.
        shadow.rotation = Quaternion.Euler( 90f, transform.eulerAngles.y + 90f, 0f);

        if (GameUIScript)
		{
            if (vehicleMode == VehicleMode.MyCar)
			{
                if (GameUIScript.gameStart)
                {
                    // Steering rates scale with the AxleSteerCon preference. Example with
                    // AxleSteerCon 1 and deltaTime 0.02: steer returns to centre by 0.2 per frame
                    // but moves toward steerAmount by only 0.1.
                    if (controMode == ControlMode.touch)
                    {
                        if (GameUIScript.ButtonsUI.gameObject.activeSelf)
                        {
                            if (steerAmount == 0)
                            {
                                steer = Mathf.MoveTowards(steer, 0.0f, Time.deltaTime * (10.0f * PlayerPrefs.GetFloat("AxleSteerCon")));
                            }
                            else
                            {
                                steer = Mathf.MoveTowards(steer, steerAmount, Time.deltaTime * (5.0f * PlayerPrefs.GetFloat("AxleSteerCon")));
                            }
                        }
                        else if (GameUIScript.WheelSteerUI.gameObject.activeSelf)
                        {
                            // The steering wheel control eases more slowly than the buttons, using
                            // rates 6 and 2 instead of 10 and 5.
                            if (TouchControlsKit.InputManager.GetAxis("steeringWheel", "Horizontal") == 0)
                            {
                                steer = Mathf.MoveTowards(steer, 0.0f, Time.deltaTime * 6.0f * PlayerPrefs.GetFloat("AxleSteerCon"));
                            }
                            else
                            {
                                steer = Mathf.MoveTowards(steer, TouchControlsKit.InputManager.GetAxis("steeringWheel", "Horizontal"), Time.deltaTime * 2.0f * PlayerPrefs.GetFloat("AxleSteerCon"));
                            }
                        }
                        else if (GameUIScript.AccelUI.gameObject.activeSelf)
                        {
                            // Tilt steering targets twice the device's x acceleration and uses the
                            // fastest rate, 15.
                            steer = Mathf.MoveTowards(steer, Input.acceleration.x * 2, Time.deltaTime * 15 * PlayerPrefs.GetFloat("AxleSteerCon"));
                        }
                    }
                }
            }
        }
    }

    void FixedUpdate()
    {
        // Speed is the velocity magnitude times 2.7, and the thresholds below (5, 10, 25, 50, 100)
        // use this scaled value. Example: a magnitude of 10 gives a speed of 27.
        speed = myRigidbody.velocity.magnitude * 2.7f;

        // A drop of more than 10 in one step, such as 60 to 45, sets slip to lastSpeed / 15 = 4,
        // but only while slip is under 10.
        if ((speed < lastSpeed - 10) && (slip < 10))
            slip = lastSpeed / 15;

        lastSpeed = speed;

        if (slip2 != 0)
            slip2 = Mathf.MoveTowards(slip2, 0, 0.1f);

        myRigidbody.centerOfMass = carSetting.shiftCentre;
        if (GameUIScript)
        {

            if (vehicleMode == VehicleMode.MyCar && GameUIScript.gameStart)
            {
                if (controMode == ControlMode.simple)
                {
                    // Cleared on every step, so releasing a key stops throttle, brake and nitro at
                    // once.
                    accel = 0;
                    brake = false;
                    shift = false;
                    //KEYBOARD CONTROL

                    if (carWheels.wheels.frontWheelDrive || carWheels.wheels.backWheelDrive)
                    {
                        // Steering follows the axis by at most 0.2 per physics step instead of
                        // jumping to it.
                        steer = Mathf.MoveTowards(steer, Input.GetAxis("Horizontal"), 0.2f);
                        accel = Input.GetAxis("Vertical");

                        brake = Input.GetButton("Jump");
                        shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
                    }

                    // Page up and page down shift only with the manual gearbox. With the automatic
                    // gearbox, the logic further down shifts instead.
                    if (!carSetting.automatic)
                    {
                        if (Input.GetKeyDown("page up"))
                        {
                            ShiftUp();
                        }
                        if (Input.GetKeyDown("page down"))
                        {
                            ShiftDown();
                        }
                    }
                }
                else if (controMode == ControlMode.touch)
                {
                    brake = false;
                    if (accelFwd != 0)
                    {
                        accel = accelFwd;
                    }
                    else
                    {
                        accel = accelBack;
                    }
                }
            }
            else if (vehicleMode == VehicleMode.AICar && GameUIScript.gameStart)
            {
                shift = false;
                steer = AIVehicleScript.steer;
                accel = AIVehicleScript.accel;
                brake = AIVehicleScript.brake;
            }
            else
            {
                // Steering is held at 0 here. The player's throttle is still read, and an AI car
                // gets accel 1 once areYouReady is 0. Because the brake is forced on below, this
                // throttle feeds the low-gear braking RPM rather than motor torque.
                steer = 0;
                shift = false;

                if (vehicleMode == VehicleMode.MyCar)
                {
                    if (controMode == ControlMode.simple)
                    {
                        accel = Input.GetAxis("Vertical");
                    }
                    else
                    {
                        accel = accelFwd;
                    }
                }
                else
                {
                    if (GameUIScript.areYouReady == 0)
                    {
                        accel = 1;
                    }
                }
            }

            // The brakes hold the car until the race starts, and again once both finishRace and
            // FinishLap are set.
            if (!GameUIScript.gameStart || (finishRace && FinishLap))
            {
                brake = true;
            }

            if (finishRace)
            {

                // An AI car stops driving as soon as finishRace is set, without waiting for
                // FinishLap.
                if (vehicleMode == VehicleMode.AICar)
                {
                    accel = 0;
                    steer = 0;
                    brake = true;
                    shift = false;
                }
            }

            if (GameUIScript.gameFinish && vehicleMode == VehicleMode.MyCar)
            {
                accel = 0;
                steer = 0;
                brake = true;
                shift = false;
            }
        }
        if (!carWheels.wheels.frontWheelDrive && !carWheels.wheels.backWheelDrive)
        {
            accel = 0;
        }

        if (carSetting.carSteer)
        {
            // The steering wheel model turns -40 degrees around its local z for each unit of
            // steer, so steer 1 gives -40.
            carSetting.carSteer.localEulerAngles = new Vector3(steerCurAngle.x, steerCurAngle.y, steerCurAngle.z + ((steer / 3) * -120));
        }

        // Automatic gearbox. Below speed 5, pulling back in gear 1 drops into reverse, and pushing
        // forward in reverse selects gear 1. Above speed 10, with throttle and no brake, it shifts
        // up past shiftUpRPM. Below shiftDownRPM it shifts down, but this branch never goes below
        // gear 1.
        if (carSetting.automatic && (currentGear == 1) && (accel < 0))
        {
            if (speed < 5)
            {
                ShiftDown();
            }
        }
        else if (carSetting.automatic && (currentGear == 0) && (accel > 0))
        {
            if (speed < 5)
            {
                ShiftUp();
            }
        }
        else if (carSetting.automatic && (motorRPM > carSetting.shiftUpRPM) && (accel > 0) && (speed > 10) && !brake)
        {
            ShiftUp();
        }
        else if (carSetting.automatic && (motorRPM < carSetting.shiftDownRPM) && (currentGear > 1))
        {
            ShiftDown();
        }

        // Below speed 25 on the ground, throttle adds a torque around the car's local x axis,
        // opposite in sign to accel.
        if (isGrounded && speed < 25)
        {
            myRigidbody.AddRelativeTorque(-accel * 20000, 0, 0);
        }

        // In reverse, the sign of accel is flipped while speed is below gears[0] * -10, which is
        // 100 with the default ratio. This happens before the wheel loop, so pulling back in
        // reverse counts as positive throttle and is not treated as braking. The negative ratio
        // still turns it into backward torque.
        if (currentGear == 0)
        {
            if (speed < carSetting.gears[0] * -10)
            {
                accel = -accel;
            }
        }

        #region Brake And Reverser Lights Controller
        // Intensity moves by 0.5 per step, so each light fades fully in or out over 16 steps. A
        // light is disabled only when its intensity is exactly 0. Brake lights also glow when the
        // car is nearly stopped.
        foreach (Light light in carLights.brakeLights)
        {
            if (brake || (accel < 0) || (speed < 1))
            {
                light.intensity = Mathf.MoveTowards(light.intensity, 8f, 0.5f);
            }
            else
            {
                light.intensity = Mathf.MoveTowards(light.intensity, 0f, 0.5f);
            }
            light.enabled = light.intensity != 0;
        }

        foreach (Light light in carLights.reverseLights)
        {
            if ( (speed > 2) && (currentGear == 0) ) {
                light.intensity = Mathf.MoveTowards(light.intensity, 8, 0.5f);
            }
            else
            {
                light.intensity = Mathf.MoveTowards(light.intensity, 0, 0.5f);
            }
            light.enabled = light.intensity != 0;
        }
        #endregion

        // Exponential smoothing toward 5500 * accel, keeping 90% of the old value each step. With
        // accel held at 1, wantedRPM climbs 550, 1045, 1490 and so on toward 5500.
        wantedRPM = 5500 * accel * 0.1f + wantedRPM * 0.9f;

        float rpm = 0;
        int motorizedWheels = 0;

        int wheelIdx = 0;

        foreach (var w in wheels)
        {
            WheelCollider wc = w.collider;

            if (w.drive)
            {
                // While braking in reverse or gear 1, engine RPM comes from throttle times idleRPM
                // instead of wheel spin, so the engine can rev while the car is held.
                if (brake && currentGear < 2)
                {
                    rpm += accel * carSetting.idleRPM;
                }
                else
                {
                    rpm += wc.rpm;
                }
                motorizedWheels++;
            }

            // Negative throttle brakes all four wheels, while the brake input on its own brakes
            // only the back wheels (2 and 3).
            if (brake || (accel < 0))
            {
                if ((accel < 0) || ((brake) && ((w == wheels[2]) || (w == wheels[3]))))
                {
                    // Brake plus forward throttle drives slip toward 3. Otherwise slip eases
                    // toward 1 while moving and toward 0 when nearly stopped.
                    if (brake && (accel > 0))
                    {
                        slip = Mathf.Lerp(slip, 3f, (accel) * 0.01f);
                    }
                    else if (speed > 1)
                    {
                        slip = Mathf.Lerp(slip, 1.0f, (0.002f));
                    }
                    else
                    {
                        slip = Mathf.Lerp(slip, 0.0f, 0.02f);
                    }

                    // With wantedRPM at 0, the torque pass below cuts motor torque on any drive
                    // wheel that is turning.
                    wantedRPM = 0;
                    wc.brakeTorque = carSetting.brakePower;
                    w.rotation = w_rotate;
                }

            }
            else
            {
                // Coasting with no throttle applies a light brakeTorque of 1000, and any throttle
                // releases it.
                wc.brakeTorque = accel == 0 ? 1000 : 0;
                // Above speed 100, slip eases toward slipgrounded plus the steering amount;
                // otherwise it eases toward slipgrounded. At speed 0 it eases toward 0.01.
                slip = speed > 0 ? (speed > 100 ? Mathf.Lerp(slip, slipgrounded + Mathf.Abs(steer), 0.02f) : Mathf.Lerp(slip, slipgrounded, 0.02f)) : Mathf.Lerp(slip, 0.01f, 0.02f);
                w_rotate = w.rotation;
            }

            // Nitro needs all of these at once: gear above 1, speed above 50, an almost straight
            // wheel, and shiftMotor still set. Once powerShift runs out, shiftMotor clears, and it
            // stays off until powerShift refills past 20.
            if (shift && (currentGear > 1) && (speed > 50) && shiftMotor && (Mathf.Abs(steer) < 0.2f))
            {
                // This block runs once per wheel, so each physics step drains powerShift by 4 * 10
                // * deltaTime, and a full charge of 100 lasts 2.5 seconds. The zero check comes
                // before the decrement, so the latch clears on the step after the charge reaches
                // 0.
                if (powerShift == 0)
                {
                    shiftMotor = false;
                }
                powerShift = Mathf.MoveTowards(powerShift, 0, Time.deltaTime * 10f);

                if (!carSounds.nitro.isPlaying)
                    carSounds.nitro.GetComponent<AudioSource>().Play();

                // Once powerShift is 0, torque goes back to carPower even while shift is held.
                curTorque = (powerShift > 0) ? carSetting.shiftPower : carSetting.carPower;
                carParticles.shiftParticle1.emissionRate = Mathf.Lerp(carParticles.shiftParticle1.emissionRate, (powerShift > 0) ? 50 : 0, Time.deltaTime * 10);
                carParticles.shiftParticle2.emissionRate = Mathf.Lerp(carParticles.shiftParticle2.emissionRate, (powerShift > 0) ? 50 : 0, Time.deltaTime * 10);
            }
            else
            {
                // The refill also runs once per wheel, at 4 * 5 = 20 per second. An empty charge
                // is full again after 5 seconds, and nitro re-arms just after 1 second, once the
                // charge passes 20.
                if (powerShift > 20)
                {
                    shiftMotor = true;
                }
                powerShift = Mathf.MoveTowards(powerShift, 100, Time.deltaTime * 5f);
                curTorque = carSetting.carPower;
                carParticles.shiftParticle1.emissionRate = Mathf.Lerp(carParticles.shiftParticle1.emissionRate, 0, Time.deltaTime * 10);
                carParticles.shiftParticle2.emissionRate = Mathf.Lerp(carParticles.shiftParticle2.emissionRate, 0, Time.deltaTime * 10);
            }

            // wc.rpm times 360/60 gives degrees per second, so 100 rpm spins the model 600 degrees
            // per second. The result is wrapped to 0..360.
            w.rotation = Mathf.Repeat(w.rotation + Time.deltaTime * wc.rpm * 360.0f / 60.0f, 360.0f);
            // The visible steering yaw closes 10% of the gap to the collider's steerAngle on each
            // step.
            w.rotation2 = Mathf.Lerp(w.rotation2, wc.steerAngle, 0.1f);
            w.wheel.localRotation = Quaternion.Euler(w.rotation, w.rotation2, 0.0f);

            Vector3 pos = w.wheel.localPosition;

            if (wc.GetGroundHit(out WheelHit hit))
			{
			    #region particle
			    if (carParticles.brakeParticlePerfab)
			    {
			        // Created the first time this wheel touches ground while a prefab is set. It
			        // is parented to the car and given a fully 3D AudioSource.
			        if (Particle[wheelIdx] == null)
			        {
			            Particle[wheelIdx] = Instantiate(carParticles.brakeParticlePerfab, w.wheel.position, Quaternion.identity);
			            Particle[wheelIdx].name = "WheelParticle";
			            Particle[wheelIdx].transform.parent = this.transform;
			            Particle[wheelIdx].AddComponent<AudioSource>();
			            Particle[wheelIdx].GetComponent<AudioSource>().spatialBlend = 1;
			        }

			        ParticleSystem pSystem = Particle[wheelIdx].GetComponent<ParticleSystem>();
			        bool grounded = false;

			        // If several entries share a tag, the last match sets grounded, the sound and
			        // the colour. A surface with no matching entry leaves grounded false.
			        for (int i = 0; i < carSetting.hitGround.Length; i++)
			        {
			            if (hit.collider.CompareTag(carSetting.hitGround[i].tag))
			            {
			                grounded = carSetting.hitGround[i].grounded;
			                // The skid sound plays while braking or sliding sideways by more than
			                // 0.5. The rolling sound is swapped in only after the source has
			                // stopped playing, so a skid clip is not cut short.
			                if ((brake || Mathf.Abs(hit.sidewaysSlip) > 0.5f) && (speed > 1))
			                {
			                    Particle[wheelIdx].GetComponent<AudioSource>().clip = carSetting.hitGround[i].brakeSound;
			                }
			                else if ((Particle[wheelIdx].GetComponent<AudioSource>().clip != carSetting.hitGround[i].groundSound) && !Particle[wheelIdx].GetComponent<AudioSource>().isPlaying)
			                {
			                    Particle[wheelIdx].GetComponent<AudioSource>().clip = carSetting.hitGround[i].groundSound;
			                }

			                pSystem.startColor = carSetting.hitGround[i].brakeColor;
			            }
			        }

			        // Rolling on a grounded surface takes priority. Otherwise, braking or sideways
			        // slip over 0.6 makes only the back wheels emit, or all wheels when accel is
			        // negative, at volume speed / 60 capped at 1, which is full volume at speed
			        // 60.
			        if (grounded && (speed > 5) && !brake)
			        {
			            pSystem.enableEmission = true;
			            Particle[wheelIdx].GetComponent<AudioSource>().volume = 0.5f;
			            if (!Particle[wheelIdx].GetComponent<AudioSource>().isPlaying)
			                Particle[wheelIdx].GetComponent<AudioSource>().Play();

			        }
			        else if ((brake || (Mathf.Abs(hit.sidewaysSlip) > 0.6f)) && (speed > 1))
			        {
			            if ((accel < 0) || ((brake || (Mathf.Abs(hit.sidewaysSlip) > 0.6f)) && ((w == wheels[2]) || (w == wheels[3]))))
			            {
			                if (!Particle[wheelIdx].GetComponent<AudioSource>().isPlaying)
			                    Particle[wheelIdx].GetComponent<AudioSource>().Play();

			                pSystem.enableEmission = true;
			                Particle[wheelIdx].GetComponent<AudioSource>().volume = (Mathf.Clamp(speed / 60, 0, 1));
			            }
			        }
			        else
			        {
			            // When neither case applies, emission stops and the sound fades by 10
			            // times deltaTime per step.
			            pSystem.enableEmission = false;
			            Particle[wheelIdx].GetComponent<AudioSource>().volume = Mathf.Lerp(Particle[wheelIdx].GetComponent<AudioSource>().volume, 0, Time.deltaTime * 10);
			        }
			    }
			    #endregion

			    // Moves the wheel so its centre sits one radius above the contact point along the
			    // car's up axis. Dividing by lossyScale.x turns the world gap into local units
			    // using the x scale.
			    pos.y -= Vector3.Dot(w.wheel.position - hit.point, transform.TransformDirection(0, 1, 0) / transform.lossyScale.x) - wc.radius;
                // Clamped so the wheel never rises above its rest height pos_y or drops below -10.
                pos.y = Mathf.Clamp(pos.y, -10, w.pos_y);

                isGrounded = true;

            }
            else
			{
                isGrounded = false;
                if (Particle[wheelIdx] != null)
                {
                    ParticleSystem pSystem = Particle[wheelIdx].GetComponent<ParticleSystem>();
                    pSystem.enableEmission = false;
                }

                // In the air, the wheel hangs at its rest height minus the suspension Distance.
                // Each airborne wheel pushes the body down with a force of 5000, up to 20000 when
                // all four are off the ground.
                pos.y = w.startPos.y - carWheels.setting.Distance;

                myRigidbody.AddForce(Vector3.down * 5000);
            }

			wheelIdx++;

            // Closing half the gap on each step smooths the visual suspension.
            w.wheel.localPosition = Vector3.Lerp(w.wheel.localPosition, pos, 0.5f);
        }

        // Averages over the drive wheels. With no drive wheels, rpm stays 0.
        if (motorizedWheels > 1)
        {
            rpm = rpm / motorizedWheels;
        }

        // motorRPM keeps 95% of its value and adds 5% of the averaged wheel rpm times the gear
        // ratio, taken as a positive number. Any value above 5500 is set back to 5200.
        motorRPM = 0.95f * motorRPM + 0.05f * Mathf.Abs(rpm * carSetting.gears[currentGear]);
        if (motorRPM > 5500)
        {
            motorRPM = 5200;
        }

        // Example: motorRPM 2000 gives index 8 and a factor of 1.0, while 5200 gives index 20 and
        // a factor of 0.1.
        int index = (int)(motorRPM / efficiencyTableStep);
        if (index >= efficiencyTable.Length)
            index = efficiencyTable.Length - 1;
        if (index < 0)
            index = 0;

        // Example: gear 1 (ratio 9), carPower 120 and a factor of 1.0 give 1080. In reverse, the
        // ratio of -10 makes the torque negative.
        float newTorque = curTorque * carSetting.gears[currentGear] * efficiencyTable[index];

        foreach (var w in wheels)
        {
            WheelCollider wc = w.collider;

            if (w.drive)
            {
                // A drive wheel already turning faster than wantedRPM gets no torque. Otherwise
                // torque builds as 90% of its previous value plus newTorque, so a steady newTorque
                // approaches ten times itself.
                if (Mathf.Abs(wc.rpm) > Mathf.Abs(wantedRPM))
                {
                    wc.motorTorque = 0;
                }
                else
                {
                    if (!brake && (accel != 0))
                    {
                        wc.motorTorque = wc.motorTorque * 0.9f + newTorque;
                    }
                }
            }
            // While braking, or while slip2 is above 0, the angle eases 2% per step toward full
            // lock. The back wheels always turn opposite to the front ones.
            if (brake || slip2 > 0)
            {
                if ((w == wheels[0]) || (w == wheels[1]))

                    wc.steerAngle = Mathf.Lerp(wc.steerAngle, steer * w.maxSteer, 0.02f);
                else
                    wc.steerAngle = Mathf.Lerp(wc.steerAngle, -steer * w.maxSteer, 0.02f);
            }
            else
            {
                // Steering shrinks with speed, since sCurve is speed / maxSteerAngle clamped to
                // 1..maxSteerAngle. With a 25-degree maximum, full lock stays 25 up to speed 25,
                // and at speed 100 it is 25 / 4 = 6.25.
                float sCurve = Mathf.Clamp((speed / carSetting.maxSteerAngle), 1, carSetting.maxSteerAngle);
                if ((w == wheels[0]) || (w == wheels[1]))
                    wc.steerAngle = steer * (w.maxSteer / sCurve);
                else
                    wc.steerAngle = -steer * (w.maxSteer / sCurve);
            }
        }

        // With default settings, Pitch is 1.2 at idleRPM 500 and 2.2 at shiftUpRPM 2500. It
        // reaches the floor of 1.0 only when motorRPM is 100 or less, and that value selects the
        // idle mix below.
        Pitch = Mathf.Clamp(1.2f + ((motorRPM - carSetting.idleRPM) / (carSetting.shiftUpRPM - carSetting.idleRPM)), 1.0f, 10.0f);

        shiftTime = Mathf.MoveTowards(shiftTime, 0, 0.1f);

        if (Pitch == 1.0f)
        {
            carSounds.IdleEngine.volume = Mathf.Lerp(carSounds.IdleEngine.volume, 1.0f, 0.1f);
            carSounds.LowEngine.volume = Mathf.Lerp(carSounds.LowEngine.volume, 0.5f, 0.1f);
            carSounds.HighEngine.volume = Mathf.Lerp(carSounds.HighEngine.volume, 0.0f, 0.1f);
        }
        else
        {
            // Idle loudness falls as pitch rises, aiming at 0 once Pitch reaches 1.8.
            carSounds.IdleEngine.volume = Mathf.Lerp(carSounds.IdleEngine.volume, 1.8f - Pitch, 0.1f);
            // The high engine loop takes over while pitch is rising or the throttle is pressed,
            // and only once shiftTime has reached 0. PitchDelay then stores this pitch for the
            // next comparison.
            if (((Pitch) > PitchDelay || (accel > 0)) && (shiftTime == 0))
            {
                carSounds.LowEngine.volume = Mathf.Lerp(carSounds.LowEngine.volume, 0.0f, 0.2f);
                carSounds.HighEngine.volume = Mathf.Lerp(carSounds.HighEngine.volume, 1.0f, 0.1f);
            }
            else
            {
                carSounds.LowEngine.volume = Mathf.Lerp(carSounds.LowEngine.volume, 0.5f, 0.1f);
                carSounds.HighEngine.volume = Mathf.Lerp(carSounds.HighEngine.volume, 0.0f, 0.2f);
            }

            carSounds.HighEngine.pitch = Pitch;
            carSounds.LowEngine.pitch = Pitch;

            PitchDelay = Pitch;
        }


    }

    private void OnDrawGizmos()
	{
        // Preview drawn only when showNormalGizmos is on and the game is not playing.
        if (!carSetting.showNormalGizmos || Application.isPlaying) return;

        var trs = Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale);
        // Gizmos are drawn in the car's own space, with its scale, so the box follows the car's
        // pose. The centre-of-mass sphere is divided by lossyScale.x because the matrix scales it
        // again.
        Gizmos.matrix = trs;
        Gizmos.color = new Color(1f, 0f, 0f, 0.5f);
        Gizmos.DrawCube(Vector3.zero, new Vector3(2, 1.5f, 5));

        Gizmos.DrawSphere(carSetting.shiftCentre / transform.lossyScale.x, 0.2f);
    }
}
