using System;
using System.Collections.Generic;
using System.Reflection;
using SIS;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lays out the game's scenes as the scene files would: the menu (build index 0) and one race track
/// for the race scenes (build indexes 2 to 10), every serialized field set.
/// </summary>
public static class Scenes
{
	/// <summary>The panels of the scene, as the start's show lists them.</summary>
	public static readonly List<Transform> panels = new List<Transform>();

	/// <summary>
	/// Host calls Build with the build index of each scene it loads.
	/// </summary>
	public static void Register() => Host.sceneBuilder = Build;

	static void Build(int index)
	{
		// Cleared on every load, so show lists only the current scene's panels.
		panels.Clear();
		// Any index but 0 builds the race track.
		if (index == 0) Menu();
		else Race();
	}

	/// <summary>Fills a script's null object fields with new named children, nested serializable classes included.</summary>
	public static void Fill(object target, Transform parent)
	{
		foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			if (f.IsDefined(typeof(HideInInspector))) continue;
			Type t = f.FieldType;
			object value = f.GetValue(target);
			// Only null fields are filled, so anything set beforehand is kept and only its empty
			// members get children.
			if (value == null && typeof(Component).IsAssignableFrom(t))
				f.SetValue(target, Child(f.Name, parent, t));
			else if (value == null && t == typeof(GameObject))
				f.SetValue(target, Child(f.Name, parent, typeof(Transform)).gameObject);
			else if (t.IsSerializable && t.IsClass && t.IsNested && !t.IsArray && !t.IsGenericType)
			{
				// A nested class is created only when null; its children go under the same parent
				// as the script's.
				if (value == null) f.SetValue(target, value = Activator.CreateInstance(t));
				Fill(value, parent);
			}
		}
	}

	static Component Child(string name, Transform parent, Type type)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		// Asking for a Transform returns the one every new GameObject has, rather than adding a
		// second.
		return type == typeof(Transform) ? go.transform : go.AddComponent(type);
	}

	static T Child<T>(string name, Transform parent) where T : Component => (T)Child(name, parent, typeof(T));

	static Details.CustomizeTexture[] Textures(string name, int count)
	{
		Details.CustomizeTexture[] textures = new Details.CustomizeTexture[count];
		for (int i = 0; i < count; i++)
			textures[i] = new Details.CustomizeTexture { mTexture = new Texture { name = name + i } };
		return textures;
	}

	static void Menu()
	{
		GameObject root = new GameObject("MainMenu");
		root.AddComponent<AudioSource>();
		root.AddComponent<FormatSecondsScript>();
		MainMenu menu = root.AddComponent<MainMenu>();
		menu.GamePanels = new MainMenu.Panels();
		// GamePanels is filled first, so CarGarage and Settings exist to take the customize and
		// settings children.
		Fill(menu.GamePanels, root.transform);
		menu.customizePanel = new MainMenu.CustomizePanel();
		Fill(menu.customizePanel, menu.GamePanels.CarGarage);
		menu.settingPanel = new MainMenu.SettingsPanel();
		Fill(menu.settingPanel, menu.GamePanels.Settings);
		menu.carSettings = new MainMenu.CarSetting[10];
		menu.levelSettings = new MainMenu.LevelSetting[9];
		Fill(menu, root.transform);
		menu.packageName = "com.studio.carracing";
		menu.publisherName = "Studio";
		menu.GameLinkFacebook = "https://www.facebook.com/carracing";
		// These start not interactable, so show lists them as "button, off".
		menu.Leaderboardbutton.AddComponent<Button>().interactable = false;
		menu.Achievementbutton.AddComponent<Button>().interactable = false;
		foreach (FieldInfo f in typeof(MainMenu.CustomizePanel).GetFields())
			if (f.GetValue(menu.customizePanel) is Button b)
			{
				b.gameObject.AddComponent<CanvasGroup>();
				// Every such label is named Text, so show prints it as "ButtonName/Text".
				Child<Text>("Text", b.transform);
			}
		foreach (FieldInfo f in typeof(MainMenu.Panels).GetFields())
			panels.Add((Transform)f.GetValue(menu.GamePanels));
		menu.GamePanels.NewCar.gameObject.SetActive(false);
		menu.GamePanels.NotEnoughMoneyPanel.gameObject.SetActive(false);
		menu.GamePanels.Settings.gameObject.SetActive(false);

		for (int i = 0; i < menu.carSettings.Length; i++)
		{
			Details details = Child<Details>("Car" + (i + 1), menu.carRoot);
			details.bodyMat = new Material { name = details.name + "Body" };
			details.tireMat = new Material { name = details.name + "Tire" };
			details.bodyTextures = Textures(details.name + "Body", 3);
			details.tireTextures = Textures(details.name + "Tire", 6);
			// Prices rise by 5000 from Car1 at 0 to Car10 at 45000.
			menu.carSettings[i] = new MainMenu.CarSetting { Name = details.name, Car = details.transform, price = i * 5000, CarPower = new MainMenu.CarPowerClass() };
		}

		for (int i = 0; i < menu.levelSettings.Length; i++)
		{
			Button panel = Child<Button>("Level" + i, menu.GamePanels.LevelChooser);
			panel.image = panel.gameObject.AddComponent<Image>();
			menu.levelSettings[i] = new MainMenu.LevelSetting
			{
				panel = panel,
				stars = new MainMenu.StarClass { Star1 = Child<Image>("Level" + i + "Star1", panel.transform), Star2 = Child<Image>("Level" + i + "Star2", panel.transform), Star3 = Child<Image>("Level" + i + "Star3", panel.transform) },
				bestTime = Child<Text>("Level" + i + "BestTime", panel.transform),
				lockImage = Child<Image>("Level" + i + "Lock", panel.transform),
			};
		}

		// The tag lets Camera.main find it.
		GameObject camera = new GameObject("MainCamera") { tag = "MainCamera" };
		camera.transform.position = new Vector3(0, 2, -6);
		camera.AddComponent<Camera>();
		camera.AddComponent<CameraAround>().target = menu.carRoot;
		new GameObject("DBManager").AddComponent<DBManager>();
	}

	static void Race()
	{
		GameObject camera = new GameObject("MainCamera") { tag = "MainCamera" };
		camera.transform.position = new Vector3(0, 20, -40);
		camera.AddComponent<Camera>();
		GameUI ui = camera.AddComponent<GameUI>();
		Fill(ui, camera.transform);
		panels.AddRange(new[] { ui.ButtonsUI, ui.WheelSteerUI, ui.AccelUI });

		Transform path = new GameObject("AIContoller").AddComponent<RacePath>().transform;
		BoxCollider ground = new GameObject("Ground") { tag = "street" }.AddComponent<BoxCollider>();
		// The ground's top lies at y 0 and spans x -70 to 130 and z -100 to 100, well round the
		// track's x 0 to 60 and z -30 to 30.
		ground.center = new Vector3(30, -0.5f, 0);
		ground.size = new Vector3(200, 1, 200);

		// Eight points 30 apart round a 60 by 60 rectangle; the corners (odd points) are flagged for
		// braking. Every point is within 50 of the one before, the distance at which an AIRacer counts
		// as off course.
		Vector3[] spots = { new Vector3(0, 0, 0), new Vector3(0, 0, 30), new Vector3(30, 0, 30), new Vector3(60, 0, 30), new Vector3(60, 0, 0), new Vector3(60, 0, -30), new Vector3(30, 0, -30), new Vector3(0, 0, -30) };
		VehicleWay[] points = new VehicleWay[spots.Length];
		for (int i = 0; i < spots.Length; i++)
		{
			points[i] = Child<VehicleWay>("Point" + i, path);
			points[i].transform.position = spots[i];
			points[i].settingRace = new VehicleWay.SettingRace { brakeing = i % 2 == 1 };
		}
		// The last point leads back to the first, closing the loop: Point7 to Point0.
		for (int i = 0; i < points.Length; i++)
			points[i].way_next = points[(i + 1) % points.Length].transform;

		BoxCollider finish = new GameObject("Finish") { tag = "FinishColldier" }.AddComponent<BoxCollider>();
		finish.isTrigger = true;
		// The gate spans x -10 to 10 and y 0 to 4 across Point0.
		finish.center = new Vector3(0, 2, 0);
		finish.size = new Vector3(20, 4, 1);

		// The cars start behind Point0, staggered 6 apart and to the sides, all heading first for
		// Point0.
		Car("PlayerCar", VehicleMode.MyCar, new Vector3(0, 0.5f, -8), points[0].transform);
		Car("AICar1", VehicleMode.AICar, new Vector3(-4, 0.5f, -14), points[0].transform);
		Car("AICar2", VehicleMode.AICar, new Vector3(4, 0.5f, -20), points[0].transform);
	}

	static void Car(string name, VehicleMode mode, Vector3 position, Transform startPoint)
	{
		GameObject car = new GameObject(name) { tag = "Racer" };
		car.transform.position = position;
		car.AddComponent<Rigidbody>();
		BoxCollider box = car.AddComponent<BoxCollider>();
		box.center = new Vector3(0, 0.5f, 0);
		// The box spans x -1 to 1 and z -2 to 2; its bottom sits 0.5 above the ground.
		box.size = new Vector3(2, 1, 4);

		VehicleControl control = car.AddComponent<VehicleControl>();
		control.vehicleMode = mode;
		// Set before Fill, so Fill keeps these lights and the ground entry and fills only their
		// empty members.
		control.carLights = new VehicleControl.CarLights { brakeLights = new[] { Child<Light>("BrakeLight", car.transform) }, reverseLights = new[] { Child<Light>("ReverseLight", car.transform) } };
		VehicleControl.HitGround street = new VehicleControl.HitGround { grounded = true, brakeSound = new AudioClip { name = "Skid" }, groundSound = new AudioClip { name = "Road" } };
		control.carSetting = new VehicleControl.CarSetting { hitGround = new[] { street } };
		Fill(control, car.transform);
		control.carParticles.brakeParticlePerfab.AddComponent<ParticleSystem>();

		// Wheels sit at the corners, 0.4 above the ground, so their rays meet it.
		VehicleControl.ConnectWheel wheels = control.carWheels.wheels;
		Wheel(new Vector3(1, -0.1f, 1.5f), wheels.frontRight, wheels.frontRightAxle, wheels.frontRightWC);
		Wheel(new Vector3(-1, -0.1f, 1.5f), wheels.frontLeft, wheels.frontLeftAxle, wheels.frontLeftWC);
		Wheel(new Vector3(1, -0.1f, -1.5f), wheels.backRight, wheels.backRightAxle, wheels.backRightWC);
		Wheel(new Vector3(-1, -0.1f, -1.5f), wheels.backLeft, wheels.backLeftAxle, wheels.backLeftWC);

		AIVehicle racer = car.AddComponent<AIVehicle>();
		racer.startPoint = startPoint;
		Fill(racer, car.transform);
		// At the nose, scaled so that the side rays (10 local units out) start at the car's corners.
		racer.hitFront.localPosition = new Vector3(0, 0.5f, 2.1f);
		// 10 × 0.1 = 1, half the box's width; 2.1 puts it just past the nose at 2.
		racer.hitFront.localScale = new Vector3(0.1f, 1, 1);
	}

	static void Wheel(Vector3 position, Transform wheel, Transform axle, WheelCollider collider)
	{
		// Wheel, axle and collider share one local position.
		wheel.localPosition = axle.localPosition = collider.transform.localPosition = position;
	}
}
