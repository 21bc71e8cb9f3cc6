/*
 * Drives the main menu scene of a racing game. It switches between menu panels, lets the player
 * browse, buy and upgrade cars and buy body and tire textures, and picks a level, then loads it in
 * the background behind a loading bar. Almost all state lives in PlayerPrefs, read once in Awake
 * and written back from the UI callbacks; money goes through DBManager. Update recomputes the
 * garage display every frame and releases the scene load once the bar is full. Start activates the
 * Play Games platform and, once signed in, reports best times, star achievements and a freestyle
 * score.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using SIS;
using GooglePlayGames;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;

public class MainMenu : MonoBehaviour {

	/// <summary>
	/// Scene references for each menu panel, toggled on and off by CurrentPanel, BuyCar and the car
	/// browsing methods.
	/// </summary>
	[System.Serializable]
	public class Panels{
		public Transform MainMenu;
		public Transform CarGarage;
		public Transform NewCar;
		public Transform UpgradeCar;
		public Transform NotEnoughMoneyPanel;
		public Transform LevelChooser;
		public Transform Settings;
	}

	/// <summary>
	/// One entry per car in the garage, indexed by DefCarNumber; the index also builds the per-car
	/// PlayerPrefs keys "CarSpeed", "CarBraking", "CarSteering" and "BoughtCar".
	/// </summary>
	[System.Serializable]
	public class CarSetting{
		public string Name = "Car1";
		public Transform Car;
		public int price = 20000;
		/// <summary>
		/// Not set in the Inspector; Awake fills it from the "BoughtCar" key with the car's index,
		/// and BuyCar sets it on purchase.
		/// </summary>
		[HideInInspector]
		public bool Bought;
		/// <summary>
		/// Base stats that Update combines with the upgrade sliders to fill the garage stat bars.
		/// </summary>
		public CarPowerClass CarPower;
	}

	/// <summary>
	/// Quality toggles kept in sync by QualitySetting, in the order very low, low, medium, high for
	/// quality levels 0 to 3.
	/// </summary>
	[System.Serializable]
	public class SettingsPanel {
		public Toggle verylow;
		public Toggle low;
		public Toggle medium;
		public Toggle high;
	}
	/// <summary>
	/// Buttons and lock overlays for the texture shop; SetCustomizeValues and
	/// ChangeBodyText/ChangeTireText index the Details texture arrays by position, so three body
	/// and six tire slots are expected.
	/// </summary>
	[System.Serializable]
	public class CustomizePanel {
		public Button body1;
		public Button body2;
		public Button body3;
		public Button tire1;
		public Button tire2;
		public Button tire3;
		public Button tire4;
		public Button tire5;
		public Button tire6;
		public GameObject body1_lock;
		public GameObject body2_lock;
		public GameObject body3_lock;
		public GameObject tire1_lock;
		public GameObject tire2_lock;
		public GameObject tire3_lock;
		public GameObject tire4_lock;
		public GameObject tire5_lock;
		public GameObject tire6_lock;
		public Text buybuttonTxt;
		public Text carName;
	}

	/// <summary>
	/// Per-level card in the level chooser; locked starts true and Awake clears it for every index
	/// up to "CurrentLevelUnlocked".
	/// </summary>
	[System.Serializable]
	public class LevelSetting{
		public bool locked = true;
		public Button panel;
		public StarClass stars;
		public Text bestTime;
		public Image lockImage;
	}

	[System.Serializable]
	public class StarClass{
		public Image Star1;
		public Image Star2;
		public Image Star3;
	}

	/// <summary>
	/// Default values here only apply to new array entries in the Inspector; the scene's own values
	/// are what Update reads.
	/// </summary>
	[System.Serializable]
	public class CarPowerClass{
		public float maxSpeed = 80;
		public float braking = 1000;
		public float steering = 10;
	}

	public Panels GamePanels;
	public CarSetting[] carSettings;
	public LevelSetting[] levelSettings;
	public SettingsPanel settingPanel;
	public CustomizePanel customizePanel;
	public GameObject Leaderboardbutton;
	public GameObject Achievementbutton;

	public Transform carRoot;

	public Text myMoneyText;
	public Text coinMoneyText;
	public Text carNameText;
	public Text carPriceText;

	public Slider maxSpeedSlider;
	public Slider brakingSlider;
	public Slider nitroSlider;
	public Slider axleSlider;

	public Slider loadingBar;

	public Slider SpeedUpgradeSlider;
	public Slider BrakingUpgradeSlider;
	public Slider SteeringUpgradeSlider;

	public Button buySpeed;
	public Button buyBraking;
	public Button buySteering;

	public Toggle audioToggle;
	public Toggle musicToggle;
	public Toggle vibrationToggle;
	public Toggle ButtonMode;
	public Toggle WheelSteerMode;
	public Toggle AccelMode;
	public Toggle Easy;
	public Toggle Medium;
	public Toggle Hard;

	public Animator FadeBackGround;

	public string packageName;
	public string publisherName;
	public string GameLinkFacebook;
	
	/// <summary>
	/// Set from the int passed to CurrentPanel; Update checks it to decide whether the car price or
	/// "Bought" label is shown.
	/// </summary>
	ePanels activePanel;

	Vector3 CarPosition = new Vector3(-2.5f, 0.3f, 6.5f);
	[HideInInspector]
	public bool raceBool = true;

	/// <summary>
	/// The numeric order matters, since UI buttons pass ints to CurrentPanel that are cast straight
	/// to this enum.
	/// </summary>
	public enum ePanels{
		MenuPan,
		SettingsPan,
		CarGaragePan,
		LevelsPan
	}

	CarSetting DefCar;

	[HideInInspector]
	public int DefCarNumber;
	[HideInInspector]
	public int currentBodyTexture;
	[HideInInspector]
	public int currentTireTexture;
	int currentLevelNumber;

	[HideInInspector]
	public Rect healthBarRect;

	float menuLoadTime;
	/// <summary>
	/// Null until LoadLevelAsync starts a load; Update uses it as the signal to animate the loading
	/// bar.
	/// </summary>
	AsyncOperation sceneLoadingOperation;

	/// <summary>
	/// Each successful purchase costs 3000 and adds 0.2 to the slider. Starting from 0 it goes 0.2,
	/// 0.4, 0.6, 0.8, then about 1.0, where the &gt;= 0.9 check disables the button, so five
	/// purchases max it out. The new value is saved per car under "CarSpeed" plus the car index,
	/// and Update reloads the slider from that key every frame.
	/// </summary>
	public void SpeedUpgrade(Slider UpSlider){ //menu upgradeler
		if(UpSlider.value >= 0.9f)
			buySpeed.interactable = false;
		else{
			int myMoney = DBManager.GetFunds("MyMoney");
			// Funds are read and written through DBManager each time rather than cached, so the
			// displayed total is refreshed by RefreshMoneyText at the end of every path.
			if(myMoney >= 3000){ //upgrade price
				myMoney = myMoney - 3000;
				if(myMoney <= 0)
					myMoney = 0;
				DBManager.SetFunds("MyMoney", myMoney);
				UpSlider.value += 0.2f;
				if(UpSlider.value >= 0.9f)
					buySpeed.interactable = false;
				else
					buySpeed.interactable = true;

				PlayerPrefs.SetFloat("CarSpeed"+DefCarNumber.ToString(), UpSlider.value);
			}else
				GamePanels.NotEnoughMoneyPanel.gameObject.SetActive(true);
		}

		RefreshMoneyText();
	}

	/// <summary>
	/// Same scheme as SpeedUpgrade at 1500 per step, saved under "CarBraking" plus the car index.
	/// </summary>
	public void BrakingUpgrade(Slider UpSlider){
		if(UpSlider.value >= 0.9f)
			buyBraking.interactable = false;
		else{
			int myMoney = DBManager.GetFunds("MyMoney");
			if(myMoney >= 1500){ //upgrade price
				myMoney = myMoney - 1500;
				if(myMoney <= 0)
					myMoney = 0;
				DBManager.SetFunds("MyMoney", myMoney);
				UpSlider.value += 0.2f;
				
				if(UpSlider.value >= 0.9f)
					buyBraking.interactable = false;
				else
					buyBraking.interactable = true;
				
				PlayerPrefs.SetFloat("CarBraking"+DefCarNumber.ToString(), UpSlider.value);
			}else
				GamePanels.NotEnoughMoneyPanel.gameObject.SetActive(true);
		}

		RefreshMoneyText();
	}
	
	/// <summary>
	/// Same scheme as SpeedUpgrade at 2000 per step, saved under "CarSteering" plus the car index.
	/// </summary>
	public void SteeringUpgrade(Slider UpSlider){
		if(UpSlider.value >= 0.9f)
			buySteering.interactable = false;
		else{
			int myMoney = DBManager.GetFunds("MyMoney");
			if(myMoney >= 2000){ //upgrade price
				myMoney = myMoney - 2000;
				if(myMoney <= 0)
					myMoney = 0;
				DBManager.SetFunds("MyMoney", myMoney);
				UpSlider.value += 0.2f;

				if(UpSlider.value >= 0.9f)
					buySteering.interactable = false;
				else
					buySteering.interactable = true;
				
				PlayerPrefs.SetFloat("CarSteering"+DefCarNumber.ToString(), UpSlider.value);
			}else
				GamePanels.NotEnoughMoneyPanel.gameObject.SetActive(true);
		}
		
		RefreshMoneyText();
	}

	/// <summary>
	/// The three control-mode handlers only write when their toggle turns on, so in a toggle group
	/// the one being switched off writes nothing and the last one switched on wins.
	/// </summary>
	public void ControlModeButtons(Toggle toggle){
		if(toggle.isOn){
			PlayerPrefs.SetString("ControlMode", "Buttons");
		}
	}

	public void ControlModeWheelSteer(Toggle toggle){
		if(toggle.isOn){
			PlayerPrefs.SetString("ControlMode", "WheelSteer");
		}
	}

	public void ControlModeAccel(Toggle toggle){
		if(toggle.isOn){
			PlayerPrefs.SetString("ControlMode", "Accel");
		}
	}

	public void ShareOnFacebook(){
		Application.OpenURL(GameLinkFacebook);
	}

	public void SettingActive(bool active){
		GamePanels.Settings.gameObject.SetActive(active);
	}

	public void ClickRateButton(){
		Application.OpenURL ("market://details?id="+packageName);
	}
	
	public void ClickMoreButton(){
		Application.OpenURL ("market://search?q=pub:"+publisherName);
	}
	
	public void ClickExitButton(){
		Application.Quit ();
	}

	/// <summary>
	/// Both calls go to Social.Active, which Start sets to the Play Games platform; the buttons are
	/// only made interactable after sign-in by GPSDetails.
	/// </summary>
	public void ClickAchievement(){
		Social.ShowAchievementsUI();
	}
	
	public void ClickLeaderboard(){
		Social.ShowLeaderboardUI();
	}

	/// <summary>
	/// Applies body texture select to the shown car's Details component for preview, then puts the
	/// summed price of the chosen body and tire on the buy button. Select must be 0 to 2: the
	/// highlight switch only handles those and the price lookup indexes bodyTextures with it.
	/// </summary>
	public void ChangeBodyText(int select){
		carSettings[DefCarNumber].Car.gameObject.GetComponent<Details>().BodyChangeTextures(select);
		carSettings[DefCarNumber].Car.gameObject.GetComponent<Details>().bodyCurrentText = select;
		currentBodyTexture = select;
		customizePanel.buybuttonTxt.text = (carSettings[DefCarNumber].Car.gameObject.GetComponent<Details>().bodyTextures[currentBodyTexture].price + 
		                  carSettings[DefCarNumber].Car.gameObject.GetComponent<Details>().tireTextures[currentTireTexture].price).ToString();

		switch (select) {
		case 0:
			customizePanel.body1.GetComponent<CanvasGroup>().alpha = 1;
			customizePanel.body2.GetComponent<CanvasGroup>().alpha = 0.5f;
			customizePanel.body3.GetComponent<CanvasGroup>().alpha = 0.5f;
				break;
		case 1:
			customizePanel.body2.GetComponent<CanvasGroup>().alpha = 1;
			customizePanel.body3.GetComponent<CanvasGroup>().alpha = 0.5f;
			customizePanel.body1.GetComponent<CanvasGroup>().alpha = 0.5f;
			break;
		case 2:
			customizePanel.body3.GetComponent<CanvasGroup>().alpha = 1;
			customizePanel.body1.GetComponent<CanvasGroup>().alpha = 0.5f;
			customizePanel.body2.GetComponent<CanvasGroup>().alpha = 0.5f;
			break;
		}

		if(carSettings[DefCarNumber].Car.gameObject.GetComponent<Details>().bodyTextures[select].bought)
			PlayerPrefs.SetInt(carSettings[DefCarNumber].Name+"bodyTexture", select);
	}

	/// <summary>
	/// Tire counterpart of ChangeBodyText with six slots, 0 to 5; the chosen button gets full
	/// opacity and the other five 0.5.
	/// </summary>
	public void ChangeTireText(int select){
		carSettings[DefCarNumber].Car.gameObject.GetComponent<Details>().TireChangeTextures(select);
		carSettings[DefCarNumber].Car.gameObject.GetComponent<Details>().tireCurrentText = select;
		currentTireTexture = select;
		customizePanel.buybuttonTxt.text = (carSettings[DefCarNumber].Car.gameObject.GetComponent<Details>().bodyTextures[currentBodyTexture].price + 
		                                    carSettings[DefCarNumber].Car.gameObject.GetComponent<Details>().tireTextures[currentTireTexture].price).ToString();

		switch (select) {
		case 0:
			customizePanel.tire1.GetComponent<CanvasGroup>().alpha = 1;
			customizePanel.tire2.GetComponent<CanvasGroup>().alpha = 0.5f;
			customizePanel.tire3.GetComponent<CanvasGroup>().alpha = 0.5f;
			customizePanel.tire4.GetComponent<CanvasGroup>().alpha = 0.5f;
			customizePanel.tire5.GetComponent<CanvasGroup>().alpha = 0.5f;
			customizePanel.tire6.GetComponent<CanvasGroup>().alpha = 0.5f;
			break;
		case 1:
			customizePanel.tire1.GetComponent<CanvasGroup>().alpha = 0.5f;
			customizePanel.tire2.GetComponent<CanvasGroup>().alpha = 1;
			customizePanel.tire3.GetComponent<CanvasGroup>().alpha = 0.5f;
			customizePanel.tire4.GetComponent<CanvasGroup>().alpha = 0.5f;
			customizePanel.tire5.GetComponent<CanvasGroup>().alpha = 0.5f;
			customizePanel.tire6.GetComponent<CanvasGroup>().alpha = 0.5f;
			break;
		case 2:
			customizePanel.tire1.GetComponent<CanvasGroup>().alpha = 0.5f;
			customizePanel.tire2.GetComponent<CanvasGroup>().alpha = 0.5f;
			customizePanel.tire3.GetComponent<CanvasGroup>().alpha = 1;
			customizePanel.tire4.GetComponent<CanvasGroup>().alpha = 0.5f;
			customizePanel.tire5.GetComponent<CanvasGroup>().alpha = 0.5f;
			customizePanel.tire6.GetComponent<CanvasGroup>().alpha = 0.5f;
			break;
		case 3:
			customizePanel.tire1.GetComponent<CanvasGroup>().alpha = 0.5f;
			customizePanel.tire2.GetComponent<CanvasGroup>().alpha = 0.5f;
			customizePanel.tire3.GetComponent<CanvasGroup>().alpha = 0.5f;
			customizePanel.tire4.GetComponent<CanvasGroup>().alpha = 1;
			customizePanel.tire5.GetComponent<CanvasGroup>().alpha = 0.5f;
			customizePanel.tire6.GetComponent<CanvasGroup>().alpha = 0.5f;
			break;
		case 4:
			customizePanel.tire1.GetComponent<CanvasGroup>().alpha = 0.5f;
			customizePanel.tire2.GetComponent<CanvasGroup>().alpha = 0.5f;
			customizePanel.tire3.GetComponent<CanvasGroup>().alpha = 0.5f;
			customizePanel.tire4.GetComponent<CanvasGroup>().alpha = 0.5f;
			customizePanel.tire5.GetComponent<CanvasGroup>().alpha = 1;
			customizePanel.tire6.GetComponent<CanvasGroup>().alpha = 0.5f;
			break;
		case 5:
			customizePanel.tire1.GetComponent<CanvasGroup>().alpha = 0.5f;
			customizePanel.tire2.GetComponent<CanvasGroup>().alpha = 0.5f;
			customizePanel.tire3.GetComponent<CanvasGroup>().alpha = 0.5f;
			customizePanel.tire4.GetComponent<CanvasGroup>().alpha = 0.5f;
			customizePanel.tire5.GetComponent<CanvasGroup>().alpha = 0.5f;
			customizePanel.tire6.GetComponent<CanvasGroup>().alpha = 1;
			break;
		}

		// As with bodies, only a bought tire texture is stored as the car's saved choice.
		if(carSettings[DefCarNumber].Car.gameObject.GetComponent<Details>().tireTextures[select].bought)
			PlayerPrefs.SetInt(carSettings[DefCarNumber].Name+"tireTexture", select);
	}

	/// <summary>
	/// Switches the visible panel group. If "CurrentCar" differs from DefCarNumber, for example
	/// after browsing to an unbought car that Update never saved, the saved car is restored and
	/// made the only active car model before the panels change.
	/// </summary>
	public void CurrentPanel(int Panel){
		activePanel = (ePanels) Panel;

		if(DefCarNumber != PlayerPrefs.GetInt("CurrentCar")){
			DefCarNumber = PlayerPrefs.GetInt("CurrentCar");
			foreach(CarSetting carS in carSettings){ //every loop
				if(carS == carSettings[DefCarNumber]){ //your car
					carS.Car.gameObject.SetActive(true);
					DefCar = carS;
				}
				else{
					carS.Car.gameObject.SetActive(false);
				}
			}
		}
		switch (activePanel) {
		// The settings case turns off all four main groups; the Settings panel itself is shown
		// separately by SettingActive.
		case ePanels.MenuPan: //Menu
			GamePanels.MainMenu.gameObject.SetActive(true);
			GamePanels.CarGarage.gameObject.SetActive(false);
			GamePanels.LevelChooser.gameObject.SetActive(false);
			GamePanels.UpgradeCar.gameObject.SetActive(false);
			CarPosition = new Vector3(-6f, 0.3f, 6.5f);
			break;

		case ePanels.SettingsPan:
			GamePanels.MainMenu.gameObject.SetActive(false);
			GamePanels.CarGarage.gameObject.SetActive(false);
			GamePanels.LevelChooser.gameObject.SetActive(false);
			GamePanels.UpgradeCar.gameObject.SetActive(false);
			CarPosition = new Vector3(-6f, 0.3f, 6.5f);
			break;

		// UpgradeCar is turned on here regardless of whether the shown car is bought; NextCar,
		// BackCar and BuyCar set it from Bought afterwards.
		case ePanels.CarGaragePan: //Car Garage
			GamePanels.MainMenu.gameObject.SetActive(false);
			GamePanels.CarGarage.gameObject.SetActive(true);
			GamePanels.UpgradeCar.gameObject.SetActive(true);
			GamePanels.LevelChooser.gameObject.SetActive(false);
			CarPosition = new Vector3(-6f, 0.3f, 6.5f);
			break;
		case ePanels.LevelsPan: //Level Chooser
			GamePanels.MainMenu.gameObject.SetActive(false);
			GamePanels.CarGarage.gameObject.SetActive(false);
			GamePanels.LevelChooser.gameObject.SetActive(true);
			GamePanels.UpgradeCar.gameObject.SetActive(false);
			CarPosition = new Vector3(-6f, 0.3f, 6.5f);
			break;
		}
	}

	/// <summary>
	/// Refreshes the texture shop for the current car and enables each upgrade button while its
	/// saved level is at or below 0.9. A missing key reads as 0, so a car never upgraded has all
	/// three buttons enabled.
	/// </summary>
	public void UpgradeText(){ //upgrade text
		SetCustomizeValues(DefCarNumber);
		customizePanel.carName.text = carSettings[DefCarNumber].Name;
		if(PlayerPrefs.GetFloat("CarSpeed"+DefCarNumber.ToString()) <= 0.9f)
			buySpeed.interactable = true;
		else
			buySpeed.interactable = false;
		if(PlayerPrefs.GetFloat("CarBraking"+DefCarNumber.ToString()) <= 0.9f)
			buyBraking.interactable = true;
		else
			buyBraking.interactable = false;
		if(PlayerPrefs.GetFloat("CarSteering"+DefCarNumber.ToString()) <= 0.9f)
			buySteering.interactable = true;
		else
			buySteering.interactable = false;



	}

	/// <summary>
	/// Buys the shown car if funds cover its price and it is not already owned. The purchase is
	/// saved under "BoughtCar" plus the index and the upgrade panel is shown; Update then saves it
	/// as "CurrentCar" on the next frame. Any other case, including a car already owned, opens
	/// NotEnoughMoneyPanel.
	/// </summary>
	public void BuyCar(){
		
		int myMoney = DBManager.GetFunds("MyMoney");
		if((myMoney >= carSettings[DefCarNumber].price) && !carSettings[DefCarNumber].Bought){ //your car price
			PlayerPrefs.SetInt("BoughtCar"+DefCarNumber.ToString(), 1);
			myMoney = myMoney - carSettings[DefCarNumber].price; //your car price
			if(myMoney <= 0)
				myMoney = 0;
			DBManager.SetFunds("MyMoney", myMoney);
			carSettings[DefCarNumber].Bought = true;
			GamePanels.UpgradeCar.gameObject.SetActive(carSettings[DefCarNumber].Bought);
		}else
			GamePanels.NotEnoughMoneyPanel.gameObject.SetActive(true);

		RefreshMoneyText();
	}
	
	/// <summary>
	/// Buys the previewed body and tire together. SetCustomizeValues sets the price of any bought
	/// texture to zero, so an owned part adds nothing: with the body owned and a tire at 500,
	/// totalPrice is 0 + 500 = 500.
	/// </summary>
	public void BuyCustomization(){
		
		int totalPrice = carSettings[DefCarNumber].Car.gameObject.GetComponent<Details>().bodyTextures[currentBodyTexture].price + 
			carSettings[DefCarNumber].Car.gameObject.GetComponent<Details>().tireTextures[currentTireTexture].price;
		int myMoney = DBManager.GetFunds("MyMoney");
		if(myMoney >= totalPrice){
			myMoney = myMoney - totalPrice;
			if(myMoney <= 0)
				myMoney = 0;
			DBManager.SetFunds("MyMoney", myMoney);

			//Textures bought on
			carSettings[DefCarNumber].Car.gameObject.GetComponent<Details>().bodyTextures[currentBodyTexture].bought = true;
			carSettings[DefCarNumber].Car.gameObject.GetComponent<Details>().tireTextures[currentTireTexture].bought = true;

			// Saves the pair as the car's selection and marks both slots bought under keys like
			// Name + "bodyTexture" + index, which Awake reads back into the Details bought flags.
			PlayerPrefs.SetInt(carSettings[DefCarNumber].Name+"bodyTexture", currentBodyTexture);
			PlayerPrefs.SetInt(carSettings[DefCarNumber].Name+"tireTexture", currentTireTexture);
			PlayerPrefs.SetInt(carSettings[DefCarNumber].Name+"bodyTexture"+currentBodyTexture, 1);
			PlayerPrefs.SetInt(carSettings[DefCarNumber].Name+"tireTexture"+currentTireTexture, 1);

			// Re-run so the newly bought slots show "Bought", lose their locks and drop their
			// price to zero.
			SetCustomizeValues(DefCarNumber);
		}else
			GamePanels.NotEnoughMoneyPanel.gameObject.SetActive(true);
		
		RefreshMoneyText();
	}
	
	/// <summary>
	/// Moves to the next car, wrapping with Mathf.Repeat: with ten cars, index 9 + 1 = 10 becomes
	/// 0. The upgrade panel only shows for owned cars, and only the chosen car model stays active.
	/// </summary>
	public void NextCar(){
		DefCarNumber++;
		DefCarNumber = (int)Mathf.Repeat(DefCarNumber, carSettings.Length);
		GamePanels.UpgradeCar.gameObject.SetActive(carSettings[DefCarNumber].Bought);

		foreach(CarSetting carS in carSettings){ //every loop
			if(carS == carSettings[DefCarNumber]){ //your car
				carS.Car.gameObject.SetActive(true);
				DefCar = carS;
			}
			else{
				carS.Car.gameObject.SetActive(false);
			}
		}

		//load Textures
		SetCustomizeValues(DefCarNumber);

		ChangeBodyText(PlayerPrefs.GetInt(carSettings[DefCarNumber].Name+"bodyTexture", currentBodyTexture));
		ChangeTireText(PlayerPrefs.GetInt(carSettings[DefCarNumber].Name+"tireTexture", currentTireTexture));

	}

	/// <summary>
	/// Mirror of NextCar; Mathf.Repeat turns 0 - 1 = -1 into 9 when there are ten cars, so browsing
	/// wraps both ways.
	/// </summary>
	public void BackCar(){
		DefCarNumber--;
		DefCarNumber = (int)Mathf.Repeat(DefCarNumber, carSettings.Length);
		GamePanels.UpgradeCar.gameObject.SetActive(carSettings[DefCarNumber].Bought);

		foreach(CarSetting carS in carSettings){ //every loop
			if(carS == carSettings[DefCarNumber]){ //your car
				carS.Car.gameObject.SetActive(true);
				DefCar = carS;
			}
			else{
				carS.Car.gameObject.SetActive(false);
			}
		}

		//load Textures
		SetCustomizeValues(DefCarNumber);

		ChangeBodyText(PlayerPrefs.GetInt(carSettings[DefCarNumber].Name+"bodyTexture", currentBodyTexture));
		ChangeTireText(PlayerPrefs.GetInt(carSettings[DefCarNumber].Name+"tireTexture", currentTireTexture));

	}

	/// <summary>
	/// For each of three body and six tire slots, a bought texture shows "Bought", hides its lock
	/// and has its price set to zero in Details; an unbought one shows its price and lock. The
	/// zeroed prices are what make later price sums count only unbought parts.
	/// </summary>
	public void SetCustomizeValues(int carnumber){

		if(carSettings[carnumber].Car.gameObject.GetComponent<Details>().bodyTextures[0].bought){
			customizePanel.body1.transform.FindChild("Text").gameObject.GetComponent<Text>().text = "Bought";
			carSettings[carnumber].Car.gameObject.GetComponent<Details>().bodyTextures[0].price = 0;
			customizePanel.body1_lock.SetActive(false);
		}else{
			customizePanel.body1.transform.FindChild("Text").gameObject.GetComponent<Text>().text = carSettings[carnumber].Car.gameObject.GetComponent<Details>().bodyTextures[0].price.ToString();
			customizePanel.body1_lock.SetActive(true);
		}

		if(carSettings[carnumber].Car.gameObject.GetComponent<Details>().bodyTextures[1].bought){
			customizePanel.body2.transform.FindChild("Text").gameObject.GetComponent<Text>().text = "Bought";
			carSettings[carnumber].Car.gameObject.GetComponent<Details>().bodyTextures[1].price = 0;
			customizePanel.body2_lock.SetActive(false);
		}else{
			customizePanel.body2.transform.FindChild("Text").gameObject.GetComponent<Text>().text = carSettings[carnumber].Car.gameObject.GetComponent<Details>().bodyTextures[1].price.ToString();
			customizePanel.body2_lock.SetActive(true);
		}

		if(carSettings[carnumber].Car.gameObject.GetComponent<Details>().bodyTextures[2].bought){
			customizePanel.body3.transform.FindChild("Text").gameObject.GetComponent<Text>().text = "Bought";
			carSettings[carnumber].Car.gameObject.GetComponent<Details>().bodyTextures[2].price = 0;
			customizePanel.body3_lock.SetActive(false);
		}else{
			customizePanel.body3.transform.FindChild("Text").gameObject.GetComponent<Text>().text = carSettings[carnumber].Car.gameObject.GetComponent<Details>().bodyTextures[2].price.ToString();
			customizePanel.body3_lock.SetActive(true);
		}

		if(carSettings[carnumber].Car.gameObject.GetComponent<Details>().tireTextures[0].bought){
			customizePanel.tire1.transform.FindChild("Text").gameObject.GetComponent<Text>().text = "Bought";
			carSettings[carnumber].Car.gameObject.GetComponent<Details>().tireTextures[0].price = 0;
			customizePanel.tire1_lock.SetActive(false);
		}else{
			customizePanel.tire1.transform.FindChild("Text").gameObject.GetComponent<Text>().text = carSettings[carnumber].Car.gameObject.GetComponent<Details>().tireTextures[0].price.ToString();
			customizePanel.tire1_lock.SetActive(true);
		}

		if(carSettings[carnumber].Car.gameObject.GetComponent<Details>().tireTextures[1].bought){
			customizePanel.tire2.transform.FindChild("Text").gameObject.GetComponent<Text>().text = "Bought";
			carSettings[carnumber].Car.gameObject.GetComponent<Details>().tireTextures[1].price = 0;
			customizePanel.tire2_lock.SetActive(false);
		}else{
			customizePanel.tire2.transform.FindChild("Text").gameObject.GetComponent<Text>().text = carSettings[carnumber].Car.gameObject.GetComponent<Details>().tireTextures[1].price.ToString();
			customizePanel.tire2_lock.SetActive(true);
		}

		if(carSettings[carnumber].Car.gameObject.GetComponent<Details>().tireTextures[2].bought){
			customizePanel.tire3.transform.FindChild("Text").gameObject.GetComponent<Text>().text = "Bought";
			carSettings[carnumber].Car.gameObject.GetComponent<Details>().tireTextures[2].price = 0;
			customizePanel.tire3_lock.SetActive(false);
		}else{
			customizePanel.tire3.transform.FindChild("Text").gameObject.GetComponent<Text>().text = carSettings[carnumber].Car.gameObject.GetComponent<Details>().tireTextures[2].price.ToString();
			customizePanel.tire3_lock.SetActive(true);
		}

		if(carSettings[carnumber].Car.gameObject.GetComponent<Details>().tireTextures[3].bought){
			customizePanel.tire4.transform.FindChild("Text").gameObject.GetComponent<Text>().text = "Bought";
			carSettings[carnumber].Car.gameObject.GetComponent<Details>().tireTextures[3].price = 0;
			customizePanel.tire4_lock.SetActive(false);
		}else{
			customizePanel.tire4.transform.FindChild("Text").gameObject.GetComponent<Text>().text = carSettings[carnumber].Car.gameObject.GetComponent<Details>().tireTextures[3].price.ToString();
			customizePanel.tire4_lock.SetActive(true);
		}

		if(carSettings[carnumber].Car.gameObject.GetComponent<Details>().tireTextures[4].bought){
			customizePanel.tire5.transform.FindChild("Text").gameObject.GetComponent<Text>().text = "Bought";
			carSettings[carnumber].Car.gameObject.GetComponent<Details>().tireTextures[4].price = 0;
			customizePanel.tire5_lock.SetActive(false);
		}else{
			customizePanel.tire5.transform.FindChild("Text").gameObject.GetComponent<Text>().text = carSettings[carnumber].Car.gameObject.GetComponent<Details>().tireTextures[4].price.ToString();
			customizePanel.tire5_lock.SetActive(true);
		}

		if(carSettings[carnumber].Car.gameObject.GetComponent<Details>().tireTextures[5].bought){
			customizePanel.tire6.transform.FindChild("Text").gameObject.GetComponent<Text>().text = "Bought";
			carSettings[carnumber].Car.gameObject.GetComponent<Details>().tireTextures[5].price = 0;
			customizePanel.tire6_lock.SetActive(false);
		}else{
			customizePanel.tire6.transform.FindChild("Text").gameObject.GetComponent<Text>().text = carSettings[carnumber].Car.gameObject.GetComponent<Details>().tireTextures[5].price.ToString();
			customizePanel.tire6_lock.SetActive(true);
		}
	}


	/// <summary>
	/// Applies Unity quality level quality, with expensive changes applied as well, and saves it.
	/// For 0 to 3 exactly one settings toggle is turned on; any other value leaves the toggles as
	/// they were.
	/// </summary>
	public void QualitySetting(int quality){
		QualitySettings.SetQualityLevel(quality, true);
		PlayerPrefs.SetInt("QualitySettings", quality);
		if(quality == 0){
			settingPanel.verylow.isOn = true;
			settingPanel.low.isOn = false;
			settingPanel.medium.isOn = false;
			settingPanel.high.isOn = false;
		}
		if(quality == 1){
			settingPanel.verylow.isOn = false;
			settingPanel.low.isOn = true;
			settingPanel.medium.isOn = false;
			settingPanel.high.isOn = false;
		}
		if(quality == 2){
			settingPanel.verylow.isOn = false;
			settingPanel.low.isOn = false;
			settingPanel.medium.isOn = true;
			settingPanel.high.isOn = false;
		}
		if(quality == 3){
			settingPanel.verylow.isOn = false;
			settingPanel.low.isOn = false;
			settingPanel.medium.isOn = false;
			settingPanel.high.isOn = true;
		}
	}

	/// <summary>
	/// Stores the axle slider value; Awake treats a stored 0 as unset and replaces it with 1.
	/// </summary>
	public void EditAxleSteer(){
		PlayerPrefs.SetFloat("AxleSteerCon", axleSlider.value);
	}

	/// <summary>
	/// The stored flag is inverted: 0 means audio on and 1 means off, so a missing key, read as 0,
	/// starts with sound. Music and vibration below use the same convention.
	/// </summary>
	public void DisableAudioButton(Toggle toggle){
		if(toggle.isOn){
			AudioListener.volume = 1;
			PlayerPrefs.SetInt("AudioActive", 0);
		}
		else{
			AudioListener.volume = 0;
			PlayerPrefs.SetInt("AudioActive", 1);
		}
	}

	/// <summary>
	/// Mutes only the AudioSource on this menu object, leaving other sounds to
	/// AudioListener.volume.
	/// </summary>
	public void DisableMusicButton(Toggle toggle){
		if(toggle.isOn){
			GetComponent<AudioSource>().mute = false;
			PlayerPrefs.SetInt("MusicActive", 0);
		}
		else{
			GetComponent<AudioSource>().mute = true;
			PlayerPrefs.SetInt("MusicActive", 1);
		}
	}

	public void DisableVibration(Toggle toggle){
		if(toggle.isOn){
			PlayerPrefs.SetInt("VibrationActive", 0);
		}
		else{
			PlayerPrefs.SetInt("VibrationActive", 1);
		}
	}

	/// <summary>
	/// Clears every PlayerPrefs key, destroys the DBManager object and reloads scene 0, so Awake
	/// rebuilds all defaults from nothing.
	/// </summary>
	public void EraseSave(){
		PlayerPrefs.DeleteAll();
		Destroy(DBManager.GetInstance().gameObject);
		DefCarNumber = 0;
		Application.LoadLevel(0);
	}

	/// <summary>
	/// Each difficulty handler saves its mode name with a lap count: 2 laps for Easy and Medium, 3
	/// for Hard. Like the control modes, only the toggle turning on writes.
	/// </summary>
	public void GameModeEasy(Toggle toggle){
		if(toggle.isOn){
			PlayerPrefs.SetString("GameMode", "Easy");
			PlayerPrefs.SetInt("MaxLaps", 2);
		}
	}

	public void GameModeMedium(Toggle toggle){
		if(toggle.isOn){
			PlayerPrefs.SetString("GameMode", "Medium");
			PlayerPrefs.SetInt("MaxLaps", 2);
		}
	}

	public void GameModeHard(Toggle toggle){
		if(toggle.isOn){
			PlayerPrefs.SetString("GameMode", "Hard");
			PlayerPrefs.SetInt("MaxLaps", 3);
		}
	}

	/// <summary>
	/// raceBool blocks a second press from starting another fade and load; it is not reset here, so
	/// this runs once per scene load. The fade animation gets 1.5 seconds before loading begins.
	/// </summary>
	public void Race(){

		if(raceBool){
			raceBool = false;
			FadeBackGround.SetBool("FadeOut", true);
			StartCoroutine(LoadLevelGame(1.5f));
			}
	}
	
	IEnumerator LoadLevelGame(float waitTime){
		yield return new WaitForSeconds(waitTime);
		StartCoroutine(LoadLevelAsync());
	}

	/// <summary>
	/// Selects level current and redraws every card: the selected one is white and enabled with its
	/// lock hidden whatever its locked flag; others are grey and enabled only when unlocked. The
	/// selection is saved as "CurrentLevelNumber", which LoadLevelAsync maps to a scene.
	/// </summary>
	public void currentLevel(int current){

		for(int i = 0; i < levelSettings.Length; i++){ //every loop

			if(i == current){ //current level, selected
				currentLevelNumber = current;

				//Set panel
				levelSettings[i].panel.image.color =  Color.white;
				levelSettings[i].panel.enabled = true;
				levelSettings[i].lockImage.gameObject.SetActive(false);
				PlayerPrefs.SetInt("CurrentLevelNumber", currentLevelNumber);
			}
			else{
				if(!levelSettings[i].locked){ //no locked
					levelSettings[i].panel.image.color = new Color(0.3f, 0.3f, 0.3f);
					levelSettings[i].panel.enabled = true;
					levelSettings[i].lockImage.gameObject.SetActive(false);
				}
				else{
					levelSettings[i].panel.image.color = new Color(0.3f, 0.3f, 0.3f);
					levelSettings[i].panel.enabled = false;
					levelSettings[i].lockImage.gameObject.SetActive(true);
				}
			}

			// Stars and best time are drawn only when the card has a best-time label and a nonzero
			// time is saved; a star count of 2 colours stars one and two. Stars are only ever set
			// to yellow here, never cleared.
			if(levelSettings[i].bestTime){
				if(PlayerPrefs.GetFloat("BestTime"+i) != 0.0f){ //BestTime not equals 0
					
					if(PlayerPrefs.GetInt("LevelStar"+i) == 1){
						levelSettings[i].stars.Star1.color = Color.yellow;
					}
					else if (PlayerPrefs.GetInt("LevelStar"+i) == 2){
						levelSettings[i].stars.Star1.color = Color.yellow;
						levelSettings[i].stars.Star2.color = Color.yellow;
					}
					else if (PlayerPrefs.GetInt("LevelStar"+i) == 3){
						levelSettings[i].stars.Star1.color = Color.yellow;
						levelSettings[i].stars.Star2.color = Color.yellow;
						levelSettings[i].stars.Star3.color = Color.yellow;
					}

					levelSettings[i].bestTime.text = "Best : " + GetComponent<FormatSecondsScript>().FormatSeconds(PlayerPrefs.GetFloat("BestTime"+i));
				}
			}

		}
	}

	/// <summary>
	/// Rebuilds the menu from PlayerPrefs. The order matters: defaults are written before they are
	/// read, level unlocks come before currentLevel draws the cards, texture ownership is loaded
	/// into Details before the preview textures are applied, and DefCarNumber must be set before
	/// the final car activation loop.
	/// </summary>
	void Awake(){
		// An empty or missing mode falls back to Easy; any unknown string changes no toggle.
		switch (PlayerPrefs.GetString("GameMode")) { 
		case "":
			Easy.isOn = true;
			break;
		case "Easy":
			Easy.isOn = true;
			break;
		case "Medium":
			Medium.isOn = true;
			break;
		case "Hard":
			Hard.isOn = true;
			break;
		default:
			break;
		}

		// A stored 0 also covers a missing key, so the axle setting defaults to 1.
		if(PlayerPrefs.GetFloat("AxleSteerCon") == 0){
			axleSlider.value = 1;
			PlayerPrefs.SetFloat("AxleSteerCon", 1);
		}else
			axleSlider.value = PlayerPrefs.GetFloat("AxleSteerCon");

		// Reset in case a paused race left the time scale at 0 on the way back to the menu.
		Time.timeScale = 1;

		// Runs before DefCarNumber is read from prefs below, so a saved car other than 0 is
		// already activated by CurrentPanel's mismatch branch.
		CurrentPanel(0); //Load Panels, menu

		//Load Quality Settings
		if(!PlayerPrefs.HasKey("QualitySettings")){
			QualitySetting(1);
		}else{
			QualitySetting(PlayerPrefs.GetInt("QualitySettings"));
		}

		switch (PlayerPrefs.GetString("ControlMode")) { 
		case "":
			ButtonMode.isOn = true;
			WheelSteerMode.isOn = false;
			break;
		case "WheelSteer":
			WheelSteerMode.isOn = true;
			break;
		case "Buttons":
			ButtonMode.isOn = true;
			break;
		case "Accel":
			AccelMode.isOn = true;
			break;
		default:
			break;
		}

		// The selection is forced to the last level on every load, overwriting whatever was chosen
		// before.
		PlayerPrefs.SetInt("CurrentLevelNumber", levelSettings.Length - 1); //select the last level

		currentLevelNumber = PlayerPrefs.GetInt("CurrentLevelNumber");
		
		for(int i = 0; i < levelSettings.Length; i++){ //every loop
			// A missing "CurrentLevelUnlocked" reads as 0, so level 0 is always unlocked; a value
			// of 2 unlocks levels 0, 1 and 2.
			if(i <= PlayerPrefs.GetInt("CurrentLevelUnlocked")){ //unlock levels
				levelSettings[i].locked = false;
			}
		}

		currentLevel(currentLevelNumber);

		// Second pass over the control mode; unlike the first, it also saves "Buttons" when
		// nothing was stored.
		switch (PlayerPrefs.GetString("ControlMode")) { 
		case "":
			PlayerPrefs.SetString("ControlMode", "Buttons");
			ButtonMode.isOn = true;
			break;
		case "WheelSteer":
			WheelSteerMode.isOn = true;
			break;
		case "Buttons":
			ButtonMode.isOn = true;
			break;
		case "Accel":
			AccelMode.isOn = true;
			break;
		default:
			break;
		}

		// Car 0 is always owned, and the next block marks texture slot 0 of both kinds owned for
		// cars 0 to 9, so carSettings needs at least ten entries.
		PlayerPrefs.SetInt("BoughtCar"+0, 1);

		PlayerPrefs.SetInt(carSettings[0].Name+"bodyTexture"+0, 1);
		PlayerPrefs.SetInt(carSettings[1].Name+"bodyTexture"+0, 1);
		PlayerPrefs.SetInt(carSettings[2].Name+"bodyTexture"+0, 1);
		PlayerPrefs.SetInt(carSettings[3].Name+"bodyTexture"+0, 1);
		PlayerPrefs.SetInt(carSettings[4].Name+"bodyTexture"+0, 1);
		PlayerPrefs.SetInt(carSettings[5].Name+"bodyTexture"+0, 1);
		PlayerPrefs.SetInt(carSettings[6].Name+"bodyTexture"+0, 1);
		PlayerPrefs.SetInt(carSettings[7].Name+"bodyTexture"+0, 1);
		PlayerPrefs.SetInt(carSettings[8].Name+"bodyTexture"+0, 1);
		PlayerPrefs.SetInt(carSettings[9].Name+"bodyTexture"+0, 1);

		PlayerPrefs.SetInt(carSettings[0].Name+"tireTexture"+0, 1);
		PlayerPrefs.SetInt(carSettings[1].Name+"tireTexture"+0, 1);
		PlayerPrefs.SetInt(carSettings[2].Name+"tireTexture"+0, 1);
		PlayerPrefs.SetInt(carSettings[3].Name+"tireTexture"+0, 1);
		PlayerPrefs.SetInt(carSettings[4].Name+"tireTexture"+0, 1);
		PlayerPrefs.SetInt(carSettings[5].Name+"tireTexture"+0, 1);
		PlayerPrefs.SetInt(carSettings[6].Name+"tireTexture"+0, 1);
		PlayerPrefs.SetInt(carSettings[7].Name+"tireTexture"+0, 1);
		PlayerPrefs.SetInt(carSettings[8].Name+"tireTexture"+0, 1);
		PlayerPrefs.SetInt(carSettings[9].Name+"tireTexture"+0, 1);

		if(PlayerPrefs.GetInt("VibrationActive") == 0){
			vibrationToggle.isOn = true;
		}
		else{
			vibrationToggle.isOn = false;
		}

		if(PlayerPrefs.GetInt("AudioActive") == 0){
			audioToggle.isOn = true;
			AudioListener.volume = 1;
		}
		else{
			audioToggle.isOn = false;
			AudioListener.volume = 0;
		}

		if(PlayerPrefs.GetInt("MusicActive") == 0){
			musicToggle.isOn = true;
			GetComponent<AudioSource>().mute = false;
		}
		else{
			musicToggle.isOn = false;
			GetComponent<AudioSource>().mute = true;
		}

		
		// A missing "CurrentCar" reads as 0, which is the car always owned.
		DefCarNumber = PlayerPrefs.GetInt("CurrentCar");
		DefCar = carSettings[DefCarNumber];

		// For every car: fill in missing selection and per-slot ownership keys with 0, copy
		// ownership into the Details bought flags, then apply the saved body and tire textures so
		// each model already looks right when it is later shown.
		for(int i = 0; i < carSettings.Length; i++){ //every loop
		
			if(!PlayerPrefs.HasKey(carSettings[i].Name+"bodyTexture"))
				PlayerPrefs.SetInt(carSettings[i].Name+"bodyTexture", 0);
			if(!PlayerPrefs.HasKey(carSettings[i].Name+"tireTexture"))
				PlayerPrefs.SetInt(carSettings[i].Name+"tireTexture", 0);
			
			for(int j = 0; j < carSettings[i].Car.GetComponent<Details>().bodyTextures.Length; j++){ //every loop

				if(!PlayerPrefs.HasKey(carSettings[i].Name+"bodyTexture"+j))
					PlayerPrefs.SetInt(carSettings[i].Name+"bodyTexture"+j, 0);
				
				if(PlayerPrefs.GetInt(carSettings[i].Name+"bodyTexture"+j, 0) == 0){
					carSettings[i].Car.GetComponent<Details>().bodyTextures[j].bought = false;
				}else{
					carSettings[i].Car.GetComponent<Details>().bodyTextures[j].bought = true;
				}
			}

			for(int j = 0; j < carSettings[i].Car.GetComponent<Details>().tireTextures.Length; j++){ //every loop
				if(!PlayerPrefs.HasKey(carSettings[i].Name+"tireTexture"+j))
					PlayerPrefs.SetInt(carSettings[i].Name+"tireTexture"+j, 0);
				
				if(PlayerPrefs.GetInt(carSettings[i].Name+"tireTexture"+j, 0) == 0){
					carSettings[i].Car.GetComponent<Details>().tireTextures[j].bought = false;
				}else{
					carSettings[i].Car.GetComponent<Details>().tireTextures[j].bought = true;
				}
			}
			
			// The current indices are only fallbacks here; the keys were created just above, so
			// the saved values are always used.
			int currentBodyTextureTemp = PlayerPrefs.GetInt(carSettings[i].Name+"bodyTexture", currentBodyTexture);
			int currentTireTextureTemp = PlayerPrefs.GetInt(carSettings[i].Name+"tireTexture", currentTireTexture);
			carSettings[i].Car.gameObject.GetComponent<Details>().BodyChangeTextures(currentBodyTextureTemp);
			carSettings[i].Car.gameObject.GetComponent<Details>().bodyCurrentText = currentBodyTextureTemp;
			carSettings[i].Car.gameObject.GetComponent<Details>().TireChangeTextures(currentTireTextureTemp);
			carSettings[i].Car.gameObject.GetComponent<Details>().tireCurrentText = currentTireTextureTemp;
			carSettings[i].Car.gameObject.GetComponent<Details>().SetTextureDefaultValue(carSettings[i].price);
		}

		// Applies the current car's saved textures through the shop methods so the button
		// highlights, the current indices and the buy price text match it.
		ChangeBodyText(PlayerPrefs.GetInt(carSettings[DefCarNumber].Name+"bodyTexture", currentBodyTexture)); 
		ChangeTireText(PlayerPrefs.GetInt(carSettings[DefCarNumber].Name+"tireTexture", currentTireTexture));
		
		// Tracks the array index alongside foreach, because the "BoughtCar" key uses the index,
		// not the name.
		int position = 0; //car index
		
		foreach(CarSetting carS in carSettings){ //every loop
			if(PlayerPrefs.GetInt("BoughtCar"+position.ToString()) == 1) //Bought car
				carS.Bought = true;
			
			if(carS == carSettings[DefCarNumber]){ //your car
				carS.Car.gameObject.SetActive(true);
				DefCar = carS;
			}
			else{
				carS.Car.gameObject.SetActive(false);
			}
			position ++;
		}
	}


	/// <summary>
	/// Waits half a second more, shows an interstitial unless "no_ads" was bought, then starts the
	/// async scene load. Level 8 loads build scene 2; every other level n loads scene n + 3, so
	/// level 0 is scene 3.
	/// </summary>
	IEnumerator LoadLevelAsync(){
		
		yield return new WaitForSeconds(0.5f);
		if (DBManager.GetInstance() != null && !DBManager.isPurchased("no_ads")){
			Ads.GetInstance ().ShowInterstitial ();
		}
		
		if(currentLevelNumber == 8)
			sceneLoadingOperation = SceneManager.LoadSceneAsync(2);
		else
			sceneLoadingOperation = SceneManager.LoadSceneAsync(currentLevelNumber+3);

		// Activation is held back so the loading bar can fill first; Unity keeps the progress at
		// 0.9 until activation is allowed, which is why the loop below stops there and Update
		// releases the scene.
		sceneLoadingOperation.allowSceneActivation = false;

		while (!sceneLoadingOperation.isDone){
			if(sceneLoadingOperation.progress >= 0.9f){
				break;
			}
			menuLoadTime += Time.deltaTime;
			yield return 0;
		}
	}

	/// <summary>
	/// Both labels show the same DBManager total; each purchase method calls this after changing
	/// funds.
	/// </summary>
	public void RefreshMoneyText(){
		int myMoney = DBManager.GetFunds("MyMoney");
		myMoneyText.text = myMoney.ToString();
		coinMoneyText.text = myMoney.ToString();
	}

	/// <summary>
	/// PlayGamesPlatform.Activate makes Play Games the Social.Active implementation, so it must run
	/// before the Social calls that follow and those in the button handlers.
	/// </summary>
	public void Start()
	{
		RefreshMoneyText();

		PlayGamesPlatform.Activate();

		if (!Social.localUser.authenticated)
			SignIn();
		else
			GPSDetails();
	}


	/// <summary>
	/// Enables the leaderboard and achievement buttons and pushes local results only when signed
	/// in; otherwise the buttons are disabled. SignIn and SignOut both end here to refresh the
	/// buttons.
	/// </summary>
	private void GPSDetails()
	{
		if (Social.localUser.authenticated)
		{
			Leaderboardbutton.GetComponent<Button>().interactable = true;
			Achievementbutton.GetComponent<Button>().interactable = true;

			CheckAchievement();
			CheckLeaderBoard();
		}
		else
		{	
			Leaderboardbutton.GetComponent<Button>().interactable = false;
			Achievementbutton.GetComponent<Button>().interactable = false;

		}
	}

	public void SignIn()
	{
		// The success flag is not read; GPSDetails checks authentication itself and so handles
		// both outcomes.
		Social.localUser.Authenticate((bool success) => {
			GPSDetails();
		});
	}
	
	public void SignOut()
	{
		((PlayGamesPlatform)Social.Active).SignOut();
		GPSDetails();
	}


	/// <summary>
	/// Reports best times for levels 0 to 7, each to its own leaderboard. Seconds are converted to
	/// milliseconds, for example 62.5 s gives 62500. Anything at or below 1000 ms, including the 0
	/// of a level never finished, is skipped.
	/// </summary>
	public void CheckLeaderBoard()
	{
		for (int i = 0; i < 8; i++)
		{
			var bestTimeMs = (long)(PlayerPrefs.GetFloat("BestTime" + i, 0) * 1000);
			if (bestTimeMs <= 1000) // no score
				continue;

			switch ("BestTime" + i)
			{

			case "BestTime0":
				Social.ReportScore(bestTimeMs, "YOUR_LEADERBOARD_ID_LEVEL_0", (bool success) =>
				                   {
					Debug.Log(success ? "Reported score successfully" : "Failed to report score");
				});
				break;
			case "BestTime1":
				Social.ReportScore(bestTimeMs, "YOUR_LEADERBOARD_ID_LEVEL_1", (bool success) =>
				                   {
					Debug.Log(success ? "Reported score successfully" : "Failed to report score");
				});
				break;
			case "BestTime2":
				Social.ReportScore(bestTimeMs, "YOUR_LEADERBOARD_ID_LEVEL_2", (bool success) =>
				                   {
					Debug.Log(success ? "Reported score successfully" : "Failed to report score");
				});
				break;
			case "BestTime3":
				Social.ReportScore(bestTimeMs, "YOUR_LEADERBOARD_ID_LEVEL_3", (bool success) =>
				                   {
					Debug.Log(success ? "Reported score successfully" : "Failed to report score");
				});
				break;
			case "BestTime4":
				Social.ReportScore(bestTimeMs, "YOUR_LEADERBOARD_ID_LEVEL_4", (bool success) =>
				                   {
					Debug.Log(success ? "Reported score successfully" : "Failed to report score");
				});
				break;
			case "BestTime5":
				Social.ReportScore(bestTimeMs, "YOUR_LEADERBOARD_ID_LEVEL_5", (bool success) =>
				                   {
					Debug.Log(success ? "Reported score successfully" : "Failed to report score");
				});
				break;
			case "BestTime6":
				Social.ReportScore(bestTimeMs, "YOUR_LEADERBOARD_ID_LEVEL_6", (bool success) =>
				                   {
					Debug.Log(success ? "Reported score successfully" : "Failed to report score");
				});
				break;
			case "BestTime7":
				Social.ReportScore(bestTimeMs, "YOUR_LEADERBOARD_ID_LEVEL_7", (bool success) =>
				                   {
					Debug.Log(success ? "Reported score successfully" : "Failed to report score");
				});
				break;
			}
		}
	}

	/// <summary>
	/// Reports full progress on a level's achievement when it has three or more stars, for levels 0
	/// to 7, then posts "ScoreFreestyle" to the coins leaderboard when it is positive.
	/// </summary>
	public void CheckAchievement()
	{
		for (int i = 0; i < 8; i++)
		{
			if (PlayerPrefs.GetInt("LevelStar" + i, 0) >= 3) //Level, check 3 stars
			{
				switch ("LevelStar" + i)
				{
				case "LevelStar0":
					Social.ReportProgress("YOUR_ACHIEVEMENT_ID_1", 100.0f, (bool success) =>
					                      {
						Debug.Log("LevelStar" + i);
					});
					break;
				case "LevelStar1":
					Social.ReportProgress("YOUR_ACHIEVEMENT_ID_2", 100.0f, (bool success) =>
					                      {
						Debug.Log("LevelStar" + i);
					});
					break;
				case "LevelStar2":
					Social.ReportProgress("YOUR_ACHIEVEMENT_ID_3", 100.0f, (bool success) =>
					                      {
						Debug.Log("LevelStar" + i);
					});
					break;
				case "LevelStar3":
					Social.ReportProgress("YOUR_ACHIEVEMENT_ID_4", 100.0f, (bool success) =>
					                      {
						Debug.Log("LevelStar" + i);
					});
					break;
				case "LevelStar4":
					Social.ReportProgress("YOUR_ACHIEVEMENT_ID_5", 100.0f, (bool success) =>
					                      {
						Debug.Log("LevelStar" + i);
					});
					break;
				case "LevelStar5":
					Social.ReportProgress("YOUR_ACHIEVEMENT_ID_6", 100.0f, (bool success) =>
					                      {
						Debug.Log("LevelStar" + i);
					});
					break;
				case "LevelStar6":
					Social.ReportProgress("YOUR_ACHIEVEMENT_ID_7", 100.0f, (bool success) =>
					                      {
						Debug.Log("LevelStar" + i);
					});
					break;
				case "LevelStar7":
					Social.ReportProgress("YOUR_ACHIEVEMENT_ID_8", 100.0f, (bool success) =>
					                      {
						Debug.Log("LevelStar" + i);
					});
					break;
				}
			}
		}
		



		long freestyleScore = PlayerPrefs.GetInt("ScoreFreestyle", 0);

		if (freestyleScore > 0)
		{
			Social.ReportScore(freestyleScore, "YOUR_LEADERBOARD_ID_MOST_COINS", (bool success) =>
			                   {
				Debug.Log(success ? ("Reported score successfully: " + freestyleScore) : "Failed to report score");
			});
		}
	}

	/// <summary>
	/// Runs every frame: moves the loading bar, recomputes the stat bars and buy price, and in the
	/// garage shows ownership and saves the shown car as current.
	/// </summary>
	void Update () {
		//Loader
		if(sceneLoadingOperation != null){ //Pre Loading
			// The bar moves at most 1 unit per second toward progress + 0.2. With progress held at
			// 0.9 the target is 1.1, so the bar keeps climbing until it passes 0.99, and only then
			// is the scene allowed to activate.
			loadingBar.value = Mathf.MoveTowards(loadingBar.value, sceneLoadingOperation.progress + 0.2f, Time.deltaTime);

			if(sceneLoadingOperation.progress > 0.8f && loadingBar.value > 0.99f)
				sceneLoadingOperation.allowSceneActivation = true;
		}


		// Stat bars are base stat plus five times the upgrade level, scaled: a maxSpeed of 80 with
		// an upgrade of 1.0 gives (80 + 5) / 100 = 0.85. Steering divides by 50, so 10 + 1.0 * 5 =
		// 15 gives 0.3. The upgrade sliders used here are the ones refreshed from PlayerPrefs on
		// the previous frame.
		maxSpeedSlider.value = (carSettings[DefCarNumber].CarPower.maxSpeed + SpeedUpgradeSlider.value * 5)/100;
		brakingSlider.value = (carSettings[DefCarNumber].CarPower.braking + BrakingUpgradeSlider.value * 5)/100;
		nitroSlider.value = (carSettings[DefCarNumber].CarPower.steering + SteeringUpgradeSlider.value * 5)/50;

		SpeedUpgradeSlider.value = PlayerPrefs.GetFloat("CarSpeed"+DefCarNumber.ToString());
		BrakingUpgradeSlider.value = PlayerPrefs.GetFloat("CarBraking"+DefCarNumber.ToString());
		SteeringUpgradeSlider.value = PlayerPrefs.GetFloat("CarSteering"+DefCarNumber.ToString());

		customizePanel.buybuttonTxt.text = (carSettings[DefCarNumber].Car.gameObject.GetComponent<Details>().bodyTextures[currentBodyTexture].price + 
		                                    carSettings[DefCarNumber].Car.gameObject.GetComponent<Details>().tireTextures[currentTireTexture].price).ToString();

		// Showing an owned car in the garage saves it as "CurrentCar" right away; an unowned car
		// is never saved, and CurrentPanel switches back to the saved car when the garage is left.
		if(activePanel == ePanels.CarGaragePan){ //Car Garage
			if(carSettings[DefCarNumber].Bought){ //bought car
				GamePanels.NewCar.gameObject.SetActive(false);
				carNameText.text = carSettings[DefCarNumber].Name;
				carPriceText.text = "Bought";
				PlayerPrefs.SetInt("CurrentCar", DefCarNumber); //your car
			}else{ //your car price
				GamePanels.NewCar.gameObject.SetActive(true);
				carNameText.text = carSettings[DefCarNumber].Name;
				carPriceText.text = "Price: " + carSettings[DefCarNumber].price.ToString();
			}
		}else{
			GamePanels.NewCar.gameObject.SetActive(false);
		}
		
		// On Android the back button arrives as Escape, so pressing back on the main menu quits
		// the app.
		if(GamePanels.MainMenu.gameObject.activeSelf && Input.GetKeyDown(KeyCode.Escape)){ //exit game
			Application.Quit();
		}
	}

}
