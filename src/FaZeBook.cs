/*
 * Initializes the Facebook SDK if needed and pauses time while the SDK hides the game. Share posts
 * a feed message built from the saved high score and records an analytics event when a share
 * succeeds.
 */
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using System;
using System.Collections.Generic;
using UnityEngine.Analytics;

public class FaZeBook : MonoBehaviour {

    public string topMessage;
    public string midMessage;
    public string botMessage;
    public string appLink;
    public string imageLink;

    private void Awake()
    {
        if (!FB.IsInitialized)
        {
            FB.Init(OnInitComplete, OnHideUnity, null);
        }
    }

    void OnInitComplete()
    {
        string initInfo = string.Format("OnInitCompleteCalled IsLoggedIn='{0}' IsInitialized='{1}'", FB.IsLoggedIn, FB.IsInitialized);
    }

    /// <summary>
    /// timeScale 0 stops time-scaled updates while Facebook UI covers the game.
    /// </summary>
    void OnHideUnity(bool isGameShown)
    {
        if (isGameShown)
        {
            Time.timeScale = 1.0f;
        }
        else
        {
            Time.timeScale = 0.0f;
        }
    }

    public void Share()
    {
        FileManager.Instance.playSound(FileManager.Instance.tap);

        // For example, a high score of 42 gives topMessage followed by "42!".
        string message = topMessage + FileManager.Instance.highscore.ToString() + "!";

        print(message);

        FB.FeedShare(string.Empty, new Uri(appLink), message, botMessage,
            midMessage, new Uri(imageLink), string.Empty, ShareCallback);
    }

    void ShareCallback(IResult result)
    {
        if (result.Cancelled)
        {
            print("Cancelled");
        }
        else if (!string.IsNullOrEmpty(result.Error))
        {
            print("Error on share!");
        }
        else if (!string.IsNullOrEmpty(result.RawResult))
        {
            // A share counts only when it is not cancelled, has no error and returns a non-empty
            // raw result.
            Analytics.CustomEvent("version1", new Dictionary<string, object>
               {
                   { "fbshared", 1 }
               });
            print("GOOD");
        }
    }
}
