// The start of the game, doing the engine's part: it builds in code the scene that Unity would load
// as scene 0 (only the objects, components and values that the scripts look up, with blank named
// placeholders for art and sound), then runs frames of 0.02 s and reads typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps the assets and the button table in static fields, which outlive scene loads. Engine.Boot
/// is given BuildScene and runs it again on every load, so each object it makes is new each time,
/// while the textures, materials and sprites stay the same objects.
/// </summary>
public static class Host {

	/// <summary>
	/// This is the world distance from the origin of the moving circle, the targets and the dots
	/// when they are built. Make keeps world positions, so At(0) under the bottom circle of scale 5
	/// is (2, 0, 0) in the world and (0.4, 0, 0) locally.
	/// </summary>
	const float Radius = 2;

	// Assets, made once: the engine keeps them across scene loads.
	static Texture[] circle = Textures("circle"), dot = Textures("dot"), lockDot = Textures("lockDot");
	static Material circleMat = new Material { name = "circleMat" }, dotMat = new Material { name = "dotMat" }, lockDotMat = new Material { name = "lockDotMat" };
	static Sprite soundOnSprite = new Sprite { name = "soundOn" }, soundOffSprite = new Sprite { name = "soundOff" };
	/// <summary>
	/// Each language has seven words, in the same order as FileManager's default words. Each array
	/// goes to the Languages object of that name.
	/// </summary>
	static (string name, string[] words)[] languages = {
		("English", new[] { "Language", "Score", "Reward", "Start", "New record", "You died", "Save me" }),
		("German", new[] { "Sprache", "Punkte", "Belohnung", "Start", "Neuer Rekord", "Verloren", "Rette mich" }),
		("Spanish", new[] { "Idioma", "Puntos", "Premio", "Empezar", "Nuevo record", "Has perdido", "Salvame" }),
	};

	// The scene's buttons: each calls the script method that its onClick would.
	internal static Dictionary<string, (GameObject button, Action onClick)> buttons = new Dictionary<string, (GameObject, Action)>();

	public static void Main() {
		Launch();
		string line;
		// The quit flag is checked before each read. So the quit command, or Application.Quit from
		// a script during a frame, ends the loop without waiting for another line, and end of
		// input ends it too.
		while (!Engine.quit && (line = Console.ReadLine()) != null)
			Command(line);
	}

	/// <summary>
	/// Starts the game and runs its first frame, as a new process would.
	/// </summary>
	public static void Launch() {
		// Boot clears the kept flags, resets game time and timeScale, builds the scene and sends
		// Awake and OnEnable. The first Frame then sends Start and the first Update.
		Engine.Boot(BuildScene);
		Engine.Frame();
	}

	public static void Command(string line) {
		// The line splits into at most two parts: the command word and the rest of the line. So
		// "key space" gives arg "space", and a line with no space gives an empty arg.
		string[] words = line.Trim().Split(' ', 2);
		string arg = words.Length > 1 ? words[1].Trim() : "";
		switch (words[0]) {
			case "tap":
				// Input.down is cleared at the end of each Frame, so a press is seen only by the
				// one frame run here.
				Engine.Press("mouse0");
				Engine.Frame();
				break;
			case "key":
				Engine.Press(arg);
				Engine.Frame();
				break;
			case "click":
				EventSystem.click = arg;
				Engine.Frame();
				break;
			case "wait":
				// This is the number of 0.02 s frames, rounded: "wait 1" runs 50 frames and "wait
				// 0.5" runs 25. The invariant culture reads a dot as the decimal sign in any
				// locale, and the loop stops early once quit is set.
				for (int i = (int)Math.Round(double.Parse(arg, CultureInfo.InvariantCulture) / 0.02); i > 0 && !Engine.quit; i--)
					Engine.Frame();
				break;
			case "show":
				Show();
				break;
			case "quit":
				Engine.quit = true;
				break;
			case "":
				break;
			default:
				Console.WriteLine("commands: tap, key NAME, click BUTTON, wait SECONDS, show, quit");
				break;
		}
	}

