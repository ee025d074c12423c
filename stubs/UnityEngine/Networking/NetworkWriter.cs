// Stand-in for UNET's UnityEngine.Networking.NetworkWriter: a little-endian binary writer.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
        readonly List<byte> _buffer = new List<byte>();

        public byte[] ToArray()
        {
            return _buffer.ToArray();
        }

        public void Write(byte value)
        {
            _buffer.Add(value);
        }

        public void Write(sbyte value)
        {
            _buffer.Add((byte)value);
        }

        public void Write(bool value)
        {
            _buffer.Add((byte)(value ? 1 : 0));
        }

        public void Write(short value)
        {
            Write((ushort)value);
        }

        public void Write(ushort value)
        {
            _buffer.Add((byte)value);
            _buffer.Add((byte)(value >> 8));
        }

        public void Write(int value)
        {
            Write((uint)value);
        }

        public void Write(uint value)
        {
            for (int i = 0; i < 4; i++)
            {
                _buffer.Add((byte)(value >> (8 * i)));
            }
        }

        public void Write(long value)
        {
            Write((ulong)value);
        }

        public void Write(ulong value)
        {
            for (int i = 0; i < 8; i++)
            {
                _buffer.Add((byte)(value >> (8 * i)));
            }
        }

        public void Write(float value)
        {
            Write((uint)BitConverter.SingleToInt32Bits(value));
        }

        public void Write(double value)
        {
            Write((ulong)BitConverter.DoubleToInt64Bits(value));
        }

        public void Write(string value)
        {
            if (value == null)
            {
                WritePackedUInt32(0);
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            WritePackedUInt32((uint)bytes.Length + 1);
            _buffer.AddRange(bytes);
        }

        public void WritePackedUInt32(uint value)
        {
            WritePackedUInt64(value);
        }

        public void WritePackedUInt64(ulong value)
        {
            while (value >= 0x80)
            {
                _buffer.Add((byte)(value | 0x80));
                value >>= 7;
            }
            _buffer.Add((byte)value);
        }

        public void Write(Vector2 value)
        {
            Write(value.x);
            Write(value.y);
        }

        public void Write(Vector3 value)
        {
            Write(value.x);
            Write(value.y);
            Write(value.z);
        }

        public void Write(Quaternion value)
        {
            Write(value.x);
            Write(value.y);
            Write(value.z);
            Write(value.w);
        }

        public void Write(Color value)
        {
            Write(value.r);
            Write(value.g);
            Write(value.b);
            Write(value.a);
        }

        public void WriteBytesAndSize(byte[] buffer, int count)
        {
            if (buffer == null)
            {
                WritePackedUInt32(0);
                return;
            }
            WritePackedUInt32((uint)count + 1);
            for (int i = 0; i < count; i++)
            {
                _buffer.Add(buffer[i]);
            }
        }

        public void WriteBytesFull(byte[] buffer)
        {
            WriteBytesAndSize(buffer, buffer == null ? 0 : buffer.Length);
        }

        public void Write(NetworkIdentity value)
        {
            WritePackedUInt32(value == null ? 0 : value.netId.Value);
        }

        public void Write(GameObject value)
        {
            Write(value == null ? null : value.GetComponent<NetworkIdentity>());
        }

        public void Write(MessageBase msg)
        {
            msg.Serialize(this);
        }

        internal void WriteValue(Type type, object value)
        {
            if (type.IsEnum)
            {
                Write(Convert.ToInt64(value));
            }
            else if (type == typeof(bool)) Write((bool)value);
            else if (type == typeof(byte)) Write((byte)value);
            else if (type == typeof(sbyte)) Write((sbyte)value);
            else if (type == typeof(short)) Write((short)value);
            else if (type == typeof(ushort)) Write((ushort)value);
            else if (type == typeof(int)) Write((int)value);
            else if (type == typeof(uint)) Write((uint)value);
            else if (type == typeof(long)) Write((long)value);
            else if (type == typeof(ulong)) Write((ulong)value);
            else if (type == typeof(float)) Write((float)value);
            else if (type == typeof(double)) Write((double)value);
            else if (type == typeof(string)) Write((string)value);
            else if (type == typeof(Vector2)) Write((Vector2)value);
            else if (type == typeof(Vector3)) Write((Vector3)value);
            else if (type == typeof(Quaternion)) Write((Quaternion)value);
            else if (type == typeof(Color)) Write((Color)value);
            else if (type == typeof(byte[])) WriteBytesFull((byte[])value);
            else if (type == typeof(NetworkIdentity)) Write((NetworkIdentity)value);
            else if (type == typeof(GameObject)) Write((GameObject)value);
            else if (typeof(MessageBase).IsAssignableFrom(type)) Write((MessageBase)value);
            else throw new NotSupportedException("NetworkWriter cannot write " + type);
        }
    }
}
