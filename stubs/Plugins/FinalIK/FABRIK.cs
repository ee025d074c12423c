// Stands in for RootMotion.FinalIK's FABRIK component and its solver: they hold the target and weight the game sets; no bones are solved.
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class FABRIK : MonoBehaviour
    {
        public IKSolverFABRIK solver = new IKSolverFABRIK();

        public IKSolverFABRIK GetIKSolver()
        {
            return solver;
        }
    }

    [Serializable]
    public class IKSolverFABRIK
    {
        public Transform target;
        public Vector3 IKPosition;
        public float IKPositionWeight = 1f;

        public Vector3 GetIKPosition()
        {
            return target != null ? target.position : IKPosition;
        }

        public void SetIKPositionWeight(float weight)
        {
            IKPositionWeight = Mathf.Clamp01(weight);
        }

        public float GetIKPositionWeight()
        {
            return IKPositionWeight;
        }
    }
}