	static void Show() {
		// An Image whose colour prints as this default white shows no colour. Only a fill below 1
		// is shown.
		string white = new Color(1, 1, 1).ToString();
		foreach (var g in Engine.Objects.Where(g => g.activeInHierarchy)) {
			var text = g.GetComponent<Text>();
			if (text != null)
				Console.WriteLine(g.name + ": " + text.text);
			var image = g.GetComponent<Image>();
			if (image != null)
				Console.WriteLine(g.name + ": [" + image.sprite?.name + "]" + (image.fillAmount < 1 ? " fill " + image.fillAmount.ToString("0.00", CultureInfo.InvariantCulture) : "") + (image.color.ToString() != white ? " " + image.color : ""));
		}
		Console.WriteLine("buttons: " + string.Join(" ", buttons.Where(b => b.Value.button.activeInHierarchy).Select(b => b.Key)));
		var con = Controller.Singleton;
		if (con.gameObject.activeSelf && con.movingCircle != null)
			Console.WriteLine("moving circle at " + Angle(con.movingCircle).ToString("0.0", CultureInfo.InvariantCulture) + ", targets at " + string.Join(" ", TargetAngles().Select(a => a.ToString("0.0", CultureInfo.InvariantCulture))));
	}

	/// <summary>
	/// Angle in degrees, 0 to 360, of the object's position about the circles' centre.
	/// </summary>
	public static float Angle(GameObject g) {
		Vector3 p = g.transform.position;
		// Atan2 gives -180 to 180 degrees, and adding 360 then taking the remainder maps this onto
		// 0 to 360. For example, a point at (0, -2) gives -90 + 360 = 270.
		return (float)((Math.Atan2(p.y, p.x) * 180 / Math.PI + 360) % 360);
	}

	/// <summary>
	/// This reads each active CenterCollTar trigger, which Trigger places at the centre of its
	/// target, so only the target group now shown counts.
	/// </summary>
	public static IEnumerable<float> TargetAngles() => Engine.Objects.Where(g => g.name == "CenterCollTar" && g.activeInHierarchy).Select(Angle);

