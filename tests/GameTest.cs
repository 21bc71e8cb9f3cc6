using System.IO;
using TouchControlsKit;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Lays out and loads the menu with the start's own builders, as the start does, with nothing saved
/// and no input held; tests drive it with the start's commands.
/// </summary>
public abstract class GameTest
{
	protected readonly StringWriter output = new StringWriter();

	protected GameTest()
	{
		PlayerPrefs.DeleteAll();
		Input.axes.Clear();
		Input.held.Clear();
		Input.touches.Clear();
		Input.acceleration = Vector3.zero;
		InputManager.SetAxis("steeringWheel", "Horizontal", 0);
		System.Console.SetOut(output);
		Scenes.Register();
		LoadMenu();
	}

	protected static void LoadMenu()
	{
		Host.LoadScene(0);
		Host.RunFrames(1);
	}

	/// <summary>Loads the race scene of level 0 and runs the 3 second countdown.</summary>
	protected static void StartRace()
	{
		Run("MainMenu.currentLevel 0");
		Host.LoadScene(3);
		Host.RunFrames(151);
	}

	protected static void Run(params string[] lines)
	{
		foreach (string line in lines) Program.Run(line);
	}

	protected static T Get<T>(string name) => Program.Find(name).GetComponent<T>();
	protected static string TextOf(string name) => Get<Text>(name).text;
	protected static bool Shown(string name) => Program.Find(name).activeSelf;
	protected static MainMenu Menu => Get<MainMenu>("MainMenu");
	protected static VehicleControl Car(string name) => Get<VehicleControl>(name);
	protected static AIVehicle Racer(string name) => Get<AIVehicle>(name);

	/// <summary>Puts a car on each waypoint after Point0 in turn, one frame each.</summary>
	protected static void DriveLap(string car)
	{
		for (int i = 1; i < 8; i++)
		{
			Get<Transform>(car).position = Get<Transform>("Point" + i).position + new Vector3(0, 0.5f, -2);
			Host.RunFrames(1);
		}
	}
}
