using UnityEngine;

/// <summary>
/// Signs the player in to the game services and reports each round's score and achievements.
/// </summary>
public class SocialAPI : MonoBehaviour {

	public static SocialAPI Singleton;
	public string leaderboard;
	// achievements[i] is unlocked by a round that scores achievementScores[i] or more.
	public string[] achievements;
	public int[] achievementScores;

	void Awake() {
		Singleton = this;
	}

	void Start () {
		Social.localUser.Authenticate(success => {});
	}

	public void CheckAchievements(int score) {
		if (!Social.localUser.authenticated)
			return;
		Social.ReportScore(score, leaderboard, success => {});
		for (int i = 0; i < achievements.Length; i++) {
			if (score >= achievementScores[i])
				Social.ReportProgress(achievements[i], 100.0, success => {});
		}
	}
}
