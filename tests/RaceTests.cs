/*
 * Race integration tests that drive a loaded scene through string commands passed to Run, such as
 * menu calls, input axes, object positions and velocities, trigger events and frame counts, and
 * then assert on the VehicleControl, AIVehicle and GameUI fields. Most tests start with StartRace
 * and use DriveLap to cover a lap; Car, Racer, Get and Shown read the objects. Assertions depend
 * on the order of commands and how many frames run between them, so changing a frame count can
 * move a gear, place or timer past the value a test expects.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RaceTests : GameTest
{
	[Fact]
	public void CountdownControlsPlacesAndTheFinish()
	{
		// The wheel steering mode and level 0 are chosen in the menu before scene 3 loads, so only
		// the wheel UI is shown in the race.
		Run("WheelSteerMode.isOn true", "MainMenu.ControlModeWheelSteer WheelSteerMode", "MainMenu.currentLevel 0");
		Host.LoadScene(3);
		// After 149 frames the countdown still holds the race: the AI car brakes and place labels
		// stay hidden, and two more frames are enough to start it.
		Run("frames 149");
		GameUI ui = Get<GameUI>("MainCamera");
		Assert.False(ui.gameStart);
		Assert.True(Car("AICar1").brake);
		Assert.True(Shown("WheelSteerUI"));
		Assert.False(Shown("ButtonsUI") || Shown("AccelUI"));
		Assert.False(Racer("PlayerCar").topText.gameObject.activeSelf);

		// Moving AICar2 to z = 20, ahead of the others, makes it place 1, with the player second
		// and AICar1 third.
		Run("frames 2", "AICar2.position 0,0.5,20", "frames 2");
		Assert.True(ui.gameStart);
		Assert.Equal(1, Racer("AICar2").playerNumber);
		Assert.Equal("1", Racer("AICar2").topText.text);
		Assert.True(Racer("AICar2").topText.gameObject.activeSelf);
		Assert.Equal(new[] { 1, 2, 3 }, new[] { "AICar2", "PlayerCar", "AICar1" }.Select(n => Racer(n).playerNumber));

		DriveLap("PlayerCar");
		Run("PlayerCar.OnTriggerEnter Finish", "frames 2");
		Assert.True(ui.gameFinish);
		Assert.True(Car("PlayerCar").brake);
		float best = Racer("PlayerCar").playerBestTime;
		Assert.True(best > 0);
		Assert.Equal(best, PlayerPrefs.GetFloat("BestTime0"));
	}

	[Fact]
	public void KeyboardDrivesTheWheelsLightsAndSounds()
	{
		PlayerPrefs.SetFloat("CarSpeed0", 0.4f);
		PlayerPrefs.SetFloat("CarBraking0", 0.4f);
		PlayerPrefs.SetFloat("CarSteering0", 0.4f);
		// The 0.4 speed, braking and steering prefs must be set before StartRace to give the 122,
		// 10000 and 26.2 settings asserted below.
		StartRace();
		VehicleControl car = Car("PlayerCar");
		VehicleControl.ConnectWheel wheels = car.carWheels.wheels;
		Assert.Equal(122, car.carSetting.carPower, 3);
		Assert.Equal(10000, car.carSetting.brakePower, 3);
		Assert.Equal(26.2f, car.carSetting.maxSteerAngle, 3);

		Run("input Horizontal 1", "input Vertical 1", "frames 1");
		Assert.Equal(0.2f, car.steer, 3);
		// Front steer is 0.2 × 26.2 = 5.24 degrees and the back left wheel gets −5.24, the
		// opposite sign; torque is 122 × 9 × 0.6 = 658.8.
		Assert.Equal(0.2f * 26.2f, wheels.frontRightWC.steerAngle, 3);
		Assert.Equal(-0.2f * 26.2f, wheels.backLeftWC.steerAngle, 3);
		Assert.Equal(122 * 9 * 0.6f, wheels.frontLeftWC.motorTorque, 2);

		Run("input Horizontal 0", "PlayerCar.velocity 0,0,20", "frames 30");
		Assert.False(car.carLights.brakeLights[0].enabled);
		// Pitch follows the current RPM: at 1500 RPM it would be 1.2 + 1000 / 2000 = 1.7.
		Assert.Equal(1.2f + (car.motorRPM - 500) / 2000, car.carSounds.HighEngine.pitch, 3);
		Run("input LeftShift 1", "frames 1");
		Assert.Equal(150, car.curTorque);
		Assert.True(car.carSounds.nitro.isPlaying);

		Run("input LeftShift 0", "input Jump 1", "frames 1");
		// Braking with Jump loads the back wheels with the full 10000 brake power and leaves the
		// front wheels at zero.
		Assert.Equal(10000, wheels.backRightWC.brakeTorque);
		Assert.Equal(0, wheels.frontRightWC.brakeTorque);
		Assert.Equal(0.5f, car.carLights.brakeLights[0].intensity);
		Assert.True(car.carLights.brakeLights[0].enabled);

		Run("input Jump 0", "PlayerCar.velocity 0,0,-1", "input Vertical -1", "frames 100");
		Assert.Equal(0, car.currentGear);
		Assert.True(car.carLights.reverseLights[0].enabled);
	}

	[Fact]
	public void TouchButtonsWheelAndTiltSteerByTheSensitivity()
	{
		// The axle steer slider is set to 0.5 in the menu, and the touch, wheel and tilt steering
		// checks below expect the values that setting gives.
		Run("axleSlider.value 0.5", "MainMenu.EditAxleSteer");
		StartRace();
		VehicleControl car = Car("PlayerCar");
		Run("PlayerCar.controMode touch", "MainCamera.Steer 1", "MainCamera.AccelForward 1", "frames 4");
		Assert.Equal(0.2f, car.steer, 3);
		Assert.True(car.carWheels.wheels.frontRightWC.motorTorque > 0);
		Run("MainCamera.Steer 0", "frames 2");
		Assert.Equal(0, car.steer, 3);
		Run("MainCamera.AccelForward 0", "MainCamera.AccelBack 1", "frames 1");
		Assert.Equal(-1, car.accelBack);
		Assert.Equal(0, car.currentGear);

		// The steering wheel at −1 gives −0.1 after five frames, while a tilt of 0.25 gives 0.2.
		Run("ButtonsUI.SetActive false", "WheelSteerUI.SetActive true", "input steeringWheel.Horizontal -1", "frames 5");
		Assert.Equal(-0.1f, car.steer, 3);
		Run("WheelSteerUI.SetActive false", "AccelUI.SetActive true", "input acceleration 0.25,0,0", "frames 2");
		Assert.Equal(0.2f, car.steer, 3);
	}

	[Fact]
	public void GearboxShiftsAutomaticallyAndByHand()
	{
		StartRace();
		VehicleControl car = Car("PlayerCar");
		Run("input Vertical -1", "frames 1");
		Assert.Equal(0, car.currentGear);
		Run("input Vertical 1", "frames 1");
		Assert.Equal(0, car.currentGear);
		Run("frames 5");
		Assert.Equal(1, car.currentGear);
		Run("PlayerCar.velocity 0,0,20", "frames 60");
		Assert.Equal(2, car.currentGear);
		Run("PlayerCar.velocity 0,0,0", "frames 60");
		Assert.Equal(1, car.currentGear);

		// With automatic off, one page-up press shifts from gear 1 to 2, and a single page-down
		// press still leaves gear 2 after 50 frames.
		Run("PlayerCar.carSetting.automatic false", "input page up 1", "frames 1", "input page up 0");
		Assert.Equal(2, car.currentGear);
		Run("input page down 1", "frames 1", "input page down 0", "frames 45");
		Assert.Equal(2, car.currentGear);
		Run("frames 5");
		Assert.Equal(2, car.currentGear);
		// Two page-down presses in consecutive frames drop to gear 1, and one more after six
		// frames reaches 0.
		Run("input page down 1", "frames 1", "input page down 0", "input page down 1", "frames 1");
		Assert.Equal(1, car.currentGear);
		Run("input page down 0", "frames 6", "input page down 1", "frames 1");
		Assert.Equal(0, car.currentGear);
	}

	[Fact]
	public void AiCarsAreTunedSteerToTheirPointsAndFinish()
	{
		// Medium mode tunes the AI car to 150 power, 7000 brake and 25.5 steer, and sets the
		// player car's power to 120.
		Run("Medium.isOn true", "MainMenu.GameModeMedium Medium");
		StartRace();
		VehicleControl ai = Car("AICar1");
		Assert.Equal(150, ai.carSetting.carPower, 3);
		Assert.Equal(7000, ai.carSetting.brakePower, 3);
		Assert.Equal(25.5f, ai.carSetting.maxSteerAngle, 3);
		Assert.Equal(120, Car("PlayerCar").carSetting.carPower, 3);

		Run("AICar1.velocity 0,0,20", "AICar1.position 5,0.5,10", "frames 1");
		// AICar1 placed at x = 5 steers left, between −0.3 and −0.15, and its VehicleControl gets
		// the same steer value.
		Assert.InRange(Racer("AICar1").steer, -0.3f, -0.15f);
		Assert.Equal(Racer("AICar1").steer, ai.steer);
		DriveLap("AICar1");
		Assert.Equal("Point7", Racer("AICar1").currentPoint.name);
		Assert.True(ai.finishRace);
		Assert.True(Get<GameUI>("MainCamera").racerFinish);
		Assert.True(ai.brake);
		Assert.Equal(0, ai.steer);
	}

	[Fact]
	public void AiBrakesOnlyInFlaggedCurvesAtSpeed()
	{
		StartRace();
		AIVehicle ai = Racer("AICar1");
		// At 20 speed near Point1 the AI sets accel to minus its steer, so it brakes; at 10 speed
		// or at Point2 accel stays at 0.5.
		Run("AICar1.velocity 0,0,20", "frames 1", "AICar1.position 0,0.5,28", "frames 2");
		Assert.Equal("Point1", ai.currentPoint.name);
		Assert.True(ai.steer > 0.5f);
		Assert.Equal(-ai.steer, ai.accel);
		Run("AICar1.velocity 0,0,10", "frames 2");
		Assert.Equal(0.5f, ai.accel);
		Run("AICar1.position 30,0.5,28", "AICar1.velocity 0,0,20", "frames 1");
		Assert.Equal("Point2", ai.currentPoint.name);
		Assert.Equal(0.5f, ai.accel);
	}

	[Fact]
	public void AiRaysBrakeAndSwerveRoundRacersAndObstacles()
	{
		Run("MainMenu.currentLevel 0");
		Host.LoadScene(3);
		AIVehicle ai = Racer("AICar1");
		Run("frames 1");
		// With the track clear this steer is the baseline; the car or wall placed below must move
		// it by more than 0.04.
		float straight = ai.steer;
		Assert.False(ai.brake);

		Run("AICar2.position -6.5,0.5,-10", "frames 1");
		Assert.True(ai.brake);
		Assert.True(ai.steer > straight + 0.04f);

		// Only the "Collider" tag makes the wall an obstacle: once retagged "Untagged", one frame
		// later the AI stops braking.
		GameObject wall = new GameObject("Wall") { tag = "Collider" };
		wall.AddComponent<BoxCollider>().size = new Vector3(2, 2, 4);
		Run("AICar2.position 50,0.5,50", "Wall.position -1.5,1,-10", "frames 20");
		Assert.True(ai.brake);
		Assert.True(ai.steer < straight - 0.04f);

		Run("Wall.position -4,1,-9", "frames 60");
		Assert.True(ai.brake);
		Assert.Equal(straight, ai.steer, 2);
		wall.tag = "Untagged";
		Run("frames 1");
		Assert.False(ai.brake);
	}

	[Fact]
	public void StuckAiCarsAndOffCourseRacersArePutBack()
	{
		StartRace();
		// After 200 frames the stopped AICar1 is reset to (0, 1, 0), while AICar2, moving at 20,
		// keeps its position.
		Run("AICar1.position 50,0.5,50", "AICar2.position 0,0.5,60", "AICar2.velocity 0,0,20", "frames 200");
		Assert.Equal(new Vector3(0, 1, 0), Get<Transform>("AICar1").position);
		Assert.Equal(new Vector3(0, 0.5f, 60), Get<Transform>("AICar2").position);

		Run("AICar2.vehicleMode AIRacer", "frames 1");
		Assert.False(Racer("AICar2").wrongWay);
		// Off course, an AIRacer is flagged wrong way at once, then after 245 frames it is put
		// back at (0, 1, 0) and the flag clears.
		Run("AICar1.position 50,0.5,50", "AICar1.vehicleMode AIRacer", "frames 1");
		Assert.True(Racer("AICar1").wrongWay);
		Run("frames 245");
		Assert.Equal(new Vector3(0, 1, 0), Get<Transform>("AICar1").position);
		Assert.False(Racer("AICar1").wrongWay);
	}

	[Fact]
	public void FinishAfterTheLastPointCountsTheLap()
	{
		PlayerPrefs.SetFloat("BestTime0", 1000);
		StartRace();
		AIVehicle player = Racer("PlayerCar");
		// A finish trigger before the lap's points are driven adds no lap; the one after DriveLap
		// counts lap 1 with a 0.2 to 0.5 time.
		Run("PlayerCar.OnTriggerEnter Finish", "frames 1");
		Assert.Equal(0, player.currentLap);
		DriveLap("PlayerCar");
		Run("frames 10", "PlayerCar.OnTriggerEnter Finish", "frames 1");
		Assert.Equal(1, player.currentLap);
		Assert.InRange(player.playerLastTime, 0.2f, 0.5f);
		Assert.Equal(player.playerLastTime, player.playerBestTime);
		Assert.False(Car("PlayerCar").FinishLap);
	}

	[Fact]
	public void ASlowerLapKeepsTheSavedBest()
	{
		// The saved best of 0.1 is faster than any lap this test drives, so it stays in both the
		// racer and the prefs.
		PlayerPrefs.SetFloat("BestTime0", 0.1f);
		StartRace();
		DriveLap("PlayerCar");
		Run("PlayerCar.OnTriggerEnter Finish", "frames 2");
		Assert.Equal(0.1f, Racer("PlayerCar").playerBestTime);
		Assert.True(Racer("PlayerCar").playerLastTime > 0.1f);
		Assert.Equal(0.1f, PlayerPrefs.GetFloat("BestTime0"));
	}

	[Fact]
	public void CollisionsVibrateSoundSlipAndDampTheRoll()
	{
		StartRace();
		VehicleControl car = Car("PlayerCar");
		Rigidbody body = Get<Rigidbody>("PlayerCar");
		// The hit halves the upward velocity (4 to 2) and halves and negates the x and z spin: (1,
		// 2, 3) becomes (−0.5, 1, −1.5).
		Run("PlayerCar.angularVelocity 1,2,3", "PlayerCar.velocity 0,4,10", "PlayerCar.OnCollisionEnter Ground");
		Assert.Contains("[vibrate]", output.ToString());
		Assert.True(car.carSounds.carCollision.isPlaying);
		Assert.Equal(new Vector3(-0.5f, 1, -1.5f), body.angularVelocity);
		Assert.Equal(new Vector3(0, 2, 10), body.velocity);
		Run("input Horizontal 1", "frames 1");
		// The next frame after the hit, front and back wheels steer ±0.1, and from the frame after
		// that the back wheel mirrors the front.
		Assert.Equal(0.1f, car.carWheels.wheels.frontRightWC.steerAngle, 3);
		Assert.Equal(-0.1f, car.carWheels.wheels.backRightWC.steerAngle, 3);
		Run("frames 1");
		Assert.Equal(-car.carWheels.wheels.frontRightWC.steerAngle, car.carWheels.wheels.backRightWC.steerAngle, 3);

		PlayerPrefs.SetInt("VibrationActive", 1);
		Run("frames 25", "PlayerCar.OnCollisionEnter AICar1", "frames 1");
		// The output holds exactly one "[vibrate]" line, from the first hit, so this second hit,
		// after VibrationActive is set to 1, adds none.
		Assert.Single(output.ToString().Split('\n'), l => l.Contains("[vibrate]"));
		Assert.Equal(car.steer * 25 / Mathf.Clamp(car.speed / 25, 1, 25), car.carWheels.wheels.frontRightWC.steerAngle, 3);
	}

	[Fact]
	public void WheelsFollowTheGroundRaiseDustAndDropInTheAir()
	{
		StartRace();
		VehicleControl car = Car("PlayerCar");
		Transform wheel = car.carWheels.wheels.backRight;
		Run("PlayerCar.position 0,0.6,-10", "frames 10");
		// On the ground the back right wheel sits at local y = −0.2; in the air it drops to −0.3
		// and the dust stops.
		Assert.Equal(-0.2f, wheel.localPosition.y, 2);
		Assert.True(car.IsGrounded());

		Run("PlayerCar.velocity 0,0,10", "input Vertical 1", "frames 2");
		GameObject[] dust = Host.sceneObjects.Where(g => g.name == "WheelParticle" && g.transform.parent == car.transform).ToArray();
		Assert.Equal(4, dust.Length);
		Assert.True(dust[0].GetComponent<ParticleSystem>().enableEmission);
		Assert.Equal("Road", dust[0].GetComponent<AudioSource>().clip.name);
		Assert.True(dust[0].GetComponent<AudioSource>().isPlaying);

		Run("input Jump 1", "frames 1");
		// While braking, the third wheel's sound plays the Skid clip at volume 0.45.
		Assert.Equal("Skid", dust[2].GetComponent<AudioSource>().clip.name);
		Assert.Equal(0.45f, dust[2].GetComponent<AudioSource>().volume, 3);

		Run("input Jump 0", "PlayerCar.position 0,5,-10", "frames 10");
		Assert.Equal(-0.3f, wheel.localPosition.y, 2);
		Assert.False(car.IsGrounded());
		Assert.False(dust[0].GetComponent<ParticleSystem>().enableEmission);
	}
}
