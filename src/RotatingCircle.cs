/*
 * Finds child colliders by name in Awake; "CenterCollRot" is tested first because such names also
 * contain "CollRot".
 */
using UnityEngine;

public class RotatingCircle : MonoBehaviour {

	public GameObject movingCircleCenterCollider, movingCircleCollider;

	void Awake() {
		foreach (Transform t in transform) {
			if (t.name.Contains("CenterCollRot"))
				movingCircleCenterCollider = t.gameObject;
			else if (t.name.Contains("CollRot"))
				movingCircleCollider = t.gameObject;
		}
	}

}
