// Stand-in for Unity's UI, SceneManagement, Analytics and Social (game services) parts, which are
// not rebuilt: labels and images hold what the scripts set, a scene load goes through the engine
// stand-in, and the services print what they would send and answer success.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI {
	public class Text : Component {
		public string text = "";
		public Color color = new Color(1, 1, 1);
	}

	public class Image : Component {
		public Sprite sprite;
		public float fillAmount = 1;
		public Color color = new Color(1, 1, 1);
	}
}

namespace UnityEngine.SceneManagement {
	public static class SceneManager {
		// Only scene 0 is built; it is loaded again at the end of the frame.
		public static void LoadScene(int sceneBuildIndex) => Engine.reload = true;
	}
}

namespace UnityEngine.Analytics {
	public static class Analytics {
		public static void CustomEvent(string customEventName, IDictionary<string, object> eventData) =>
			Console.WriteLine("analytics " + customEventName + ": " + string.Join(", ", eventData.Select(e => e.Key + " = " + e.Value)));
	}
}

namespace UnityEngine {
	public static class Social {
		public static LocalUser localUser = new LocalUser();

		public static void ReportScore(long score, string board, Action<bool> callback) {
			Console.WriteLine("social: score " + score + " to " + board);
			callback(true);
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) {
			Console.WriteLine("social: achievement " + achievementID + " " + progress + "%");
			callback(true);
		}
	}

	public class LocalUser {
		public bool authenticated;

		public void Authenticate(Action<bool> callback) {
			authenticated = true;
			Console.WriteLine("social: signed in");
			callback(true);
		}
	}
}
