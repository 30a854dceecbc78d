/*
 * Holds the event kinds of a recorded multiplayer game. Each subclass constructor fills Time and
 * its own fixed DataType, so a reader can branch on DataType and cast to the matching subclass.
 */
namespace GarnodorTools.MultiplayerData
{
    /// <summary>
    /// One recorded event of a multiplayer game, stamped with gameTime. DataType: 1 crash, 2 multiplier
    /// changed, 3 finished, 4 nitro changed.
    /// </summary>
    public class IngameData
    {
        public float Time;
        public int DataType;
    }

    public class IngameDataCrash : IngameData
    {
        /// <summary>
        /// Position of the car in MultiPlayerTrafficController.aiControllers, which follows the
        /// child order under the traffic object.
        /// </summary>
        public int AIIndex;
        public CollisionType CollisionType;
        public bool CarCrashed;

        public IngameDataCrash(float time, int aiIndex, CollisionType collisionType, bool carCrashed)
        {
            Time = time;
            DataType = 1;
            AIIndex = aiIndex;
            CollisionType = collisionType;
            CarCrashed = carCrashed;
        }
    }

    public class IngameDataMultiplierChanged : IngameData
    {
        public int Multiplier;

        public IngameDataMultiplierChanged(float time, int multiplier)
        {
            Time = time;
            DataType = 2;
            Multiplier = multiplier;
        }
    }

    public class IngameDataFinished : IngameData
    {
        public IngameDataFinished(float time)
        {
            Time = time;
            DataType = 3;
        }
    }

    public class IngameDataNitroChanged : IngameData
    {
        /// <summary>
        /// True when nitro was switched on, false when it was switched off.
        /// </summary>
        public bool isOn;

        public IngameDataNitroChanged(float time, bool isOn)
        {
            Time = time;
            DataType = 4;
            this.isOn = isOn;
        }
    }
}
