/*
 * Serializable record of saved player settings, score, coins, reward time, shop selections,
 * unlocked indexes and the seven interface words.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
internal class PlayerData {
    public bool soundOn;
    public int highscore,
	coins;
    public DateTime oldDate;
    public string language;
    public int usedLockDot, usedCircle;
    public List<int> unlockedLockDotIndexes, unlockedCircleIndexes;
    public string[] words = new string[7];
}
