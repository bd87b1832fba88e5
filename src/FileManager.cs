using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Ads;

/// <summary>
/// Kept across scene loads: the saved player data, the sounds, the skins and the ads.
/// </summary>
public class FileManager : MonoBehaviour {

	public static FileManager Instance;

	public bool soundOn = true;
	public int highscore, coins;
	public DateTime oldDate;
	public string language;
	public int usedLockDot, usedCircle;
	public List<int> unlockedLockDotIndexes = new List<int>{0}, unlockedCircleIndexes = new List<int>{0};
	public string[] words = {"Language", "Score", "Reward", "Start", "New record", "You died", "Save me"};
	// For this run only; PlayerData holds none of them.
	public int lastScore, timesPlayed, timesPlayedSinceAd;

	public AudioSource music, tap, point1, points2, pointsPerfect, purchase;
	public Sprite soundOnSprite, soundOffSprite;
	public Material circleMat, dotMat, lockDotMat;
	public Texture[] circle, dot, lockDot;

	public BannerView bannerView;
	InterstitialAd interstitial;

	static JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

	string FilePath {
		get { return Path.Combine(Application.persistentDataPath, "playerInfo.dat"); }
	}

	/// <summary>
	/// A reloaded scene brings a second copy, which destroys itself so the first one stays.
	/// </summary>
	void Awake() {
		if (Instance != null) {
			Destroy(gameObject);
			return;
		}
		Instance = this;
		DontDestroyOnLoad(gameObject);
		Load();
	}

	public void Save() {
		PlayerData data = new PlayerData();
		data.soundOn = soundOn;
		data.highscore = highscore;
		data.coins = coins;
		data.oldDate = oldDate;
		data.language = language;
		data.usedLockDot = usedLockDot;
		data.usedCircle = usedCircle;
		data.unlockedLockDotIndexes = unlockedLockDotIndexes;
		data.unlockedCircleIndexes = unlockedCircleIndexes;
		data.words = words;
		Directory.CreateDirectory(Application.persistentDataPath);
		File.WriteAllText(FilePath, JsonSerializer.Serialize(data, options));
	}

	/// <summary>
	/// Reads the saved data if there is any, then applies the sound setting and the skins in use.
	/// </summary>
	public void Load() {
		if (File.Exists(FilePath)) {
			PlayerData data = JsonSerializer.Deserialize<PlayerData>(File.ReadAllText(FilePath), options);
			soundOn = data.soundOn;
			highscore = data.highscore;
			coins = data.coins;
			oldDate = data.oldDate;
			language = data.language;
			usedLockDot = data.usedLockDot;
			usedCircle = data.usedCircle;
			unlockedLockDotIndexes = data.unlockedLockDotIndexes;
			unlockedCircleIndexes = data.unlockedCircleIndexes;
			words = data.words;
		}
		music.mute = !soundOn;
		circleMat.mainTexture = circle[usedCircle];
		dotMat.mainTexture = dot[usedLockDot];
		lockDotMat.mainTexture = lockDot[usedLockDot];
	}

	public void playSound(AudioSource sound) {
		if (soundOn)
			sound.Play();
	}

	/// <summary>
	/// The banner is made once and stays hidden in the menu; an interstitial is loaded each time.
	/// </summary>
	public void LoadAds() {
		if (bannerView == null)
			bannerView = new BannerView();
		interstitial = new InterstitialAd();
	}

	/// <summary>
	/// Drops an interstitial not yet shown, so the menu's delayed ShowInterstitial cannot open it in play.
	/// </summary>
	public void StopLoadingAds() {
		interstitial = null;
	}

	public void ShowInterstitial() {
		if (interstitial != null) {
			interstitial.Show();
			interstitial = null;
			timesPlayedSinceAd = 0;
		}
	}

	public void ShowRewardedAd() {
		RewardedVideo.Show(RewardedAdFinished);
	}

	/// <summary>
	/// During the save-me offer the video revives; from the menu it gives the 10 coins a revive costs.
	/// </summary>
	void RewardedAdFinished() {
		if (Controller.Singleton.saveMe.activeSelf) {
			Controller.Singleton.saveMe.SetActive(false);
			Controller.Singleton.Respawn();
		}
		else {
			coins += 10;
			MainMenu.Singleton.coinsTxT.text = coins.ToString();
			MainMenu.Singleton.coinsShopTxT.text = coins.ToString();
			Save();
		}
	}
}
