using Assets.Code.GameLogic.UI;
using UnityEngine;

namespace Assets.Code.Scenarios
{
    public class TaskStack : MonoBehaviour
    {
        public MyTask.GameTask[] Stack = new MyTask.GameTask[0];
    }
}
