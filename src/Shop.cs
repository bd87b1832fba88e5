/*
 * Each shop item handles one shape, a circle or a dot, chosen by whether its object name contains
 * "Circle" or "Dot". On enable it shows its price and colours itself locked, unlocked or selected
 * from the saved indexes. Clicking selects an unlocked item or buys it when coins cover the price.
 * Either way it swaps the matching material textures and saves.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using System.Collections.Generic;

public class Shop : MonoBehaviour {

	public Text priceTxT;
	public int price, index;
	public bool unlocked;
	/// <summary>
	/// Channel triples from 0 to 255, converted to Unity colours by RGBColor.
	/// </summary>
	static int [] lockedcolor = {0,0,0}, unlockedColor = {125,125,125}, selectedColor = {0,244,255};
	FileManager fm;

	void OnEnable () {
		fm = FileManager.Instance;
		priceTxT.text = price.ToString();
		if (this.name.Contains("Circle") && fm.unlockedCircleIndexes.Contains(index)) {
			if (fm.usedCircle == index)
				GetComponent<Image>().color = RGBColor(selectedColor);
			else
				GetComponent<Image>().color = RGBColor(unlockedColor);
			unlocked = true;
		}
		else if (this.name.Contains("Dot") && fm.unlockedLockDotIndexes.Contains(index)) {
			if (fm.usedLockDot == index)
				GetComponent<Image>().color = RGBColor (selectedColor);
			else
				GetComponent<Image>().color = RGBColor(unlockedColor);
			unlocked = true;
		}
		else {
			GetComponent<Image>().color = RGBColor(lockedcolor);
			unlocked = false;
		}
	}

	public void BuySelect() {
		if (unlocked == true) {
			if (this.name.Contains("Circle")) {
				fm.usedCircle = index;
				fm.circleMat.mainTexture = fm.circle[index];
			}
			else if (this.name.Contains("Dot")) {
				fm.usedLockDot = index;
				fm.dotMat.mainTexture = fm.dot[index];
				fm.lockDotMat.mainTexture = fm.lockDot[index];
			}
			GetComponent<Image>().color = RGBColor(selectedColor);
			fm.playSound(fm.tap);
			fm.Save();
		}
		else {
			// With too few coins, only the tap sound plays and nothing is bought.
			if (fm.coins < price)
				fm.playSound(fm.tap);
			else {
				Analytics.CustomEvent("version1", new Dictionary<string, object>
                { 
					{ "shapesUnlocked", 1 }
				});
				fm.playSound(fm.purchase);
				fm.coins -= price;
				// A purchase also selects the item at once and adds its index to the unlocked
				// list.
				unlocked = true;
				if (this.name.Contains("Circle")) {
					fm.usedCircle = index;
					fm.unlockedCircleIndexes.Add(index);
					fm.circleMat.mainTexture = fm.circle[index];
				}
				else if (this.name.Contains("Dot")) {
					fm.usedLockDot = index;
					fm.unlockedLockDotIndexes.Add(index);
					fm.dotMat.mainTexture = fm.dot[index];
					fm.lockDotMat.mainTexture = fm.lockDot[index];
				}
				GetComponent<Image>().color = RGBColor(selectedColor);
				fm.Save();				
			}
		}
		// Turning the shop menu off and on makes any Shop under it rerun OnEnable, so the previous
		// selection reverts to the unlocked colour.
		MainMenu.Singleton.shopMenu.SetActive(false);
		MainMenu.Singleton.coinsTxT.text = fm.coins.ToString();
		MainMenu.Singleton.coinsShopTxT.text = fm.coins.ToString();
		MainMenu.Singleton.shopMenu.SetActive(true);
	}

	/// <summary>
	/// Caps each channel at 255 and scales it to 0–1, so 125 becomes about 0.49 and 244 about 0.96.
	/// </summary>
	Color RGBColor (int[] colors) {
		float r = colors[0];
		float g = colors[1];
		float b = colors[2];
		if (r > 255)
			r = 255;
		if (g > 255)
			g = 255;
		if (b > 255)
			b = 255;
		r /= 255;
		g /= 255;
		b /= 255;
		return new Color(r,g,b);
	}
}
