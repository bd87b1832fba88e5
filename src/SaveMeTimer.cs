/*
 * Drains the image fill by 0.2 per second, so a full fill lasts five seconds, then hides save-me
 * and calls Death.
 */
using UnityEngine;
using UnityEngine.UI;

public class SaveMeTimer : MonoBehaviour {

	public Image img;

	void Start() {
		img = this.GetComponent<Image>();
	}

	void FixedUpdate () {
		float a = img.fillAmount - 0.2f*Time.deltaTime;
		if (a >= 0f)
			img.fillAmount = a;
		else {
			Controller.Singleton.saveMe.SetActive(false);
			Controller.Singleton.Death();
		}
	}
	
}
