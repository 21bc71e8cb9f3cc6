/*
 * Drives the main menu through the start's text commands and checks what it saves in PlayerPrefs,
 * the funds held by DBManager, which panels are shown and what the UI elements hold. Each test
 * starts from the menu that GameTest's constructor loads with an empty save. Tests that need saved
 * values write them and then call LoadMenu again, so the menu's start reads them. The "frames n"
 * lines let frames run before values that change over time are read. Console output is captured,
 * so ads, sign-in calls and opened links are checked as logged lines. The tests share static state
 * such as PlayerPrefs, Input and the console, which is why the assembly runs them one at a time.
 */
using SIS;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
	[Fact]
	public void MenuStartRestoresTheSave()
	{
		// These are written before a second LoadMenu because the constructor's load already ran
		// with nothing saved.
		PlayerPrefs.SetString("GameMode", "Hard");
		PlayerPrefs.SetFloat("AxleSteerCon", 0.5f);
		PlayerPrefs.SetInt("QualitySettings", 3);
		PlayerPrefs.SetString("ControlMode", "Accel");
		PlayerPrefs.SetInt("AudioActive", 1);
		PlayerPrefs.SetInt("MusicActive", 1);
		PlayerPrefs.SetInt("VibrationActive", 1);
		PlayerPrefs.SetInt("Car2bodyTexture", 1);
		PlayerPrefs.SetInt("Car2bodyTexture1", 1);
		DBManager.SetFunds("MyMoney", 700);
		LoadMenu();

		Assert.True(Get<Toggle>("Hard").isOn);
		Assert.Equal(0.5f, Get<Slider>("axleSlider").value);
		Assert.True(Get<Toggle>("high").isOn);
		Assert.False(Get<Toggle>("low").isOn);
		Assert.True(Get<Toggle>("AccelMode").isOn);
		// AudioActive and VibrationActive set to 1 are expected to mean off: both toggles end up
		// unchecked and the volume is zero.
		Assert.False(Get<Toggle>("audioToggle").isOn);
		Assert.Equal(0, AudioListener.volume);
		Assert.True(Get<AudioSource>("MainMenu").mute);
		Assert.False(Get<Toggle>("vibrationToggle").isOn);
		// Neither key was set by the test, so the menu is expected to write both while loading.
		Assert.Equal(1, PlayerPrefs.GetInt("BoughtCar0"));
		Assert.Equal(1, PlayerPrefs.GetInt("Car10tireTexture0"));
		// The texture name links the saved Car2bodyTexture value to the material actually shown on
		// Car2.
		Assert.Equal("Car2Body1", Get<Details>("Car2").bodyMat.GetTexture("_MainTex").name);
		Assert.Equal("700", TextOf("myMoneyText"));
		Assert.True(Get<Button>("Leaderboardbutton").interactable);
		Assert.True(Get<Button>("Achievementbutton").interactable);
	}

	[Fact]
	public void PanelsSwitch()
	{
		Run("MainMenu.CurrentPanel 2");
		Assert.True(Shown("CarGarage") && Shown("UpgradeCar"));
		Assert.False(Menu.GamePanels.MainMenu.gameObject.activeSelf || Shown("LevelChooser"));
		Run("MainMenu.CurrentPanel 3");
		Assert.True(Shown("LevelChooser"));
		Assert.False(Shown("CarGarage"));
		Run("MainMenu.SettingActive true");
		Assert.True(Shown("Settings"));
		// Settings is closed before returning to panel 0. The main panel is checked through
		// MainMenu's own GamePanels reference, not by its name.
		Run("MainMenu.SettingActive false", "MainMenu.CurrentPanel 0");
		Assert.False(Shown("Settings"));
		Assert.True(Menu.GamePanels.MainMenu.gameObject.activeSelf);
	}

	[Fact]
	public void GarageWrapsRoundTheCars()
	{
		// The current car at start is Car1, which is already owned, so its price text reads
		// Bought.
		Run("MainMenu.CurrentPanel 2", "frames 1");
		Assert.Equal("Car1", TextOf("carNameText"));
		Assert.Equal("Bought", TextOf("carPriceText"));
		// Going back from the first car wraps round to the last, Car10. Its 45000 price is shown
		// because it isn't owned, and the NewCar object is shown with it.
		Run("MainMenu.BackCar", "frames 1");
		Assert.Equal("Car10", TextOf("carNameText"));
		Assert.Equal("Price: 45000", TextOf("carPriceText"));
		Assert.True(Shown("Car10") && Shown("NewCar"));
		Assert.False(Shown("Car1"));
		// Two steps forward from Car10 wrap past Car1 to Car2. Browsing alone leaves the saved
		// CurrentCar at 0.
		Run("MainMenu.NextCar", "MainMenu.NextCar", "frames 1");
		Assert.Equal("Car2", TextOf("carNameText"));
		Assert.Equal(0, PlayerPrefs.GetInt("CurrentCar"));
	}

	[Fact]
	public void BuyingACarOwnsItAndTakesItsPrice()
	{
		// 6000 falling to 1000 means the second car costs 5000. Buying it also makes it CurrentCar
		// 1 and opens the upgrade view instead of the money panel.
		DBManager.SetFunds("MyMoney", 6000);
		Run("MainMenu.CurrentPanel 2", "MainMenu.NextCar", "MainMenu.BuyCar", "frames 1");
		Assert.Equal(1000, DBManager.GetFunds("MyMoney"));
		Assert.Equal(1, PlayerPrefs.GetInt("BoughtCar1"));
		Assert.True(Shown("UpgradeCar"));
		Assert.False(Shown("NotEnoughMoneyPanel"));
		Assert.Equal("Bought", TextOf("carPriceText"));
		Assert.Equal(1, PlayerPrefs.GetInt("CurrentCar"));
	}

	[Fact]
	public void BuyingWithoutMoneyOrTwiceOpensTheNotEnoughMoneyPanel()
	{
		// Funds stay at 9999, so the third car costs more than that, and no BoughtCar2 flag is
		// written.
		DBManager.SetFunds("MyMoney", 9999);
		Run("MainMenu.CurrentPanel 2", "MainMenu.NextCar", "MainMenu.NextCar", "MainMenu.BuyCar");
		Assert.True(Shown("NotEnoughMoneyPanel"));
		Assert.Equal(9999, DBManager.GetFunds("MyMoney"));
		Assert.Equal(0, PlayerPrefs.GetInt("BoughtCar2"));

		// Two BackCar steps from the third car return to the already owned first car. Buying it
		// again also opens the panel and charges nothing.
		Run("NotEnoughMoneyPanel.SetActive false", "MainMenu.BackCar", "MainMenu.BackCar", "MainMenu.BuyCar");
		Assert.True(Shown("NotEnoughMoneyPanel"));
		Assert.Equal(9999, DBManager.GetFunds("MyMoney"));
	}

	[Fact]
	public void UpgradesTakeTheirPricesAndRaiseTheSavedLevel()
	{
		// 6500 is spent exactly on one speed, one braking and one steering upgrade, since funds
		// end at zero. Each upgrade raises its saved level from 0 to 0.2.
		DBManager.SetFunds("MyMoney", 6500);
		Run("MainMenu.CurrentPanel 2", "MainMenu.SpeedUpgrade SpeedUpgradeSlider", "MainMenu.BrakingUpgrade BrakingUpgradeSlider",
			"MainMenu.SteeringUpgrade SteeringUpgradeSlider", "MainMenu.UpgradeText", "frames 2");
		Assert.Equal(0, DBManager.GetFunds("MyMoney"));
		Assert.Equal("0", TextOf("myMoneyText"));
		Assert.Equal(0.2f, PlayerPrefs.GetFloat("CarSpeed0"), 3);
		Assert.Equal(0.2f, PlayerPrefs.GetFloat("CarBraking0"), 3);
		Assert.Equal(0.2f, PlayerPrefs.GetFloat("CarSteering0"), 3);
		// 0.81 and 0.22 are the slider values expected for Car1 at speed level 0.2, read after the
		// UpgradeText call and two frames.
		Assert.Equal(0.81f, Get<Slider>("maxSpeedSlider").value, 3);
		Assert.Equal(0.22f, Get<Slider>("nitroSlider").value, 3);
		Assert.True(Get<Button>("buySpeed").interactable);
		Assert.Equal("Car1", TextOf("carName"));
	}

	[Fact]
	public void UpgradesLockAtTheCapAndNeedTheirPrice()
	{
		DBManager.SetFunds("MyMoney", 20000);
		// Starting from 0.8, one speed upgrade reaches the cap of 1, and buySpeed is then
		// disabled.
		PlayerPrefs.SetFloat("CarSpeed0", 0.8f);
		Run("frames 1", "MainMenu.SpeedUpgrade SpeedUpgradeSlider");
		Assert.Equal(1f, PlayerPrefs.GetFloat("CarSpeed0"));
		Assert.False(Get<Button>("buySpeed").interactable);
		// The funds check covers both speed calls: 3000 has gone from 20000 in total.
		Run("frames 1", "MainMenu.SpeedUpgrade SpeedUpgradeSlider", "MainMenu.UpgradeText");
		Assert.Equal(17000, DBManager.GetFunds("MyMoney"));
		Assert.False(Get<Button>("buySpeed").interactable);

		// 1999 is too little for steering. Braking takes 1500, leaving 499, and a second braking
		// buy is then refused.
		DBManager.SetFunds("MyMoney", 1999);
		Run("MainMenu.SteeringUpgrade SteeringUpgradeSlider");
		Assert.True(Shown("NotEnoughMoneyPanel"));
		Run("NotEnoughMoneyPanel.SetActive false", "MainMenu.BrakingUpgrade BrakingUpgradeSlider");
		Assert.Equal(499, DBManager.GetFunds("MyMoney"));
		Run("MainMenu.BrakingUpgrade BrakingUpgradeSlider");
		Assert.True(Shown("NotEnoughMoneyPanel"));
		// The refused steering purchase saved no level, so the key still reads 0.
		Assert.Equal(0, PlayerPrefs.GetFloat("CarSteering0"));
	}

	[Fact]
	public void StylesShowTheirPriceAndAreBought()
	{
		DBManager.SetFunds("MyMoney", 10000);
		// ChangeBodyText 1 previews body style 1 on Car2 at once. It makes its button, body2,
		// opaque and body1 half transparent, and shows the price 1000, but nothing is saved yet.
		Run("MainMenu.CurrentPanel 2", "MainMenu.NextCar", "MainMenu.ChangeBodyText 1");
		Assert.Equal("Car2Body1", Get<Details>("Car2").bodyMat.GetTexture("_MainTex").name);
		Assert.Equal(1f, Get<CanvasGroup>("body2").alpha);
		Assert.Equal(0.5f, Get<CanvasGroup>("body1").alpha);
		Assert.Equal("1000", TextOf("buybuttonTxt"));
		Assert.Equal(0, PlayerPrefs.GetInt("Car2bodyTexture"));
		Run("MainMenu.ChangeTireText 2");
		Assert.Equal("2000", TextOf("buybuttonTxt"));
		Assert.Equal("Car2Tire2", Get<Details>("Car2").tireMat.GetTexture("_MainTex").name);

		// BuyCustomization charges 2000, the amount the buy button showed, and saves both choices.
		// The button then shows 0, and the body button reads Bought.
		Run("MainMenu.BuyCustomization", "frames 1");
		Assert.Equal(8000, DBManager.GetFunds("MyMoney"));
		Assert.Equal(1, PlayerPrefs.GetInt("Car2bodyTexture"));
		Assert.Equal(2, PlayerPrefs.GetInt("Car2tireTexture"));
		Assert.Equal(1, PlayerPrefs.GetInt("Car2tireTexture2"));
		Assert.Equal("Bought", Program.Find("body2").transform.Find("Text").GetComponent<Text>().text);
		// An unowned tire style still shows its own price on its button.
		Assert.Equal("1500", Program.Find("tire4").transform.Find("Text").GetComponent<Text>().text);
		Assert.Equal("0", TextOf("buybuttonTxt"));
	}

	[Fact]
	public void StylePricesScaleWithTheCarPriceAndKeepIndexZero()
	{
		// The expected prices fit a step of the car price divided by 5 for bodies and by 10 for
		// tires, truncated before being multiplied by the style index. 1000 gives 200, 400 and
		// tire 5 at 500; 9 gives 1, 2 and 0, since 9 / 10 truncates to 0. Index 0 keeps its set
		// price of 7 both times.
		Details details = Get<Details>("Car3");
		details.bodyTextures[0].price = 7;
		details.SetTextureDefaultValue(1000);
		Assert.Equal(new[] { 7, 200, 400 }, System.Array.ConvertAll(details.bodyTextures, t => t.price));
		Assert.Equal(500, details.tireTextures[5].price);
		details.SetTextureDefaultValue(9);
		Assert.Equal(new[] { 7, 1, 2 }, System.Array.ConvertAll(details.bodyTextures, t => t.price));
		Assert.Equal(0, details.tireTextures[5].price);
	}

	[Fact]
	public void SettingsAreSaved()
	{
		// Each toggle line sets isOn first and then calls the handler with that toggle's name, so
		// the handler reads the new state.
		Run("MainMenu.QualitySetting 2", "axleSlider.value 0.4", "MainMenu.EditAxleSteer",
			"audioToggle.isOn false", "MainMenu.DisableAudioButton audioToggle",
			"musicToggle.isOn false", "MainMenu.DisableMusicButton musicToggle",
			"vibrationToggle.isOn false", "MainMenu.DisableVibration vibrationToggle",
			"WheelSteerMode.isOn true", "MainMenu.ControlModeWheelSteer WheelSteerMode",
			"Hard.isOn true", "MainMenu.GameModeHard Hard");
		Assert.True(Get<Toggle>("medium").isOn);
		Assert.False(Get<Toggle>("low").isOn);
		Assert.Equal(2, QualitySettings.level);
		Assert.Equal(0.4f, PlayerPrefs.GetFloat("AxleSteerCon"));
		Assert.Equal(0, AudioListener.volume);
		// Turning audio off saves 1 and mutes the menu's AudioSource, the same values
		// MenuStartRestoresTheSave loads.
		Assert.Equal(1, PlayerPrefs.GetInt("AudioActive"));
		Assert.True(Get<AudioSource>("MainMenu").mute);
		Assert.Equal(1, PlayerPrefs.GetInt("VibrationActive"));
		Assert.Equal("WheelSteer", PlayerPrefs.GetString("ControlMode"));
		Assert.Equal("Hard", PlayerPrefs.GetString("GameMode"));
		// Hard mode saves 3 laps, and Medium below saves 2.
		Assert.Equal(3, PlayerPrefs.GetInt("MaxLaps"));

		// Easy is switched off after Medium is chosen, and the saved mode stays Medium.
		Run("Medium.isOn true", "MainMenu.GameModeMedium Medium", "Easy.isOn false", "MainMenu.GameModeEasy Easy");
		Assert.Equal("Medium", PlayerPrefs.GetString("GameMode"));
		Assert.Equal(2, PlayerPrefs.GetInt("MaxLaps"));
	}

	[Fact]
	public void LevelChooserShowsLocksStarsAndBestTimes()
	{
		// With CurrentLevelUnlocked at 2, Level2 is expected to be enabled without a lock while
		// Level3 stays locked.
		PlayerPrefs.SetInt("CurrentLevelUnlocked", 2);
		PlayerPrefs.SetFloat("BestTime1", 75.5f);
		PlayerPrefs.SetInt("LevelStar1", 2);
		LoadMenu();
		Run("MainMenu.CurrentPanel 3", "MainMenu.currentLevel 1");
		Assert.Equal(1, PlayerPrefs.GetInt("CurrentLevelNumber"));
		// The chosen level is white and the others are dimmed to 0.3 grey.
		Assert.Equal(Color.white, Get<Image>("Level1").color);
		Assert.Equal(new Color(0.3f, 0.3f, 0.3f), Get<Image>("Level0").color);
		Assert.True(Get<Button>("Level2").enabled);
		Assert.False(Get<Button>("Level3").enabled);
		Assert.True(Shown("Level3Lock"));
		Assert.False(Shown("Level2Lock"));
		// With LevelStar1 at 2, star 2 is yellow and star 3 stays white.
		Assert.Equal(Color.yellow, Get<Image>("Level1Star2").color);
		Assert.Equal(Color.white, Get<Image>("Level1Star3").color);
		// 75.5 seconds shows as 01:15.50. A level with no best time shows an empty string.
		Assert.Equal("Best : 01:15.50", TextOf("Level1BestTime"));
		Assert.Equal("", TextOf("Level0BestTime"));
	}

	[Fact]
	public void FormatSecondsTruncatesToHundredths()
	{
		// Fractions are cut, not rounded: 75.509 gives .50 rather than .51. 3661.999 keeps .99
		// instead of rolling over to 61:02.00, and minutes are never folded into hours.
		FormatSecondsScript format = Get<FormatSecondsScript>("MainMenu");
		Assert.Equal("01:15.50", format.FormatSeconds(75.509f));
		Assert.Equal("61:01.99", format.FormatSeconds(3661.999f));
	}

	[Fact]
	public void RaceFadesShowsAnAdAndSwitchesOnceTheBarIsFull()
	{
		// Race is run twice, and only one interstitial line may appear in the log, so the second
		// call starts nothing more.
		Run("MainMenu.currentLevel 0", "MainMenu.Race", "MainMenu.Race");
		Assert.True(Get<Animator>("FadeBackGround").GetBool("FadeOut"));
		Run("frames 110");
		Assert.Contains("[ads] interstitial shown", output.ToString());
		// After 110 frames the scene is still the menu and the loading bar is only part way, so
		// the switch waits for the bar to fill.
		Assert.Equal(0, Host.loadedScene);
		float bar = Get<Slider>("loadingBar").value;
		Assert.InRange(bar, 0.01f, 0.99f);
		Run("frames 60");
		// Scene 3 is level 0's race scene, the same one StartRace loads.
		Assert.Equal(3, Host.loadedScene);
		Assert.Single(output.ToString().Split('\n'), l => l.Contains("interstitial"));
		Assert.NotNull(Get<GameUI>("MainCamera"));
	}

	[Fact]
	public void LevelEightLoadsSceneTwoAndNoAdsSkipsTheAd()
	{
		// No level is chosen here, and the race loads scene 2 instead of 3. The no_ads purchase
		// keeps the interstitial out of the log.
		DBManager.SetPurchase("no_ads");
		Run("MainMenu.Race", "frames 200");
		Assert.Equal(2, Host.loadedScene);
		Assert.DoesNotContain("interstitial", output.ToString());
	}

	[Fact]
	public void PlayGamesButtonsFollowSignInAndOpenTheUIs()
	{
		// SignOut disables both buttons and SignIn enables them again. The two UIs are then
		// checked by their log lines.
		Run("MainMenu.SignOut");
		Assert.False(Get<Button>("Leaderboardbutton").interactable);
		Assert.False(Get<Button>("Achievementbutton").interactable);
		Run("MainMenu.SignIn");
		Assert.True(Get<Button>("Achievementbutton").interactable);
		Run("MainMenu.ClickLeaderboard", "MainMenu.ClickAchievement");
		Assert.Contains("[play games] leaderboard UI", output.ToString());
		Assert.Contains("[play games] achievements UI", output.ToString());
	}

	[Fact]
	public void SignInReportsBestTimesStarsAndTheFreestyleScore()
	{
		// Best times are reported in milliseconds, so 72.5 seconds becomes 72500 for level 3.
		// Level 0's time of 1 second is expected not to be reported.
		PlayerPrefs.SetFloat("BestTime0", 1f);
		PlayerPrefs.SetFloat("BestTime3", 72.5f);
		PlayerPrefs.SetFloat("BestTime8", 50f);
		PlayerPrefs.SetInt("LevelStar2", 3);
		PlayerPrefs.SetInt("LevelStar4", 2);
		PlayerPrefs.SetInt("ScoreFreestyle", 40);
		LoadMenu();
		string log = output.ToString();
		Assert.Contains("score 72500 to YOUR_LEADERBOARD_ID_LEVEL_3", log);
		Assert.DoesNotContain("LEVEL_0", log);
		Assert.Contains("achievement YOUR_ACHIEVEMENT_ID_3", log);
		Assert.DoesNotContain("YOUR_ACHIEVEMENT_ID_5", log);
		Assert.Contains("score 40 to YOUR_LEADERBOARD_ID_MOST_COINS", log);
	}

	[Fact]
	public void LinksOpenTheirAddressesAndExitQuits()
	{
		// The quitting handler counts exit requests and is removed in finally, so later tests
		// don't see it.
		int quits = 0;
		System.Action quit = () => quits++;
		Application.quitting += quit;
		try
		{
			Run("MainMenu.ShareOnFacebook", "MainMenu.ClickRateButton", "MainMenu.ClickMoreButton", "MainMenu.ClickExitButton");
			Assert.Contains("[open] https://www.facebook.com/carracing", output.ToString());
			Assert.Contains("[open] market://details?id=com.studio.carracing", output.ToString());
			Assert.Contains("[open] market://search?q=pub:Studio", output.ToString());
			Assert.Equal(1, quits);
			// Escape on the garage panel leaves the count at 1; only on panel 0 does Escape raise
			// it to 2.
			Run("MainMenu.CurrentPanel 2", "input Escape 1", "frames 1", "input Escape 0");
			Assert.Equal(1, quits);
			Run("MainMenu.CurrentPanel 0", "input Escape 1", "frames 1");
			Assert.Equal(2, quits);
		}
		finally
		{
			Application.quitting -= quit;
		}
	}

	[Fact]
	public void EraseSaveDeletesEverythingAndReloadsTheDefaults()
	{
		DBManager.SetFunds("MyMoney", 500);
		DBManager.SetPurchase("no_ads");
		PlayerPrefs.SetFloat("CarSpeed0", 0.4f);
		// Hard is chosen first so that the reset back to Easy can be seen. Funds, the purchase and
		// the upgrade level are all expected to be cleared, while the DBManager instance remains
		// and the first car is owned again.
		Run("Hard.isOn true", "MainMenu.GameModeHard Hard", "MainMenu.EraseSave", "frames 1");
		Assert.Equal(0, DBManager.GetFunds("MyMoney"));
		Assert.False(DBManager.isPurchased("no_ads"));
		Assert.NotNull(DBManager.GetInstance());
		Assert.Equal(0, PlayerPrefs.GetFloat("CarSpeed0"));
		Assert.True(Get<Toggle>("Easy").isOn);
		Assert.False(Get<Toggle>("Hard").isOn);
		Assert.Equal(1, PlayerPrefs.GetInt("BoughtCar0"));
	}

	[Fact]
	public void MenuCameraCirclesAndASpinNarrowsIt()
	{
		// The camera is expected to orbit the origin: after 60 frames it has moved, but its
		// distance from the origin, taken before any frame ran, is unchanged to 3 places.
		Transform camera = Get<Transform>("MainCamera");
		float radius = camera.position.magnitude;
		Run("frames 50");
		Vector3 start = camera.position;
		Run("frames 10");
		float idle = Vector3.Distance(start, camera.position);
		Assert.True(idle > 0);
		Assert.Equal(radius, camera.position.magnitude, 3);

		// A touch alone keeps the field of view at 60. After SetAreaTouchValue true, the camera
		// moves more than ten times as far in 10 frames and the view narrows toward 50.
		Run("input touch 5,0", "frames 10");
		Assert.Equal(60, Get<Camera>("MainCamera").fieldOfView, 3);
		Run("MainCamera.SetAreaTouchValue true");
		start = camera.position;
		Run("frames 10");
		Assert.True(Vector3.Distance(start, camera.position) > 10 * idle);
		Run("frames 100");
		Assert.InRange(Get<Camera>("MainCamera").fieldOfView, 50, 50.5f);
		// Releasing the touch brings the view back toward 60.
		Run("input touch none", "frames 100");
		Assert.InRange(Get<Camera>("MainCamera").fieldOfView, 59.5f, 60);
	}
}
