// Stand-in for Final IK's BipedIK: keeps the targets and weights CarController sets; no solving (nothing is drawn).
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class BipedIK : MonoBehaviour
    {
        public BipedIKSolvers solvers = new BipedIKSolvers();
    }

    [Serializable]
    public class BipedIKSolvers
    {
        public IKSolverLimb leftFoot = new IKSolverLimb();
        public IKSolverLimb rightFoot = new IKSolverLimb();
        public IKSolverLimb leftHand = new IKSolverLimb();
        public IKSolverLimb rightHand = new IKSolverLimb();
        public IKSolverSpine spine = new IKSolverSpine();
        public IKSolverLookAt lookAt = new IKSolverLookAt();
    }

    [Serializable]
    public class IKSolver
    {
        public Transform target;
        public float IKPositionWeight = 1f;

        public void SetIKPositionWeight(float weight)
        {
            IKPositionWeight = Mathf.Clamp01(weight);
        }
    }

    [Serializable]
    public class IKSolverLimb : IKSolver
    {
        /// <summary>
        /// Only two values exist here, while Final IK's BendModifier also has others, such as
        /// Animation and Goal.
        /// </summary>
        public enum BendModifier { Target, Arm }

        public float IKRotationWeight = 1f;
        public BendModifier bendModifier;
        public float bendModifierWeight = 1f;

        public void SetIKRotationWeight(float weight)
        {
            IKRotationWeight = Mathf.Clamp01(weight);
        }
    }

    [Serializable]
    public class IKSolverSpine : IKSolver
    {
        public float tolerance;
        public bool useRotationLimits;
    }

    [Serializable]
    public class IKSolverLookAt : IKSolver
    {
        public float bodyWeight;
        public float headWeight;
        public float eyesWeight;
    }
}
