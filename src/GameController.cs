using System;
using UnityEngine;

/// <summary>
/// Game-wide settings and state kept across scenes: dev mode, whether the tutorial runs next,
/// the chosen ram model, the Photon region picked in the dev panel and the player's settings.
/// </summary>
public class GameController : Singleton<GameController>
{
    [Serializable]
    public class GameSettings
    {
        public bool IsMusicOn = true;
    }

    public bool devModeEnabled;
    public bool runTutorial;
    public int currentRamIndex;
    // Empty means the region from the Photon settings.
    public string RegionToConnect;
    public GameSettings gameSettings = new GameSettings();

    /// <summary>
    /// Minutes and seconds of a time in seconds, e.g. 75.4 gives "01:15"; below zero gives "00:00".
    /// </summary>
    public string FloatToTimeString(float time)
    {
        int seconds = Mathf.Max(0, Mathf.FloorToInt(time));
        return string.Format("{0:00}:{1:00}", seconds / 60, seconds % 60);
    }
}