	public static void BuildScene() {
		// BuildScene runs on every scene load, and the old objects are destroyed, so the table is
		// emptied first rather than left holding them.
		buttons.Clear();
		Add<EventSystem>("EventSystem", null);

		// Fields are filled in before any script wakes, because Engine.Load sends Awake only after
		// the whole scene is built, in creation order. FileManager's Awake runs Load, which uses
		// the music and materials set here.
		var fm = Add<FileManager>("FileManager", null);
		fm.music = Sound("music");
		fm.tap = Sound("tap");
		fm.point1 = Sound("point1");
		fm.points2 = Sound("points2");
		fm.pointsPerfect = Sound("pointsPerfect");
		fm.purchase = Sound("purchase");
		fm.soundOnSprite = soundOnSprite;
		fm.soundOffSprite = soundOffSprite;
		fm.circleMat = circleMat;
		fm.dotMat = dotMat;
		fm.lockDotMat = lockDotMat;
		fm.circle = circle;
		fm.dot = dot;
		fm.lockDot = lockDot;

		var menu = Add<MainMenu>("MainMenu", null);
		var con = Add<Controller>("Controller", null);
		menu.controller = con.gameObject;
		con.scoreTxT = Label("scoreTxT", null, "0");
		var lh = Add<LanguageHandler>("LanguageHandler", null);
		lh.txt[1] = Label("scoreLabel", null);

		var canvas = Make("mainMenuCanvas", null).transform;
		menu.mainMenuCanvas = canvas.gameObject;
		menu.highscoreTxT = Label("highscoreTxT", canvas);
		menu.coinsTxT = Label("coinsTxT", canvas);
		menu.rewardTxT = Label("rewardTxT", canvas);
		lh.txt[0] = Label("languageLabel", canvas);
		lh.txt[3] = Label("startLabel", canvas);
		lh.txt[4] = Label("recordLabel", canvas);
		menu.soundImage = Add<Image>("soundImage", canvas);
		menu.language = Add<Image>("language", canvas);
		menu.language.sprite = new Sprite { name = "flag English" };
		// Button makes an empty object under the parent and records the method to call. A click
		// reaches that method only while the object and its parents are active.
		Button("Play", canvas, menu.PlayButton);
		Button("Sound", canvas, menu.SoundButton);
		Button("Languages", canvas, menu.Languages);
		Button("Shop", canvas, menu.OpenShop);
		Button("Page", canvas, menu.VisitFBPage);
		Button("Ad", canvas, menu.PlayAd);
		var fb = Add<FaZeBook>("FaZeBook", null);
		fb.topMessage = "My high score is ";
		fb.midMessage = "Stop the dot on the target";
		fb.botMessage = "Can you beat it?";
		fb.appLink = "https://example.com/app";
		fb.imageLink = "https://example.com/icon.png";
		Button("Share", canvas, fb.Share);

		menu.rewardScreen = Make("rewardScreen", canvas, default, false);
		Button("Claim", menu.rewardScreen.transform, menu.RecieveReward);

		// Active at load so that each language's Awake sets the saved flag; LanguageMenu hides it.
		var languagesMenu = Add<LanguageMenu>("languagesMenu", canvas);
		menu.languagesMenu = languagesMenu.gameObject;
		Button("Close", languagesMenu.transform, languagesMenu.Close);
		foreach (var (name, words) in languages) {
			var l = Add<Languages>(name, languagesMenu.transform);
			l.gameObject.AddComponent<Image>().sprite = new Sprite { name = "flag " + name };
			l.words = words;
			buttons[name] = (l.gameObject, l.ChangeLanguage);
		}

		var shop = Make("shopMenu", canvas, default, false).transform;
		menu.shopMenu = shop.gameObject;
		menu.coinsShopTxT = Label("coinsShopTxT", shop);
		Button("CloseShop", shop, menu.CloseShop);
		// Both skins use the same three prices, giving buttons Circle0 to Circle2 and Dot0 to
		// Dot2. Each has index i and a price label under it, and index 0 costs nothing.
		int[] prices = { 0, 20, 50 };
		foreach (string kind in new[] { "Circle", "Dot" })
			for (int i = 0; i < prices.Length; i++) {
				var item = Add<Shop>(kind + i, shop);
				item.gameObject.AddComponent<Image>();
				item.price = prices[i];
				item.index = i;
				item.priceTxT = Label(kind + i + " price", item.transform);
				buttons[kind + i] = (item.gameObject, item.BuySelect);
			}

		menu.coinsBg = Make("coinsBg", null, default, false);
		con.coinsCounter = Add<Image>("coinsCounter", menu.coinsBg.transform);
		// The counter starts empty, so Show prints "fill 0.00" for it once the coin background is
		// shown.
		con.coinsCounter.fillAmount = 0;
		con.scorePlusTxT = Label("scorePlusTxT", null, "", false);
		con.scorePlusTxT.gameObject.AddComponent<Points>().speed = 0.05f;
		con.coinPlusTxT = Label("coinPlusTxT", null, "+1", false);
		con.coinPlusTxT.gameObject.AddComponent<Points>().speed = 0.05f;

		con.saveMe = Make("saveMe", null, default, false);
		var saveMe = con.saveMe.transform;
		con.totalCoinsTxT = Label("totalCoinsTxT", saveMe);
		lh.txt[5] = Label("diedLabel", saveMe);
		lh.txt[6] = Label("saveMeLabel", saveMe);
		Add<SaveMeTimer>("SaveMeTimer", saveMe).gameObject.AddComponent<Image>();
		Button("Pay", saveMe, con.PayAndSave);
		Button("Video", saveMe, con.WatchVid);
		Button("NoThanks", saveMe, con.CancelRespawn);

		var social = Add<SocialAPI>("SocialAPI", null);
		social.leaderboard = "highscores";
		// The two arrays are paired by index, so a score of 12 reports score5 and score10.
		social.achievements = new[] { "score5", "score10", "score25", "score50" };
		social.achievementScores = new[] { 5, 10, 25, 50 };

		// The circles: the pivot under the current circle carries the moving circle on its radius;
		// the target circle holds the target groups and the dots that mark them.
		var bottom = Circle(5);
		var pivot = Make("Pivot", bottom.transform);
		var moving = Make("MovingCircle", pivot.transform, At(0));
		moving.AddComponent<RotatingCircle>();
		// Both triggers sit at the moving circle's centre with world scale 1, since keeping world
		// scale cancels the bottom circle's 5 in the local scales. Two centre triggers touch when
		// less than 0.05 + 0.05 = 0.1 apart, and two outer ones when less than 0.3, about 2.9 and
		// 8.6 degrees of arc on the circle of radius 2.
		Trigger("CenterCollRot", moving.transform, 0.05f, false).AddComponent<CollisionManager>().collider = 1;
		Trigger("CollRot", moving.transform, 0.15f, false).AddComponent<CollisionManager>().collider = 2;
		var target = Make("TargetCircle", bottom.transform).transform;
		// Only the three-target group starts active, at 0, 120 and 240 degrees. Each target
		// carries a centre trigger and an outer trigger, like the moving circle's.
		con.threeTargets = Targets("threeTargets", target, true, 0, 120, 240);
		con.twoTargets = Targets("twoTargets", target, false, 0, 180);
		con.oneTarget = Targets("oneTarget", target, false, 0);
		con.threeDots = Make("threeDots", target, At(0));
		con.dotL = Make("dotL", target, At(120));
		con.dotR = Make("dotR", target, At(240));
		con.twoDots = Make("twoDots", target, At(180), false);

		con.currentCircle = con.bottomCircle = bottom;
		con.movingCircle = moving;
		con.targetCircle = target.gameObject;
		con.circlePrefab = Circle(10);
		con.targetMat = lockDotMat;
		con.movingCircleMat = dotMat;

		// Tuning: a level adds its tier's step; the target spins from 6, two targets from 8, the
		// target blinks from 9 and one target is left at 10.
		con.startSpeed = 4;
		con.firstLevelMaxSpeed = 6;
		con.firstLevelSpeedModifier = 0.5f;
		con.secondLevelMaxSpeed = 8;
		con.secondLevelSpeedModifier = 0.5f;
		con.thirdLevelMaxSpeed = 9;
		con.thirdLevelSpeedModifier = 0.25f;
		con.maxSpeed = 10;
		con.hardSpeedModifier = 0.25f;
		con.enemyStartSpeed = 2;
		con.enemySecondMaxSpeed = 3;
		con.enemyMaxSpeed = 4;
		con.scaleSpeed = 0.2f;
		con.nextScale = 4.5f;
		con.newLevelScale = 2;
		con.colorSteps = 5;
		con.alphaValue = 1;
		con.alphaChangeSpeed = 0.04f;
	}

