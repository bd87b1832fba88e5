/*
 * Each language button takes its language code from its object name. Clicking it copies its seven
 * words into the shared FileManager, records the language, relabels the UI and the reward line,
 * then closes the menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class Languages : MonoBehaviour {

	FileManager fm;
	public string language;
	public string[] words = new string[7];

	void Awake() {
		language = this.name;
		fm = FileManager.Instance;
		// Only the button matching the saved language sets the main menu's language icon at load.
		if (fm.language == language)
			MainMenu.Singleton.language.sprite = this.GetComponent<Image>().sprite;
	}

	void Start () {
	
	}

	public void ChangeLanguage() {
		fm.playSound(fm.tap);
		MainMenu.Singleton.language.sprite = this.GetComponent<Image>().sprite;
		fm.words[0] = words[0]; // language
		fm.words[1] = words[1]; // score
		fm.words[2] = words[2]; // reward
		fm.words[3] = words[3]; // start
		fm.words[4] = words[4]; // new record
		fm.words[5] = words[5]; // you died
		fm.words[6] = words[6]; // save me
		fm.language = language;
		LanguageHandler.Singleton.ApplyLanguage();
		// CalculateReward reads words[2], so the reward line is rebuilt here in the new language.
		MainMenu.Singleton.CalculateReward();
		MainMenu.Singleton.languagesMenu.SetActive(false);
	}
	
}
