/*
 * Declares two serializable enums, four biped limb chains and nine effectors, each numbered from
 * 0.
 */
namespace RootMotion.FinalIK
{
    [System.Serializable]
    public enum FullBodyBipedChain {
        LeftArm, 
        RightArm, 
        LeftLeg, 
        RightLeg
    }

    [System.Serializable]
    public enum FullBodyBipedEffector {
        /// <summary>
        /// Body is 0, then shoulders, thighs, hands and feet, left before right.
        /// </summary>
        Body, 
        LeftShoulder, 
        RightShoulder, 
        LeftThigh, 
        RightThigh, 
        LeftHand, 
        RightHand, 
        LeftFoot, 
        RightFoot
    }
}
