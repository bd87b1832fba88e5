/*
 * Hides the language panel at startup, and closes it with a tap sound.
 */
using UnityEngine;

public class LanguageMenu : MonoBehaviour {
	
	FileManager fm;

	void Start () {
		this.gameObject.SetActive(false);
		fm = FileManager.Instance;
	}

	public void Close() {
		fm.playSound(fm.tap);
		MainMenu.Singleton.languagesMenu.SetActive(false);
	}

}
