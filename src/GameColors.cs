/*
 * Shared colours for map points and racer rows. They are mutable static fields, so a change made
 * anywhere affects every screen that reads them afterwards.
 */
using UnityEngine;

/// <summary>
/// Colours the map and race screens paint with.
/// </summary>
public static class GameColors
{
    public static Color racePointLocked = new Color(0.35f, 0.35f, 0.35f, 1f);
    public static Color racePointLine = new Color(0.6f, 0.6f, 0.6f, 1f);
    public static Color racePointCurrent = new Color(1f, 0.8f, 0f, 1f);
    public static Color racePointActive = new Color(0.2f, 0.75f, 0.2f, 1f);
    public static Color racerBgEmpty = new Color(0.2f, 0.2f, 0.2f, 0.5f);
    /// <summary>
    /// Same yellow as racePointCurrent, and racerWinnerColors repeats the green of racePointActive.
    /// </summary>
    public static Color racePlayerColor = new Color(1f, 0.8f, 0f, 1f);
    public static Color racerWinnerColors = new Color(0.2f, 0.75f, 0.2f, 1f);
    public static Color racerLoserColors = new Color(0.8f, 0.2f, 0.2f, 1f);
    public static Color raceEliminatedColor = new Color(0.5f, 0.5f, 0.5f, 1f);
}
