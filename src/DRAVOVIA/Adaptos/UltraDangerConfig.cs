using System;

namespace DRAVOVIA.Adaptos
{
    [Serializable]
    public class UltraDangerConfig
    {
        public int countPerWindow = 2;
        public float timeWindow = 60;
    }
}
