using UnityEngine;

/// <summary>
/// Lives on a persistent object of the loader scene: the maps with their races, the racers, the
/// daily races and the race being played. Map progress (lastRaceId) is saved per map in PlayerPrefs.
/// </summary>
public class RacingController : MonoBehaviour {
    /// <summary>
    /// One per LevelType, in the order of MapController.levels: Travel, Desert, Winter, City.
    /// </summary>
    public RacingMapData[] maps;
    public RacerData[] racers;
    /// <summary>
    /// Race of daily bonus day N is dailyRaces[N - 1], repeating after the last one.
    /// </summary>
    public RaceData[] dailyRaces;

    public RacingType currentRacingType;
    public RacingMapData currentMap;
    public RaceData customizedRace;
    public int currentBonusDay;

    private static RacingController _instance;

    public static RacingController instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<RacingController>();
            }

            return _instance;
        }
    }

    private void Awake() {
        _instance = this;
        DontDestroyOnLoad(gameObject);

        foreach (RacingMapData map in maps) {
            map.lastRaceId = PlayerPrefs.GetInt(progressKey(map), 0);
            if (map.levelType == DataController.instance.selectedLevel) {
                currentMap = map;
            }
        }
    }

    private static string progressKey(RacingMapData map) {
        return "lastRaceId_" + map.levelType;
    }

    public RaceData currentRace {
        get {
            if (currentRacingType == RacingType.Customized) {
                return customizedRace;
            }
            if (currentRacingType == RacingType.DailyRacing) {
                return dailyRaces[Mathf.Max(currentBonusDay - 1, 0) % dailyRaces.Length];
            }
            return getRaceData(currentMap.currentRaceId);
        }
    }

    public void setCurrentMap(int id) {
        currentMap = maps[id];
    }

    /// <summary>
    /// Null when the current map has no race with that id.
    /// </summary>
    public RaceData getRaceData(int raceId) {
        foreach (RaceData race in currentMap.races) {
            if (race.id == raceId) {
                return race;
            }
        }
        return null;
    }

    public RacerData getRacerDataFromName(RacerLabels label) {
        foreach (RacerData racer in racers) {
            if (racer.label == label) {
                return racer;
            }
        }
        return null;
    }

    /// <summary>
    /// The Player racer, named with the player's name.
    /// </summary>
    public RacerData getPlayerData() {
        RacerData player = getRacerDataFromName(RacerLabels.Player);
        player.avatar.name = DataController.instance.playerName;
        return player;
    }

    /// <summary>
    /// The racer AI among the traffic controller's children whose name is the racer's vehicleName.
    /// </summary>
    public AIController getAiControllerForRacer(RacerLabels label) {
        string vehicleName = getRacerDataFromName(label).vehicleName;
        Transform traffic = TrafficController.instance.transform;
        for (int i = 0; i < traffic.childCount; i++) {
            AIController ai = traffic.GetChild(i).GetComponent<AIController>();
            if (ai.name == vehicleName) {
                return ai;
            }
        }
        return null;
    }

    /// <summary>
    /// After winning the newest open race of the map, the next race opens (up to races.Length)
    /// and the progress is saved.
    /// </summary>
    public void setToNextRace() {
        if (currentMap.currentRaceId == currentMap.lastRaceId && currentMap.lastRaceId < currentMap.races.Length) {
            currentMap.lastRaceId++;
            PlayerPrefs.SetInt(progressKey(currentMap), currentMap.lastRaceId);
            PlayerPrefs.Save();
        }
    }
}
