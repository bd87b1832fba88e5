/*
 * Drives the main menu. It loads saved score, coins and sound state into the UI, and shows an
 * interstitial ad after enough plays. It also runs a twelve-hour daily reward countdown that
 * refreshes twice a second. Buttons handle starting a game, toggling sound, the reward, languages,
 * the shop, a social page and rewarded ads. PlayButton stops the countdown and hands control to
 * the game controller before deactivating the menu.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using System.Collections;
using System.Collections.Generic;
using System;

public class MainMenu : MonoBehaviour {

	public static MainMenu Singleton;
	private FileManager fm;
	public GameObject controller, mainMenuCanvas, coinsBg, rewardScreen, languagesMenu, shopMenu;
	public Text highscoreTxT, coinsTxT, rewardTxT, coinsShopTxT;
	public Image soundImage, language; 
	/// <summary>
	/// Set by OnApplicationPause, and read one second after the app link is tried to tell whether
	/// it opened.
	/// </summary>
	private bool leftApp;

	void Awake() {
		Singleton = this;
	}

	// Use this for initialization
	void Start () {
		fm = FileManager.Instance;
        // Set last score if on it
        Controller.Singleton.scoreTxT.text = fm.lastScore.ToString();
        highscoreTxT.text = fm.highscore.ToString();
		coinsTxT.text = fm.coins.ToString();
		fm.LoadAds();
		// An ad plays only once two or more games have been played since the last one, delayed
		// half a second.
		if (fm.timesPlayedSinceAd >= 2)
			Invoke("ShowInterstitial", 0.5f);
		fm.music.pitch = 0.85f;
		fm.points2.pitch = 0.6f;
		if (fm.bannerView != null)
			fm.bannerView.Hide();
		if (fm.soundOn)
			soundImage.sprite = fm.soundOnSprite;
		else
			soundImage.sprite = fm.soundOffSprite;
		// Starts at once and repeats every 0.5 seconds until PlayButton cancels it.
		InvokeRepeating("CalculateReward", 0f, 0.5f);
	}

	public void ShowInterstitial() {
		fm.ShowInterstitial();
	}

	// Update is called once per frame
	void Update () {
		if (Input.GetKeyDown("escape")) {
			fm.playSound(fm.tap);
			// Escape closes the languages menu first, then the shop, and quits only when neither
			// is open.
			if (languagesMenu.active) {
				fm.playSound(fm.tap);
				languagesMenu.gameObject.SetActive(false);
			}
			else if (shopMenu.active)
				shopMenu.gameObject.SetActive(false);
			else
				Application.Quit();
		}
	}

	public void PlayButton() {
		Analytics.CustomEvent("version1", new Dictionary<string, object>
        {
			{ "soundOn", fm.soundOn }
		});
		Analytics.CustomEvent("version1", new Dictionary<string, object>
        {
			{ "language", fm.language }
		});
		fm.playSound(fm.tap);
		Controller.Singleton.score = 0;
		Controller.Singleton.scoreTxT.text = "0";
		controller.SetActive(true);
		mainMenuCanvas.SetActive(false);
		fm.timesPlayed++;
		fm.timesPlayedSinceAd++;
		fm.StopLoadingAds();
		coinsBg.SetActive(true);
		// The countdown is stopped because this menu object is deactivated for play.
		CancelInvoke("CalculateReward");
		this.gameObject.SetActive(false);
	}

	public void SoundButton() {
		fm.soundOn = !fm.soundOn;
		fm.playSound(fm.tap);
		if (fm.soundOn)
			soundImage.sprite = fm.soundOnSprite;
		else
			soundImage.sprite = fm.soundOffSprite;
		// Music mute follows the toggle, and Save persists the new setting.
		fm.music.mute = !fm.soundOn;
		fm.Save();
	}

	public void CalculateReward() {
		// Time left until twelve hours after oldDate. For example, oldDate 08:00 and now 15:30
		// leave 4:30:00, shown as words[2] followed by " : 04:30:00".
		TimeSpan result = fm.oldDate.AddHours(12).Subtract(DateTime.Now);
		// Once the wait has passed, the text shows zeros and the claim screen opens.
		if (fm.oldDate.AddHours(12) <= System.DateTime.Now) {
			rewardTxT.text = fm.words[2] + " : 00:00:00";
			rewardScreen.SetActive(true);
		}
		else {
			int hours = result.Hours;
			string hours2 = result.Hours.ToString();
			int minutes = result.Minutes;
			string minutes2 = result.Minutes.ToString();
			int seconds = result.Seconds;
			string seconds2 = result.Seconds.ToString();
			// Single digits get a leading zero, so 4 minutes becomes "04".
			if (hours >= 0 && hours < 10)
				hours2 = "0" + hours.ToString();
			if (minutes >= 0 && minutes < 10)
				minutes2 = "0" + minutes.ToString();
			if (seconds >= 0 && seconds < 10)
				seconds2 = "0" + seconds.ToString();
			rewardTxT.text = fm.words[2] + " : " + hours2 + ":" + minutes2 + ":" + seconds2;
		}
	}

	public void RecieveReward() {
		fm.playSound(fm.tap);
		fm.coins += 30;
		coinsTxT.text = fm.coins.ToString();
		coinsShopTxT.text = fm.coins.ToString();
		rewardScreen.SetActive(false);
		// Resetting oldDate to now restarts the twelve-hour wait.
		fm.oldDate = System.DateTime.Now;
		fm.Save();
	}

	public void Languages() {
		fm.playSound(fm.tap);
		languagesMenu.SetActive(true);
	}

	public void OpenShop() {
		fm.playSound(fm.tap);
		coinsShopTxT.text = fm.coins.ToString();
		shopMenu.SetActive(true);
	}

	public void CloseShop() {
		fm.playSound(fm.tap);
		shopMenu.SetActive(false);
		coinsTxT.text = fm.coins.ToString();
	}

	public void VisitFBPage() {
		fm.playSound(fm.tap);
		StartCoroutine(OpenFacebookPage());
	}

	/// <summary>
	/// Tries the app link first and waits a second. If the app was paused meanwhile, the link is
	/// taken as opened and the flag is cleared; otherwise the web page opens.
	/// </summary>
	IEnumerator OpenFacebookPage() {
		Application.OpenURL("fb://profile/000000000000000");
		yield return new WaitForSeconds(1f);
		if (leftApp)
			leftApp = false;
		else
			Application.OpenURL("https://www.facebook.com/SampleGameStudio");
	}

	/// <summary>
	/// Marks that the app left the foreground, for OpenFacebookPage to check.
	/// </summary>
	void OnApplicationPause() {
		leftApp = true;	
	}

	public void PlayAd() {
		fm.playSound(fm.tap);
		fm.ShowRewardedAd();
	}
	
}
