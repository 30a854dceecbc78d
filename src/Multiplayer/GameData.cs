using System.Collections.Generic;

namespace GarnodorTools.MultiplayerData
{
    public class RoomType
    {
        public string Name;
        public int Bet;
        // In thousands of world units.
        public float TargetDistance;
    }

    public class OpponentCarData
    {
        public string CarModel;
        public int ColorID;
        public int DecalID;
        public int TireID;
    }

    public class OpponentInfo
    {
        public string Name;
    }

    /// <summary>
    /// The game being played against a recorded opponent.
    /// </summary>
    public class GameData
    {
        public bool IsPlayer1;
        public bool SelfFinished { get; set; }
        public OpponentInfo Opponent;
        public RecordedGameData MultiplayerData;
    }

    /// <summary>
    /// The opponent's recorded positions and events, handed out in recorded order.
    /// </summary>
    public class RecordedGameData
    {
        private List<CarPositionData> positions;
        private List<IngameData> events;
        private int nextPosition;
        private int nextEvent;

        public RecordedGameData(List<CarPositionData> positions, List<IngameData> events)
        {
            this.positions = positions;
            this.events = events;
        }

        public bool HasIngameDataLeft { get { return nextEvent < events.Count && !isHeldBack(events[nextEvent].Time); } }

        public bool HasPositionDataLeft { get { return nextPosition < positions.Count && !isHeldBack(positions[nextPosition].Time); } }

        // gameTime restarts at 0 when the countdown ends, so data recorded from then on (time 0 and later) is
        // held back while this game's countdown runs.
        private bool isHeldBack(float time)
        {
            return time >= 0 && GameController.gameStatus == GameStatus.STARTING;
        }

        public IngameData GetNextIngameData()
        {
            return events[nextEvent++];
        }

        public CarPositionData GetNextOppponentPosition()
        {
            return positions[nextPosition++];
        }
    }
}
