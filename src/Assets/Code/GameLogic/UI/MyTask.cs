using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.GameLogic.UI
{
    public class MyTask : MonoBehaviour
    {
        [Serializable]
        public class GameTask
        {
            public string Type;
            public string Description;
        }

        public tk2dTextMesh label;

        private static readonly List<GameTask> _tasks = new List<GameTask>();

        public static void AddTask(GameTask task)
        {
            if (task != null)
            {
                _tasks.Add(task);
            }
        }

        public static bool HasTaskTypeOf(GameTask task)
        {
            return task != null && _tasks.Exists(t => t.Type == task.Type);
        }

        public static void ClearAllTasks()
        {
            _tasks.Clear();
        }

        void Update()
        {
            label.text = string.Join("\n", _tasks.ConvertAll(t => "- " + t.Description));
        }
    }
}
