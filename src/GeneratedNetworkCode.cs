using UnityEngine.Networking;

namespace Unity
{
    public class GeneratedNetworkCode
    {
        public static void _WriteArrayString_None(NetworkWriter writer, string[] value)
        {
            if (value == null)
            {
                writer.WritePackedUInt32(0);
                return;
            }
            writer.WritePackedUInt32((uint)value.Length + 1);
            foreach (var item in value)
            {
                writer.Write(item);
            }
        }

        public static string[] _ReadArrayString_None(NetworkReader reader)
        {
            uint count = reader.ReadPackedUInt32();
            if (count == 0)
            {
                return null;
            }
            var result = new string[count - 1];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = reader.ReadString();
            }
            return result;
        }

        public static void _WriteArrayInt32_None(NetworkWriter writer, int[] value)
        {
            if (value == null)
            {
                writer.WritePackedUInt32(0);
                return;
            }
            writer.WritePackedUInt32((uint)value.Length + 1);
            foreach (var item in value)
            {
                writer.WritePackedUInt32((uint)item);
            }
        }

        public static int[] _ReadArrayInt32_None(NetworkReader reader)
        {
            uint count = reader.ReadPackedUInt32();
            if (count == 0)
            {
                return null;
            }
            var result = new int[count - 1];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (int)reader.ReadPackedUInt32();
            }
            return result;
        }
    }
}
