using UnityEngine;


public class CollisionManager : MonoBehaviour {
    private bool hit;
    private Controller con;
    //collider tells the script what collider it is resting on
    //if the Fixed Rotating Circle is the collider, collider = 1
    //if the Moving Circle is the collider, collider = 2
    public int collider;

    // Use this for initialization
    void OnEnable() {
        // Cleared on each enable so a hit from an earlier activation is not counted.
        hit = false;
        // The delay lets OnTriggerEnter set hit first; the string must match the CheckCollision
        // method name.
        Invoke("CheckCollision", 0.02f);
        con = Controller.Singleton;
        print("hello");
    }
	
    //invoked after 0.02 seconds of collider activation
    //intended function: if the moving circle is not on the fixed circle, GAMEOVER, if it is, Reset Moving Circle
    private void CheckCollision() {
        // A collider value other than 1 or 2 does nothing here.
        if (collider == 1 && !hit) {
            con.movingCircle.GetComponent<RotatingCircle>().movingCircleCollider.SetActive(true);
        } else if (collider == 2 && !hit) {
            con.GameOver();
        }
    }

    //for the fixed circle, checks if there is a second collider
    private void OnTriggerEnter(Collider other) {
        if (collider == 1 && other.gameObject.name == "CenterCollTar") {
            con.ScorePoints(2);
            hit = true;
        } else if (collider == 2 && other.gameObject.name == "CollTar") {
            con.ScorePoints(1);
            hit = true;
        }
    }
}
