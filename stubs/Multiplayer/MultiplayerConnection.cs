// Stand-in for the multiplayer game server: serves rooms and, as the opponent, the game this player saved last (mirrored).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using GarnodorTools;
using GarnodorTools.MultiplayerData;
using UnityEngine;

public class MultiplayerConnection
{
    // The stored form of a saved game. Events are flattened to {DataType, Time, fields...}.
    public class SavedGame
    {
        public string Name;
        public string CarModel;
        public int ColorID, DecalID, TireID;
        public string RoomName;
        public bool IsPlayer1, Finished, Won;
        public List<float> Positions;
        public List<float[]> Events;
    }

    private static MultiplayerConnection instance;
    private static bool connected;
    private static JsonSerializerOptions jsonOptions = new JsonSerializerOptions { IncludeFields = true };

    public static MultiplayerConnection Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new MultiplayerConnection();
            }
            return instance;
        }
    }

    public static List<RoomType> Rooms = new List<RoomType> {
        new RoomType { Name = "Rookie", Bet = 100, TargetDistance = 1 },
        new RoomType { Name = "Pro", Bet = 500, TargetDistance = 2 },
        new RoomType { Name = "Legend", Bet = 2000, TargetDistance = 3 }
    };

    public static RoomType SelectedRoomType { get; private set; }
    public static OpponentCarData OpponentCarData { get; private set; }
    public static GameData GameData { get; private set; }
    public static bool IsRematchRequested { get; set; }

    // The connectivity watch: while on, every change of isConnected raises GarnodorManager.connectivityChangedEvent.
    public static bool connectionMonitorEnabled;

    // Setting it to false (a test may) is a lost connection.
    public static bool isConnected
    {
        get { return connected; }
        set
        {
            if (connected != value)
            {
                connected = value;
                if (connectionMonitorEnabled)
                {
                    GarnodorManager.raiseConnectivityChanged(value);
                }
            }
        }
    }

    public static string SaveFilePath
    {
        get { return Path.Combine(Application.persistentDataPath, "multiplayer_game.json"); }
    }

    /// <summary>
    /// Joins Rooms[roomIndex] before LoadLevel("game"). The opponent is the game last saved through SaveGame, put on the
    /// other side. With no saved game there is no opponent (its car has no recording and stays on the start
    /// line): a player must first play one game. Returns whether a saved game was found.
    /// </summary>
    public static bool JoinRoom(int roomIndex)
    {
        SelectedRoomType = Rooms[roomIndex];
        IsRematchRequested = false;
        connected = true;
        connectionMonitorEnabled = true;
        return loadOpponent();
    }

    /// <summary>
    /// Stores the game just played. Null lists mean GameController's recorded positions and events.
    /// </summary>
    public void SaveGame(List<float> positionData, List<IngameData> ingameData, bool finished, bool won)
    {
        if (positionData == null) positionData = GameController.multiplayerDataCar;
        if (ingameData == null) ingameData = GameController.multiplayerDataEvents;

        SavedGame saved = new SavedGame();
        saved.Name = DataController.instance.playerName;
        saved.CarModel = ApplicationController.playerCar;
        saved.ColorID = DataController.instance.getLastSelectedColorForCar(saved.CarModel);
        saved.DecalID = DataController.instance.getLastSelectedDecalForCar(saved.CarModel);
        saved.TireID = DataController.instance.getLastSelectedTiresForCar(saved.CarModel);
        saved.RoomName = SelectedRoomType.Name;
        saved.IsPlayer1 = GameData.IsPlayer1;
        saved.Finished = finished;
        saved.Won = won;
        saved.Positions = new List<float>(positionData);
        saved.Events = new List<float[]>();
        foreach (IngameData data in ingameData)
        {
            if (data.DataType == 1)
            {
                IngameDataCrash crash = (IngameDataCrash)data;
                saved.Events.Add(new float[] { 1, crash.Time, crash.AIIndex, (int)crash.CollisionType, crash.CarCrashed ? 1 : 0 });
            }
            else if (data.DataType == 2)
            {
                saved.Events.Add(new float[] { 2, data.Time, ((IngameDataMultiplierChanged)data).Multiplier });
            }
            else if (data.DataType == 3)
            {
                saved.Events.Add(new float[] { 3, data.Time });
            }
            else if (data.DataType == 4)
            {
                saved.Events.Add(new float[] { 4, data.Time, ((IngameDataNitroChanged)data).isOn ? 1 : 0 });
            }
        }
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(SaveFilePath, JsonSerializer.Serialize(saved, jsonOptions));
        Debug.Log("MultiplayerConnection: saved " + saved.Positions.Count / 5 + " positions and " + saved.Events.Count + " events to " + SaveFilePath);
    }

    /// <summary>
    /// Asks the opponent for a rematch. After the server's answer time the next game (the last saved game) is
    /// installed and the callback answers. A cancel (IsRematchRequested = false) ends it without an answer.
    /// </summary>
    public IEnumerator RematchOpponent(Action<bool, GameData> callback)
    {
        IsRematchRequested = true;
        float answerTime = Time.realtimeSinceStartup + 2f;
        while (Time.realtimeSinceStartup < answerTime)
        {
            if (!IsRematchRequested)
            {
                yield break;
            }
            yield return null;
        }
        IsRematchRequested = false;
        bool found = loadOpponent();
        callback(found, GameData);
    }

    private static bool loadOpponent()
    {
        SavedGame saved = null;
        if (File.Exists(SaveFilePath))
        {
            saved = JsonSerializer.Deserialize<SavedGame>(File.ReadAllText(SaveFilePath), jsonOptions);
        }

        OpponentCarData car = new OpponentCarData();
        GameData game = new GameData();
        game.Opponent = new OpponentInfo();
        List<CarPositionData> positions = new List<CarPositionData>();
        List<IngameData> events = new List<IngameData>();

        if (saved == null)
        {
            Debug.Log("MultiplayerConnection: no saved game, so there is no opponent. A player must first play one game.");
            car.CarModel = DataController.instance.lastSelectedCarModel;
            car.ColorID = DataController.instance.getLastSelectedColorForCar(car.CarModel);
            car.DecalID = DataController.instance.getLastSelectedDecalForCar(car.CarModel);
            car.TireID = DataController.instance.getLastSelectedTiresForCar(car.CarModel);
            game.IsPlayer1 = true;
            game.Opponent.Name = string.Empty;
        }
        else
        {
            car.CarModel = saved.CarModel;
            car.ColorID = saved.ColorID;
            car.DecalID = saved.DecalID;
            car.TireID = saved.TireID;
            // The recorded x is replayed as it is, so this player takes the other side.
            game.IsPlayer1 = !saved.IsPlayer1;
            game.Opponent.Name = saved.Name;
            for (int i = 0; i + 4 < saved.Positions.Count; i += 5)
            {
                positions.Add(new CarPositionData { Time = saved.Positions[i], PosX = saved.Positions[i + 1], PosZ = saved.Positions[i + 2],
                    RotationX = saved.Positions[i + 3], Score = saved.Positions[i + 4] });
            }
            // The samples before the recorded clock's last restart were taken during the countdown: they are put
            // before 0 on the clock that starts at GO (CarController does not move the opponent on them).
            int go = 0;
            for (int i = 1; i < positions.Count; i++)
            {
                if (positions[i].Time < positions[i - 1].Time) go = i;
            }
            for (int i = 0; i < go; i++)
            {
                positions[i].Time -= positions[go - 1].Time + 0.1f;
            }
            foreach (float[] e in saved.Events)
            {
                if (e[0] == 1) events.Add(new IngameDataCrash(e[1], (int)e[2], (CollisionType)(int)e[3], e[4] != 0));
                else if (e[0] == 2) events.Add(new IngameDataMultiplierChanged(e[1], (int)e[2]));
                else if (e[0] == 3) events.Add(new IngameDataFinished(e[1]));
                else if (e[0] == 4) events.Add(new IngameDataNitroChanged(e[1], e[2] != 0));
            }
        }
        game.MultiplayerData = new RecordedGameData(positions, events);
        OpponentCarData = car;
        GameData = game;
        return saved != null;
    }
}
