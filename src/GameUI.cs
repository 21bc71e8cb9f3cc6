using UnityEngine;

/// <summary>
/// Runs a race scene from the main camera: counts down to the start, shows the touch controls
/// chosen in the menu, ranks the racers, ends the race when the player finishes and saves the best
/// time, and passes the on-screen buttons to the player's car.
/// </summary>
public class GameUI : MonoBehaviour
{
    public float areYouReady = 3;
    public Transform ButtonsUI;
    public Transform WheelSteerUI;
    public Transform AccelUI;

    [HideInInspector]
    public bool gameStart;
    [HideInInspector]
    public bool gameFinish;
    [HideInInspector]
    public bool racerFinish;

    VehicleControl playerCar;
    AIVehicle[] racers;

    void Start()
    {
        string controlMode = PlayerPrefs.GetString("ControlMode");
        ButtonsUI.gameObject.SetActive(controlMode == "Buttons");
        WheelSteerUI.gameObject.SetActive(controlMode == "WheelSteer");
        AccelUI.gameObject.SetActive(controlMode == "Accel");

        foreach (VehicleControl car in FindObjectsOfType<VehicleControl>())
        {
            if (car.vehicleMode == VehicleMode.MyCar)
                playerCar = car;
        }
        racers = FindObjectsOfType<AIVehicle>();
    }

    void Update()
    {
        if (!gameStart)
        {
            areYouReady = Mathf.MoveTowards(areYouReady, 0, Time.deltaTime);
            gameStart = areYouReady == 0;
        }

        // Places follow progress: the highest timerNumber leads.
        System.Array.Sort(racers, (a, b) => b.timerNumber.CompareTo(a.timerNumber));
        for (int i = 0; i < racers.Length; i++)
        {
            racers[i].playerNumber = i + 1;
            racers[i].topTextActive = gameStart;
        }

        if (!gameFinish && playerCar.finishRace && playerCar.AIVehicleScript.currentLap > 0)
        {
            gameFinish = true;
            PlayerPrefs.SetFloat("BestTime" + PlayerPrefs.GetInt("CurrentLevelNumber"), playerCar.AIVehicleScript.playerBestTime);
        }
    }

    public void AccelForward(float amount)
    {
        playerCar.accelFwd = amount;
    }

    public void AccelBack(float amount)
    {
        playerCar.accelBack = -amount;
    }

    public void Steer(float amount)
    {
        playerCar.steerAmount = amount;
    }
}
