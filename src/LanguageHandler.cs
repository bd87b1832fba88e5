using UnityEngine;
using UnityEngine.UI;

public class LanguageHandler : MonoBehaviour {

	public static LanguageHandler Singleton;
	FileManager fm;
	public Text[] txt = new Text[7];

	void Awake() {
		Singleton = this;
	}

	// Use this for initialization
	void Start () {
		fm = FileManager.Instance;
		ApplyLanguage();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Copies six of the seven words into labels; slot 2 (reward) has no label here and is drawn by
	/// MainMenu.CalculateReward instead, so txt[2] is never written.
	/// </summary>
	public void ApplyLanguage() {
		Singleton.txt[0].text = fm.words[0]; // Language
		Singleton.txt[1].text = fm.words[1]; // Score
		Singleton.txt[3].text = fm.words[3]; // start
		Singleton.txt[4].text = fm.words[4]; // new record
		Singleton.txt[5].text = fm.words[5]; // you died
		Singleton.txt[6].text = fm.words[6]; // save me
		fm.Save();
	}
	
}
