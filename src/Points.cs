/*
 * Fades a text out. Alpha returns to full on each enable, drops by speed every fixed step, is
 * clamped at zero, and the object then deactivates.
 */
using UnityEngine;
using UnityEngine.UI;

public class Points : MonoBehaviour {

	public Text txt;
	public float speed;

	void Awake() {
		txt = this.GetComponent<Text>();
	}

	void OnEnable() {
		txt.color = new Color(txt.color.r, txt.color.g, txt.color.b, 1f);
	}

	// Update is called once per frame
	void FixedUpdate () {
		if (txt.color.a > 0f) {
			float a = txt.color.a - speed;
			if (a < 0f)
				a = 0f;
			txt.color = new Color(txt.color.r, txt.color.g, txt.color.b, a);
			if (a <= 0f)
				this.gameObject.SetActive(false);
		}
	}
	
}