	/// <summary>
	/// Each skin gets three textures, named with indexes 0 to 2, which FileManager.Load picks from
	/// by the saved usedCircle and usedLockDot.
	/// </summary>
	static Texture[] Textures(string name) => Enumerable.Range(0, 3).Select(i => new Texture { name = name + i }).ToArray();

	static AudioSource Sound(string name) => new AudioSource { name = name };

	/// <summary>
	/// At gives the point at the given angle counterclockwise from +x: At(120) is about (-1, 1.73,
	/// 0).
	/// </summary>
	static Vector3 At(float degrees) => new Vector3(Radius * (float)Math.Cos(degrees * Math.PI / 180), Radius * (float)Math.Sin(degrees * Math.PI / 180), 0);

	// Made at the given world position and scale 1, then put under the parent, which keeps both.
	static GameObject Make(string name, Transform parent, Vector3 position = default, bool active = true) {
		var g = new GameObject(name);
		// The position is set while the object has no parent, so it counts as world, and the
		// parent setter then converts it to local. Setting the parent first would make the value
		// count as local to the parent.
		g.transform.localPosition = position;
		g.transform.parent = parent;
		g.SetActive(active);
		return g;
	}

	static T Add<T>(string name, Transform parent) where T : Component, new() => Make(name, parent).AddComponent<T>();

	static Text Label(string name, Transform parent, string text = "", bool active = true) {
		var label = Make(name, parent, default, active).AddComponent<Text>();
		label.text = text;
		return label;
	}

	static void Button(string name, Transform parent, Action onClick) => buttons[name] = (Make(name, parent), onClick);

	static GameObject Circle(float scale) {
		var c = new GameObject("Circle");
		c.transform.localScale = new Vector3(scale, scale, scale);
		c.AddComponent<Renderer>().sharedMaterial = circleMat;
		return c;
	}

	static GameObject Trigger(string name, Transform parent, float radius, bool active = true) {
		// The trigger is centred on its parent. Its world radius is radius times the lossy x
		// scale, which is 1 for each trigger built here.
		var g = Make(name, parent, parent.position, active);
		g.AddComponent<Collider>().radius = radius;
		return g;
	}

	static GameObject Targets(string name, Transform circle, bool active, params float[] angles) {
		var group = Make(name, circle, default, active);
		foreach (float a in angles) {
			var dot = Make("target", group.transform, At(a));
			Trigger("CenterCollTar", dot.transform, 0.05f);
			Trigger("CollTar", dot.transform, 0.15f);
		}
		return group;
	}
}

/// <summary>
/// The scene's event system: a typed click reaches its button in the frame's Update, and only a
/// button on screen responds.
/// </summary>
public class EventSystem : MonoBehaviour {

	/// <summary>
	/// Command sets this and it is cleared after one Update, so each click is tried in one frame
	/// only. A name not on screen is reported and dropped, not retried.
	/// </summary>
	public static string click;

	void Update() {
		if (click == null)
			return;
		if (Host.buttons.TryGetValue(click, out var b) && b.button.activeInHierarchy)
			b.onClick();
		else
			print("no button " + click + " on screen");
		click = null;
	}
}
