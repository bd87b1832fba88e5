/*
 * Drives the game through its host as a player would: each test launches it with an empty data
 * folder, sends typed commands such as clicks, keys and waits, and checks the singletons and the
 * printed output. Frames advance only through those commands or explicit Engine.Frame calls, so
 * every timing is exact. Tests run one at a time because they share the console, the data path and
 * the static singletons. TapOff aims taps by predicting where the moving circle will be in the
 * next frame.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the game as the README starts it: the host's scene, frames and typed commands, with the
/// saved data in a temporary folder.
/// </summary>
public class GameTests : IDisposable {

	/// <summary>
	/// Collects everything the game prints, including the ad, social and analytics lines the tests
	/// search.
	/// </summary>
	readonly StringWriter output = new StringWriter();
	/// <summary>
	/// A fresh folder per test, so saved coins, scores and settings never leak between tests.
	/// </summary>
	readonly string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid());

	/// <summary>
	/// The data path and console must be set before Host.Launch, since launching reads saved data
	/// and may print.
	/// </summary>
	public GameTests() {
		Application.persistentDataPath = folder;
		Console.SetOut(output);
		Host.Launch();
	}

	public void Dispose() {
		if (Directory.Exists(folder))
			Directory.Delete(folder, true);
	}

	/// <summary>
	/// Properties rather than cached fields, so each use picks up the instance current after a
	/// relaunch.
	/// </summary>
	static FileManager Fm => FileManager.Instance;
	static Controller Con => Controller.Singleton;
	static MainMenu Menu => MainMenu.Singleton;

	/// <summary>
	/// Runs the commands in order, each fully before the next.
	/// </summary>
	static void Do(params string[] commands) {
		foreach (string c in commands)
			Host.Command(c);
	}

	/// <summary>
	/// Brings any angle from -540 upward into [-180, 180); the +540 is needed because C# % keeps
	/// the sign of the dividend. Example: 350 gives (350 + 540) % 360 - 180 = -10; -190 gives 170.
	/// </summary>
	static float Wrap(float degrees) => ((degrees % 360) + 540) % 360 - 180;

	/// <summary>
	/// Taps when the moving circle will be between from and to degrees off the nearest target in the
	/// frame that the tap stops it, then lets the hit or miss play out.
	/// </summary>
	static void TapOff(float from, float to) {
		// Offsets to each target from the previous frame, used to extrapolate one frame ahead.
		float[] last = null;
		float lastAngle = -1;
		for (int i = 0; i < 3000; i++) {
			float a = Host.Angle(Con.movingCircle);
			float[] off = Host.TargetAngles().Select(t => Wrap(a - t)).ToArray();
			// Frames where the circle barely moved (a pause after a hit, or the first frame) are
			// skipped, as is any frame where the target count changed, since offsets could then
			// not be paired.
			if (Math.Abs(Wrap(a - lastAngle)) > 0.1f && last != null && off.Length == last.Length) {
				// Predicted offset is this frame's offset plus its change since the last frame,
				// taken at the closest target. Example: offsets 5 then 3 predict 3 + (3 - 5) = 1,
				// which falls in Centre's range.
				float next = off.Select((o, j) => Math.Abs(o + Wrap(o - last[j]))).Min();
				if (next >= from && next < to) {
					// The short wait lets the hit or miss register before the caller checks score
					// or state.
					Do("tap", "wait 0.06");
					return;
				}
			}
			last = off;
			lastAngle = a;
			Engine.Frame();
		}
		throw new Exception("the moving circle never came there");
	}

	static void Centre() => TapOff(0, 2);
	static void Edge() => TapOff(4, 8);
	static void Miss() => TapOff(30, 50);

	[Fact]
	public void StartShowsTheSavedMenuThenARound() {
		Fm.highscore = 7;
		Fm.coins = 3;
		Fm.soundOn = false;
		Fm.oldDate = DateTime.Now;
		Fm.Save();
		// Input is read line by line by Host.Main until it runs out; each show prints a state
		// dump.
		Console.SetIn(new StringReader("show\nclick Play\nwait 1\nshow\nwait 1\nshow\n"));
		Host.Main();
		// Pieces are indexed by the "buttons:" marker, so each piece holds the labels printed
		// before it.
		string[] shows = output.ToString().Split("buttons:");
		Assert.Contains("highscoreTxT: 7", shows[0]);
		Assert.Contains("coinsTxT: 3", shows[0]);
		Assert.Contains("scoreTxT: 0", shows[0]);
		Assert.Contains("soundImage: [soundOff]", shows[0]);
		Assert.Contains("language: [flag English]", shows[0]);
		// A reward just dated now leaves under twelve hours but at least 11:59:50 on the
		// countdown.
		Assert.Contains("rewardTxT: Reward : 11:59:5", shows[0]);
		string angle1 = shows[2].Split("moving circle at ")[1].Split(',')[0];
		string angle2 = shows[3].Split("moving circle at ")[1].Split(',')[0];
		// Two dumps a second apart in play must show the circle at different angles.
		Assert.NotEqual(angle1, angle2);
		Assert.DoesNotContain("highscoreTxT", shows[2]);
	}

	[Fact]
	public void HitsScoreAndAdvanceTheLevelAndAMissEndsIt() {
		Do("click Play", "wait 0.1");
		var bottom = Con.bottomCircle;
		float before = Host.Angle(Con.movingCircle);
		Do("wait 0.1");
		// Sign of turn gives the starting spin direction; after a hit it must reverse.
		float turn = Wrap(Host.Angle(Con.movingCircle) - before);

		Centre();
		// A centre hit scores 2, an edge hit 1.
		Assert.Equal(2, Con.score);
		Assert.Equal("+2", Con.scorePlusTxT.text);
		Assert.True(Con.scorePlusTxT.gameObject.activeSelf);
		Do("wait 0.06");
		Assert.Equal(1, Con.circles);
		Assert.NotEqual(bottom, Con.currentCircle);
		Assert.True(Con.currentCircle.transform.localScale.z > 5);
		Assert.NotEqual(bottom.GetComponent<Renderer>().material.color, Con.currentCircle.GetComponent<Renderer>().material.color);
		Do("wait 0.5");
		// The new circle starts larger than 5 on z and settles to 5 within the half second.
		Assert.Equal(5, Con.currentCircle.transform.localScale.z);
		Assert.False(Con.scorePlusTxT.gameObject.activeSelf);
		Assert.Equal(4.5f, Con.speed);
		before = Host.Angle(Con.movingCircle);
		Do("wait 0.1");
		Assert.True(Math.Sign(Wrap(Host.Angle(Con.movingCircle) - before)) == -Math.Sign(turn));

		Edge();
		Assert.Equal(3, Con.score);
		// The save-me panel shows the current coin total, set here to check that.
		Fm.coins = 12;
		Miss();
		Assert.True(Con.saveMe.activeSelf);
		Assert.Equal("12", Con.totalCoinsTxT.text);
	}

	[Fact]
	public void TiersSpinTheTargetThenLeaveTwoThenBlinkingOne() {
		Do("click Play", "wait 0.1");
		float target = Host.TargetAngles().First();
		Do("wait 0.2");
		// In the first tier the target does not move.
		Assert.Equal(target, Host.TargetAngles().First());

		// Speed is raised just under the threshold so that one hit, adding 0.25, crosses into the
		// two-target tier.
		Con.speed = 8;
		Centre();
		Do("wait 0.5");
		Assert.Equal(8.25f, Con.speed);
		Assert.True(Con.twoTargets.activeSelf && Con.twoDots.activeSelf);
		Assert.False(Con.threeTargets.activeSelf || Con.dotL.activeSelf);
		Assert.Equal(2, Host.TargetAngles().Count());
		target = Host.TargetAngles().First();
		Do("wait 0.2");
		Assert.NotEqual(target, Host.TargetAngles().First());
		Assert.Equal(1f, Con.targetMat.color.a);

		Con.speed = 9.75f;
		Centre();
		Do("wait 0.5");
		Assert.True(Con.oneTarget.activeSelf);
		Assert.False(Con.twoTargets.activeSelf || Con.twoDots.activeSelf);
		Assert.Single(Host.TargetAngles());
		// Over 60 frames the single target's alpha must reach 0 and pass through values between 0
		// and 1.
		var alphas = Enumerable.Range(0, 60).Select(i => { Engine.Frame(); return Con.targetMat.color.a; }).ToList();
		Assert.Contains(0f, alphas);
		Assert.Contains(alphas, a => a > 0 && a < 1);
	}

	[Fact]
	public void CentreHitsInARowAwardACoinAndAnEdgeHitBreaksTheCombo() {
		Do("click Play");
		Centre();
		// Pitch rises 0.2 per centre hit in a row from 0.6, and the counter fills a quarter per
		// hit.
		Assert.Equal(0.8f, Fm.points2.pitch, 3);
		Assert.Equal(0.25f, Con.coinsCounter.fillAmount);
		Edge();
		Assert.Equal(0.6f, Fm.points2.pitch, 3);
		Assert.Equal(0, Con.coinsCounter.fillAmount);

		Centre();
		Centre();
		Centre();
		Assert.Equal(0, Fm.coins);
		Assert.Equal(1.2f, Fm.points2.pitch, 3);
		Centre();
		// The fourth centre hit in a row pays one coin and resets pitch to 0.6.
		Assert.Equal(1, Fm.coins);
		Assert.True(Con.coinPlusTxT.gameObject.activeSelf);
		Assert.Equal(0.6f, Fm.points2.pitch, 3);
		Do("wait 0.6");
		Assert.Equal(0, Con.coinsCounter.fillAmount);
		// Relaunching reloads from the data folder, proving the coin was saved.
		Host.Launch();
		Assert.Equal(1, Fm.coins);
	}

	[Fact]
	public void SaveMeCostsTenCoinsOnceARound() {
		Fm.coins = 9;
		Do("click Play");
		Miss();
		// With 9 coins paying does nothing; 10 is required.
		Do("click Pay");
		Assert.True(Con.saveMe.activeSelf);
		Assert.Equal(9, Fm.coins);

		Fm.coins = 10;
		Do("click Pay", "wait 0.1");
		Assert.False(Con.saveMe.activeSelf);
		Assert.Equal(0, Fm.coins);
		Centre();
		Assert.Equal(2, Con.score);
		Miss();
		Assert.False(Con.saveMe.activeSelf);
		// Only one save per round: the second miss ends the round without the panel.
		Assert.True(Con.targetCircle == null);
		Host.Launch();
		Assert.Equal(0, Fm.coins);
	}

	[Fact]
	public void SaveMeEndsWithEscapeOrWhenTheTimerRunsOut() {
		Do("click Play");
		Miss();
		Do("key escape");
		Assert.False(Con.saveMe.activeSelf);
		Assert.True(Con.movingCircle == null);

		Host.Launch();
		Do("click Play");
		Miss();
		// The panel lasts past 4.8 seconds but is gone by 5.1.
		Do("wait 4.8");
		Assert.True(Con.saveMe.activeSelf);
		Do("wait 0.3");
		Assert.False(Con.saveMe.activeSelf);
		Assert.True(Con.movingCircle == null);
	}

	[Fact]
	public void DeathSavesAndReportsTheScoreZoomsOutAndShowsTheMenu() {
		var fm = Fm;
		Do("click Play");
		// Scores 2 + 2 + 2 + 1 = 7, enough for the score5 achievement but not score10.
		Centre();
		Centre();
		Centre();
		Edge();
		Miss();
		Do("click NoThanks");
		Assert.Equal(7, Fm.highscore);
		Assert.Contains("social: score 7 to highscores", output.ToString());
		Assert.Contains("social: achievement score5 100%", output.ToString());
		Assert.DoesNotContain("score10", output.ToString());

		Do("wait 1.3");
		// Circles are removed one by one as the view zooms out, so some remain after 1.3 seconds.
		Assert.InRange(Con.circles, 1, 3);
		Do("wait 3");
		Assert.False(Con.gameObject.activeSelf);
		Assert.True(Menu.mainMenuCanvas.activeSelf);
		// Returning to the menu keeps the same FileManager instance.
		Assert.Same(fm, Fm);
		Assert.Equal("7", Con.scoreTxT.text);
		Assert.Equal("7", Menu.highscoreTxT.text);
		Host.Launch();
		Assert.Equal(7, Fm.highscore);
	}

	[Fact]
	public void EscapeLeavesPlayThenClosesMenusThenQuits() {
		Do("click Play", "wait 0.5", "key escape", "wait 0.1");
		Assert.True(Menu.mainMenuCanvas.activeSelf);
		Assert.False(Con.gameObject.activeSelf);

		// Escape closes only the topmost open menu; with none open it quits.
		Do("click Shop", "click Languages", "key escape");
		Assert.False(Menu.languagesMenu.activeSelf);
		Assert.True(Menu.shopMenu.activeSelf);
		Do("key escape");
		Assert.False(Menu.shopMenu.activeSelf);
		Assert.False(Engine.quit);
		Do("key escape");
		Assert.True(Engine.quit);
	}

	[Fact]
	public void SoundOffMutesAndIsKept() {
		Do("click Sound");
		Assert.True(Fm.music.mute);
		Assert.Equal("soundOff", Menu.soundImage.sprite.name);
		output.GetStringBuilder().Clear();
		Do("click Languages");
		// With sound off, menu clicks play no tap sound.
		Assert.DoesNotContain("sound tap", output.ToString());

		Host.Launch();
		Assert.False(Fm.soundOn);
		Assert.True(Fm.music.mute);
		Assert.Equal("soundOff", Menu.soundImage.sprite.name);
		Do("click Sound");
		Assert.Contains("sound tap", output.ToString());
	}

	[Fact]
	public void DailyRewardCountsDownAndGivesThirtyCoins() {
		Assert.True(Menu.rewardScreen.activeSelf);
		Assert.Equal("Reward : 00:00:00", Menu.rewardTxT.text);
		Do("click Claim", "wait 0.5");
		Assert.Equal(30, Fm.coins);
		Assert.False(Menu.rewardScreen.activeSelf);
		Assert.StartsWith("Reward : 11:59:5", Menu.rewardTxT.text);

		Host.Launch();
		Assert.Equal(30, Fm.coins);
		Assert.False(Menu.rewardScreen.activeSelf);
		// Backdating the last claim by 13 hours makes the reward available again within half a
		// second.
		Fm.oldDate = DateTime.Now.AddHours(-13);
		Do("wait 0.5");
		Assert.True(Menu.rewardScreen.activeSelf);
	}

	[Fact]
	public void LanguageChangesLabelsAndFlagAndIsKept() {
		Do("click Languages", "click Close");
		Assert.False(Menu.languagesMenu.activeSelf);
		Do("click Languages", "click German");
		Assert.False(Menu.languagesMenu.activeSelf);
		Assert.Equal("flag German", Menu.language.sprite.name);
		Assert.Equal("Punkte", LanguageHandler.Singleton.txt[1].text);
		Assert.StartsWith("Belohnung : ", Menu.rewardTxT.text);

		Host.Launch();
		Assert.Equal("flag German", Menu.language.sprite.name);
		Assert.Equal("Sprache", LanguageHandler.Singleton.txt[0].text);
		Assert.Equal("Rette mich", LanguageHandler.Singleton.txt[6].text);
	}

	[Fact]
	public void ShopBuysWithCoinsSelectsOwnedSkinsAndKeepsThem() {
		Fm.coins = 25;
		Do("click Shop");
		Assert.Equal("25", Menu.coinsShopTxT.text);
		// Colour of a selected item and of an unowned one, compared after buying.
		Color selected = Shop("Circle0").color, locked = Shop("Circle1").color;
		Do("click Circle1");
		// Circle1 costs 20; the Dot2 click leaves 5 coins because it costs more.
		Assert.Equal(5, Fm.coins);
		Assert.Equal(selected, Shop("Circle1").color);
		Assert.NotEqual(selected, Shop("Circle0").color);
		Assert.Equal("circle1", Fm.circleMat.mainTexture.name);
		Do("click Dot2");
		Assert.Equal(5, Fm.coins);
		Assert.Equal(locked, Shop("Dot2").color);
		Assert.Equal("dot0", Fm.dotMat.mainTexture.name);

		// Clearing the texture shows that launch restores it from the saved choice.
		Fm.circleMat.mainTexture = null;
		Host.Launch();
		Assert.Equal(1, Fm.usedCircle);
		Assert.Equal("circle1", Fm.circleMat.mainTexture.name);
		Do("click Shop", "click Circle0");
		Assert.Equal(0, Fm.usedCircle);
		// Choosing an owned skin costs nothing.
		Assert.Equal(5, Fm.coins);
		Assert.Equal("circle0", Fm.circleMat.mainTexture.name);
	}

	/// <summary>
	/// Item names must be unique among engine objects, or Single throws.
	/// </summary>
	static UnityEngine.UI.Image Shop(string item) => Engine.Objects.Single(g => g.name == item).GetComponent<UnityEngine.UI.Image>();

	[Fact]
	public void FacebookSharesTheHighScoreAndOpensThePage() {
		Fm.highscore = 12;
		Do("click Share");
		string shared = output.ToString();
		Assert.Contains("\"name\":\"My high score is 12!\"", shared);
		Assert.Contains("fbshared = 1", shared);
		Assert.Contains("GOOD", shared);
		// Sharing must leave the time scale at 1.
		Assert.Equal(1, Time.timeScale);

		// The app link opens first; the web page follows only if still here between 0.9 and 1.1
		// seconds.
		Do("click Page", "wait 0.9");
		Assert.Contains("open fb://", output.ToString());
		Assert.DoesNotContain("open https://", output.ToString());
		Do("wait 0.2");
		Assert.Contains("open https://www.facebook.com/", output.ToString());
	}

	[Fact]
	public void AdsShowBannerInPlayInterstitialAfterTwoRoundsAndRewardVideos() {
		Do("click Ad");
		// A watched reward ad gives 10 coins.
		Assert.Equal(10, Fm.coins);
		Assert.Equal("10", Menu.coinsTxT.text);
		Do("click Play");
		Assert.EndsWith("ad: banner shown", output.ToString().Trim());
		// Two rounds left with escape bring no interstitial, even after waiting.
		Do("key escape", "click Play", "key escape", "wait 0.1");
		string menu = output.ToString();
		Assert.Contains("ad: banner hidden", menu.Substring(menu.LastIndexOf("banner shown")));
		Do("wait 0.3");
		Assert.DoesNotContain("interstitial shown", output.ToString());
		Do("click Play", "wait 0.5");
		Assert.DoesNotContain("interstitial shown", output.ToString());
		// Leaving the third round shows it within 0.6 seconds and resets the count.
		Do("key escape", "wait 0.6");
		Assert.Contains("interstitial shown", output.ToString());
		Assert.Equal(0, Fm.timesPlayedSinceAd);

		Do("click Play");
		Miss();
		// A video revive ends save-me without spending coins.
		Do("click Video", "wait 0.1");
		Assert.False(Con.saveMe.activeSelf);
		Assert.True(Con.respawned);
		Assert.Equal(10, Fm.coins);
		Host.Launch();
		Assert.Equal(10, Fm.coins);
	}
}
