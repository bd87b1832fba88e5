/*
 * Runs a tap-timing circle game. The current circle rotates until a tap stops it. ScorePoints,
 * called from outside this class, schedules NextLevel. NextLevel spawns and colours a new circle
 * and sets preparingNext, so FixedUpdate shrinks the old and new levels into place before play
 * resumes. Speed rises through tiers, raising the music pitch and swapping the dot and target
 * layouts. On a loss, GameOver offers one paid or video save, and Death records the score and sets
 * lostGame. FixedUpdate then grows and peels off the nested levels one by one until none remain,
 * and reloads scene 0.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class Controller : MonoBehaviour {

	/// <summary>
	/// moveModifier flips sign each level to alternate the rotation direction; canMove is a 0/1
	/// multiplier that freezes rotation after a tap.
	/// </summary>
	int moveModifier = 1, canMove = 1;
	/// <summary>
	/// preparingNext starts true so play waits for the first shrink transition; enabledOnce is set
	/// by the first OnDisable, caused by Start deactivating the object.
	/// </summary>
	bool lost, lostGame, preparingNext = true, enabledOnce;
    public bool respawned;
	float actualMoveSpeed;

	FileManager fm;

	public Material targetMat, movingCircleMat;
	public float alphaChangeSpeed;
	public float alphaValue;

	public GameObject currentCircle, movingCircle, targetCircle, lastLevel;
	public GameObject circlePrefab;
	public GameObject bottomCircle;

	public GameObject threeDots, twoDots, dotL, dotR;
	public GameObject threeTargets, twoTargets, oneTarget;
	public GameObject saveMe;

	/// <summary>
	/// colorGradient colours the circles and colorDotGradient the target and moving circle;
	/// NextColor indexes both with the same index, so they need equal lengths.
	/// </summary>
	public int[][] colorGradient = new int[][]
	{
		new int[]{255, 19, 105},
		new int[]{255, 65, 210},
		new int[]{68, 35, 255},
		new int[]{42, 255, 180},
		new int[]{49, 255, 76},
		new int[]{249, 245, 242},
		new int[]{255, 210, 41},
		new int[]{255, 80, 42}
	};

	public int[][] colorDotGradient = new int[][]
	{
		new int[]{222, 0, 20},
		new int[]{255, 13, 191},
		new int[]{54, 38, 255},
		new int[]{33, 254, 194},
		new int[]{0, 255, 43},
		new int[]{255, 255, 255},
		new int[]{240, 255, 0},
		new int[]{255, 108, 0}
	};

	public float speed, enemySpeed, scaleSpeed, nextScale, newLevelScale, startSpeed, enemyStartSpeed, firstLevelSpeedModifier, secondLevelSpeedModifier, thirdLevelSpeedModifier, hardSpeedModifier;
	public float firstLevelMaxSpeed, secondLevelMaxSpeed, thirdLevelMaxSpeed, maxSpeed, enemySecondMaxSpeed, enemyMaxSpeed;
	public int score, circles;
	public float musicSpeed = 5;

	public Text scoreTxT, scorePlusTxT, coinPlusTxT, totalCoinsTxT;
	public Image coinsCounter;

	public static Controller Singleton;

	/// <summary>
	/// colorSteps is how many levels one blend between palette entries takes; the step fields are
	/// per-level increments in 0–1 colour units.
	/// </summary>
	public int lastColorIndex, nextColorIndex, nextColorDotIndex, colorSteps;
	public float rStep, gStep, bStep, r2Step, g2Step, b2Step;

	public void Awake() {
		Singleton = this;
	}

	void Start () {
		fm = FileManager.Instance;
		// Deactivating here leaves the game idle until other code enables it, and arms enabledOnce
		// through OnDisable.
		gameObject.SetActive(false);
	}

	public void OnDisable() {
		enabledOnce = true;
	}

	public void OnEnable() {
		// The first OnEnable runs before Start, while fm is still unset, so it must return early.
		if(!enabledOnce)
			return;

		targetCircle.transform.rotation = Quaternion.Euler(0, 0, Random.Range(0, 360));
		enemySpeed = enemyStartSpeed;
		speed = startSpeed;
		actualMoveSpeed = speed / 4;
		// NextColor increments before use, so play starts on the entry after this random index,
		// wrapping to 0.
		lastColorIndex = Random.Range(0, colorGradient.Length);
		NextColor();

		if(fm.bannerView != null)
			fm.bannerView.Show();

		// At speed == startSpeed this gives exactly 0.85; with musicSpeed 5 and speed at twice
		// startSpeed, it gives 0.85 + 0.4 - 0.2 = 1.05.
		fm.music.pitch = 0.85f + speed / musicSpeed / startSpeed - 1f / musicSpeed;

		// The blinking in FixedUpdate may have left the target partly transparent.
		targetMat.color = new Color(targetMat.color.r, targetMat.color.g, targetMat.color.b, 1);

	}

	/// <summary>
	/// Advances the palette with wraparound and paints currentCircle. It picks the next entry, and
	/// the dot entry one beyond it, then sets per-level steps that NextLevel multiplies by the
	/// level count within the cycle. For example, a channel going from 255 to 55 with colorSteps 4
	/// gets (55 - 255) / 1020 ≈ -0.196 per level.
	/// </summary>
	void NextColor() {
		lastColorIndex++;
		if(lastColorIndex == colorGradient.Length){
			lastColorIndex = 0;
		}

		currentCircle.GetComponent<Renderer>().material.color = RGBColor(colorGradient[lastColorIndex]);

		if(lastColorIndex == colorGradient.Length - 1){
			nextColorIndex = 0;
		}
		else{
			nextColorIndex = lastColorIndex + 1;
		}

		// Wraps by subtracting the length: with 8 entries, nextColorIndex 7 gives 8 - 8 = 0.
		nextColorDotIndex = nextColorIndex + 1;
		if(nextColorDotIndex >= colorDotGradient.Length){
			nextColorDotIndex = nextColorIndex + 1 - colorDotGradient.Length;
		}


		targetMat.color = RGBColor(colorDotGradient[nextColorIndex]);
		movingCircleMat.color = RGBColor(colorDotGradient[nextColorIndex]);

		rStep = (colorGradient[nextColorIndex][0] - colorGradient[lastColorIndex][0])/(colorSteps*255f);
		gStep = (colorGradient[nextColorIndex][1] - colorGradient[lastColorIndex][1])/(colorSteps*255f);
		bStep = (colorGradient[nextColorIndex][2] - colorGradient[lastColorIndex][2])/(colorSteps*255f);

		r2Step = (colorDotGradient[nextColorDotIndex][0] - colorDotGradient[nextColorIndex][0])/(colorSteps*255f);
		g2Step = (colorDotGradient[nextColorDotIndex][1] - colorDotGradient[nextColorIndex][1])/(colorSteps*255f);
		b2Step = (colorDotGradient[nextColorDotIndex][2] - colorDotGradient[nextColorIndex][2])/(colorSteps*255f);
	}
	
	void Update () {
		if(preparingNext)
			return;
		
		//Escape
		if(Input.GetKeyDown("escape")){
			if(!lost){
				fm.playSound(fm.tap);
				Application.LoadLevel(0);
			}
			else{
				if(!lostGame){
					fm.playSound(fm.tap);
					CancelRespawn();
				}
				else{
					fm.playSound(fm.tap);
					fm.music.pitch = 0.85f;
					Application.LoadLevel(0);
				}
			}
		}


		// A tap freezes rotation and enables the centre collider on RotatingCircle; during the end
		// sequence, each tap makes the grow-out ten times faster.
		if(Input.GetMouseButtonDown(0) || Input.GetKeyDown("a")){
			if(!lost){
				canMove = 0;
				movingCircle.GetComponent<RotatingCircle>().movingCircleCenterCollider.SetActive(true);
			}

			if(lostGame){
				scaleSpeed *= 10;
			}
		}
	}

	void FixedUpdate () {
		if(!lostGame){
			if(!preparingNext){
				currentCircle.transform.Rotate(0, 0, actualMoveSpeed * moveModifier * canMove);
				// The target counter-rotates only from firstLevelMaxSpeed upward, in the opposite
				// direction to the circle.
				if(speed >= firstLevelMaxSpeed){
					targetCircle.transform.Rotate(0, 0, enemySpeed/4 * -moveModifier * canMove);
				}

				// From thirdLevelMaxSpeed the alpha ping-pongs, overshooting to 1.25 and -0.1.
				// Values past 1 or below 0 apply as 1 or 0, so the target holds fully visible or
				// hidden for a few steps at each end.
				if(speed >= thirdLevelMaxSpeed){
					alphaValue += alphaChangeSpeed;

					if(alphaValue >= 1.25f || alphaValue <= -0.1f){
						alphaChangeSpeed *= -1;
						if(alphaValue > 1){
							alphaValue = 1;
						}
						else{
							alphaValue = -0.1f;
						}
					}
					if(alphaValue > 0 && alphaValue <= 1){
						targetMat.color = new Color(targetMat.color.r, targetMat.color.g, targetMat.color.b, alphaValue);
					}
					else{
						if(alphaValue < 0){
							targetMat.color = new Color(targetMat.color.r, targetMat.color.g, targetMat.color.b, 0);
						}
						if(alphaValue > 1){
							targetMat.color = new Color(targetMat.color.r, targetMat.color.g, targetMat.color.b, 1);
						}
					}
				}
			}
			else{
				// The transition shrinks the previous level toward nextScale at a rate tied to
				// speed, snapping when it overshoots.
				if(lastLevel != null){
					if(lastLevel.transform.localScale.z > nextScale){
						lastLevel.transform.localScale -= new Vector3(
							scaleSpeed * (actualMoveSpeed / 2),
							scaleSpeed * (actualMoveSpeed / 2),
							scaleSpeed * (actualMoveSpeed / 2)
						);
					}
					else{
						if(lastLevel.transform.localScale.z < nextScale){
							lastLevel.transform.localScale = new Vector3(nextScale, nextScale, nextScale);
						}
					}
				}

				// The new circle shrinks to scale 5 twenty times faster than the old level.
				if(currentCircle.transform.localScale.z > 5){
					currentCircle.transform.localScale -= new Vector3(
						scaleSpeed * 20 * (actualMoveSpeed / 2),
						scaleSpeed * 20 * (actualMoveSpeed / 2),
						scaleSpeed * 20 * (actualMoveSpeed / 2)
					);
				}
				else{
					if(currentCircle.transform.localScale.z <= 5){
						currentCircle.transform.localScale = new Vector3(5, 5, 5);
					}
				}

				// Play resumes only when both scales have arrived; the speed then grows by the
				// modifier of the tier it is currently below.
				if(lastLevel != null){
					if(lastLevel.transform.localScale.z <= nextScale){
						if(currentCircle.transform.localScale.z <= 5){
							lastLevel.transform.localScale = new Vector3(nextScale, nextScale, nextScale);
							currentCircle.transform.localScale = new Vector3(5, 5, 5);
							targetCircle.transform.parent = null;
							if(speed < maxSpeed){
								if(speed < firstLevelMaxSpeed){
									speed += firstLevelSpeedModifier;
								}
								else{
									if(speed < secondLevelMaxSpeed){
										speed += secondLevelSpeedModifier;
									}
									else
									{
										if(speed < thirdLevelMaxSpeed){
											speed += thirdLevelSpeedModifier;
											enemySpeed = enemySecondMaxSpeed;

											// dotL still being active marks the three-dot layout,
											// so the swap to two dots happens once.
											if(dotL.active){
												dotL.SetActive(false);
												dotR.SetActive(false);
												twoDots.SetActive(true);
												threeTargets.SetActive(false);
												twoTargets.SetActive(true);
											}
										}
										else{
											speed += hardSpeedModifier;
										}
									}
								}
								fm.music.pitch = 0.85f + speed / musicSpeed / startSpeed - 1f / musicSpeed;
								actualMoveSpeed = speed/4;
							}
							// At max speed the enemy speed is fixed and only the single-target
							// layout remains.
							if(speed >= maxSpeed){
								enemySpeed = enemyMaxSpeed;

								if(dotL.active || twoDots.active){
									dotL.SetActive(false);
									dotR.SetActive(false);
									twoDots.SetActive(false);
									threeTargets.SetActive(false);
									twoTargets.SetActive(false);
									oneTarget.SetActive(true);
								}
							}
							canMove = 1;
							preparingNext = false;
						}
					}
				}
				else{
					// The first level has no previous level, so it waits only for the circle
					// shrink and leaves the speed unchanged.
					if(currentCircle.transform.localScale.z <= 5){
						currentCircle.transform.localScale = new Vector3(5, 5, 5);
						targetCircle.transform.parent = null;
						preparingNext = false;
					}
				}
			}
		}
		else{
			// After death the pitch eases down by 0.002 per fixed step to 0.85.
			if(fm.music.pitch > 0.85f){
				fm.music.pitch -= 0.002f;
			}
			else{
				fm.music.pitch = 0.85f;
			}
			if(currentCircle != null){
				// NextLevel and Death nest each old level under the newer one, so a grown circle's
				// child is the previous level. Reaching scale 20 moves currentCircle to that child
				// and bottomCircle back down its chain, re-enabling it, then destroys the grown
				// level. When bottomCircle itself is destroyed, currentCircle compares as null and
				// scene 0 reloads.
				if(currentCircle.transform.localScale.z < 20){
					currentCircle.transform.localScale += new Vector3(
						scaleSpeed * (5f/4f),
						scaleSpeed * (5f/4f),
						scaleSpeed * (5f/4f)
					);
				}
				else{
					if(currentCircle != bottomCircle){
						foreach(Transform child in currentCircle.transform){
							child.parent = null;
							currentCircle = child.gameObject;
						}
						foreach(Transform child in bottomCircle.transform){
							bottomCircle = child.gameObject;
							bottomCircle.SetActive(true);
						}
						circles--;
					}
					Destroy(lastLevel.gameObject);
					lastLevel = currentCircle;
				}
			}
			else{
				Application.LoadLevel(0);
			}
		}
	}

	void ResetCoinFill()
	{
		coinsCounter.fillAmount = 0;
	}

	/// <summary>
	/// A 1-point score resets the streak. Other scores raise the points2 pitch by 0.2 from 0.6 and
	/// add a quarter of fill. When the pitch is no longer below 1.2, after nominally three such
	/// scores, the fourth fills the bar, awards one saved coin and resets.
	/// </summary>
	public void ScorePoints(int points) {
		score += points;
		scoreTxT.text = score.ToString();

		if(points == 1){
			fm.playSound(fm.point1);
			fm.points2.pitch = 0.6f;
			coinsCounter.fillAmount = 0;
		}
		else{
			if(fm.points2.pitch < 1.2f){
				
				// The bar can still be full if the delayed ResetCoinFill has not run yet: cancel it, so it
				// does not empty the new fill.
				if(coinsCounter.fillAmount == 1)
				{	
					CancelInvoke("ResetCoinFill");
					coinsCounter.fillAmount = 0;
				}
				fm.playSound(fm.points2);
				fm.points2.pitch += 0.2f;

				coinsCounter.fillAmount += 0.25f;
			}
			else{
				coinPlusTxT.gameObject.SetActive(true);
				coinsCounter.fillAmount += 0.25f;

				fm.coins += 1;
				fm.Save();

				fm.playSound(fm.pointsPerfect);
				fm.points2.pitch = 0.6f;

				// ResetCoinFill runs by name after half a second so the full bar stays visible
				// briefly.
				Invoke("ResetCoinFill", 0.5f);
			}
		}

		scorePlusTxT.color = new Color(scorePlusTxT.color.r, scorePlusTxT.color.g, scorePlusTxT.color.b, 1);
		scorePlusTxT.text = "+" + points;
		scorePlusTxT.gameObject.SetActive(true);

		print("+" + points);

		// The 0.1 s delay runs NextLevel after the score feedback is shown.
		Invoke("NextLevel", 0.1f);
	}

	/// <summary>
	/// Reverses the direction, disables both moving-circle colliders, detaches the rig, resets its
	/// scale, nests the old level under the current one and instantiates a new circle. The new
	/// circle is coloured by interpolating from the palette entry.
	/// </summary>
	public void NextLevel() {
		circles++;
		moveModifier *= -1;
		movingCircle.GetComponent<RotatingCircle>().movingCircleCenterCollider.SetActive(false);
		movingCircle.GetComponent<RotatingCircle>().movingCircleCollider.SetActive(false);
		movingCircle.transform.parent.parent = null;
		movingCircle.transform.parent.localScale = new Vector3(newLevelScale, newLevelScale, newLevelScale);
		targetCircle.transform.localScale = new Vector3(newLevelScale, newLevelScale, newLevelScale);
		targetCircle.transform.rotation = Quaternion.Euler(0, 0, Random.Range(0, 360));
		if(lastLevel != null){
			lastLevel.transform.parent = currentCircle.transform;
		}
		lastLevel = currentCircle;

		// Maps circles to 1..colorSteps. With colorSteps 4, circle 5 gives 1 and circle 8 gives 4,
		// a full step to the next entry, after which NextColor runs because 8 % 4 == 0.
		int circleLoopIndex = circles % colorSteps;
		if(circleLoopIndex == 0){
			circleLoopIndex = colorSteps;
		}

		currentCircle = Instantiate(circlePrefab);

		float r = colorGradient[lastColorIndex][0] / 255f + rStep * circleLoopIndex;
		float g = colorGradient[lastColorIndex][1] / 255f + gStep * circleLoopIndex;
		float b = colorGradient[lastColorIndex][2] / 255f + bStep * circleLoopIndex;

		// The clamps keep each channel within 0–1, since float steps can drift slightly past the
		// target.
		if(r > 1){
			r = 1;
		}
		else{
			if(r < 0){
				r = 0;
			}
		}

		if(g > 1){
			g = 1;
		}
		else{
			if(g < 0){
				g = 0;
			}
		}

		if(b > 1){
			b = 1;
		}
		else{
			if(b < 0){
				b = 0;
			}
		}

		currentCircle.GetComponent<Renderer>().material.color = new Color(r, g, b);


		float r2 = colorDotGradient[nextColorIndex][0] / 255f + r2Step * circleLoopIndex;
		float g2 = colorDotGradient[nextColorIndex][1] / 255f + g2Step * circleLoopIndex;
		float b2 = colorDotGradient[nextColorIndex][2] / 255f + b2Step * circleLoopIndex;

		if(r2 > 1){
			r2 = 1;
		}
		else{
			if(r2 < 0){
				r2 = 0;
			}
		}

		if(g2 > 1){
			g2 = 1;
		}
		else{
			if(g2 < 0){
				g2 = 0;
			}
		}

		if(b2 > 1){
			b2 = 1;
		}
		else{
			if(b2 < 0){
				b2 = 0;
			}
		}

		targetMat.color = new Color(r2, g2, b2);
		movingCircleMat.color = new Color(r2, g2, b2);

		if(circles % colorSteps == 0){
			NextColor();
		}

		movingCircle.transform.parent.parent = currentCircle.transform;
		targetCircle.transform.parent = currentCircle.transform;

		// Beyond 70 levels the innermost visible circle is hidden and bottomCircle moves outward
		// to its parent.
		if(circles > 70){
			bottomCircle.SetActive(false);

			bottomCircle = bottomCircle.transform.parent.gameObject;
		}

		// Hands control to the FixedUpdate transition, which clears the flag when the scales
		// settle.
		preparingNext = true;
	}

	public void WatchVid()
	{
		fm.playSound(fm.tap);
		fm.ShowRewardedAd();
	}

	/// <summary>
	/// A save costs 10 coins; with fewer, only the tap sound plays.
	/// </summary>
	public void PayAndSave()
	{
		fm.playSound(fm.tap);
		if(fm.coins >= 10){

			fm.coins -= 10;
			fm.Save();
			saveMe.SetActive(false);
			Respawn();
		}
	}

	/// <summary>
	/// respawned stays true, so the next GameOver goes straight to Death instead of offering
	/// another save.
	/// </summary>
	public void Respawn()
	{
		movingCircle.GetComponent<RotatingCircle>().movingCircleCenterCollider.SetActive(false);
		movingCircle.GetComponent<RotatingCircle>().movingCircleCollider.SetActive(false);
		canMove = 1;
		lost = false;
		respawned = true;
		MainMenu.Singleton.coinsBg.SetActive(true);
		if(fm.bannerView != null)
			fm.bannerView.Show();
	}

	/// <summary>
	/// Called on a loss; shows the save prompt only if no respawn has been used yet.
	/// </summary>
	public void GameOver() {
		MainMenu.Singleton.coinsBg.SetActive(false);

		fm.points2.pitch = 0.6f;
		ResetCoinFill();

		if(fm.bannerView != null)
			fm.bannerView.Hide();
		
		lost = true;
		print("lost");

		if(!respawned){
			totalCoinsTxT.text = fm.coins.ToString();
			saveMe.SetActive(true);
		}
		else{	
			Death();
		}
	}

	public void CancelRespawn()
	{
		saveMe.SetActive(false);
		Death();
	}

	/// <summary>
	/// The highscore event sends the previous best before it is overwritten. Destroying the rig and
	/// nesting the current level as NextLevel does lets the lostGame branch of FixedUpdate peel
	/// every level.
	/// </summary>
	public void Death()
	{
		if(score > fm.highscore){
			Analytics.CustomEvent("version1", new Dictionary<string, object>
				{
					{ "highscore", fm.highscore }
				});
			fm.highscore = score;
			fm.Save();
		}

		Analytics.CustomEvent("version1", new Dictionary<string, object>
			{
				{ "score", score }
			});

		SocialAPI.Singleton.CheckAchievements(score);

		Destroy(movingCircle.transform.parent.gameObject);
		Destroy(targetCircle.gameObject);
		if(lastLevel != null){
			lastLevel.transform.parent = currentCircle.transform;
		}
		lastLevel = currentCircle;
		lostGame = true;

		fm.lastScore = score;
	}

	/// <summary>
	/// Only values above 255 are clamped; the channels are then scaled to 0–1.
	/// </summary>
	Color RGBColor(int[] colors) {
		float c1 = colors[0];
		float c2 = colors[1];
		float c3 = colors[2];
		if(c1 > 255){
			c1 = 255;
		}
		if(c2 > 255){
			c2 = 255;
		}
		if(c3 > 255){
			c3 = 255;
		}
		c1 = c1/255;
		c2 = c2/255;
		c3 = c3/255;
		
		return new Color(c1, c2, c3);
	}

}
