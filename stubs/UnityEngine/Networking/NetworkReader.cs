// Stand-in for UNET's UnityEngine.Networking.NetworkReader: reads what NetworkWriter wrote.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkReader
    {
        readonly byte[] _buffer;
        int _position;
        internal Dictionary<uint, NetworkIdentity> objects;

        public NetworkReader(byte[] buffer)
        {
            _buffer = buffer;
        }

        public byte ReadByte()
        {
            if (_position >= _buffer.Length)
            {
                throw new IndexOutOfRangeException("NetworkReader: read past the end of the message");
            }
            return _buffer[_position++];
        }

        public sbyte ReadSByte()
        {
            return (sbyte)ReadByte();
        }

        public bool ReadBoolean()
        {
            return ReadByte() != 0;
        }

        public short ReadInt16()
        {
            return (short)ReadUInt16();
        }

        public ushort ReadUInt16()
        {
            return (ushort)(ReadByte() | (ReadByte() << 8));
        }

        public int ReadInt32()
        {
            return (int)ReadUInt32();
        }

        public uint ReadUInt32()
        {
            uint value = 0;
            for (int i = 0; i < 4; i++)
            {
                value |= (uint)ReadByte() << (8 * i);
            }
            return value;
        }

        public long ReadInt64()
        {
            return (long)ReadUInt64();
        }

        public ulong ReadUInt64()
        {
            ulong value = 0;
            for (int i = 0; i < 8; i++)
            {
                value |= (ulong)ReadByte() << (8 * i);
            }
            return value;
        }

        public float ReadSingle()
        {
            return BitConverter.Int32BitsToSingle((int)ReadUInt32());
        }

        public double ReadDouble()
        {
            return BitConverter.Int64BitsToDouble((long)ReadUInt64());
        }

        public string ReadString()
        {
            uint length = ReadPackedUInt32();
            if (length == 0)
            {
                return null;
            }
            int count = (int)length - 1;
            if (_position + count > _buffer.Length)
            {
                throw new IndexOutOfRangeException("NetworkReader: string longer than the message");
            }
            string value = Encoding.UTF8.GetString(_buffer, _position, count);
            _position += count;
            return value;
        }

        public uint ReadPackedUInt32()
        {
            return (uint)ReadPackedUInt64();
        }

        public ulong ReadPackedUInt64()
        {
            ulong value = 0;
            int shift = 0;
            while (true)
            {
                byte b = ReadByte();
                value |= (ulong)(b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                {
                    return value;
                }
                shift += 7;
            }
        }

        public Vector2 ReadVector2()
        {
            return new Vector2(ReadSingle(), ReadSingle());
        }

        public Vector3 ReadVector3()
        {
            return new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        }

        public Quaternion ReadQuaternion()
        {
            return new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        }

        public Color ReadColor()
        {
            return new Color(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        }

        public byte[] ReadBytesAndSize()
        {
            uint length = ReadPackedUInt32();
            if (length == 0)
            {
                return null;
            }
            var bytes = new byte[length - 1];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = ReadByte();
            }
            return bytes;
        }

        public NetworkIdentity ReadNetworkIdentity()
        {
            uint id = ReadPackedUInt32();
            if (id == 0)
            {
                return null;
            }
            NetworkIdentity identity;
            var scene = objects ?? NetworkServer.objects;
            if (scene.TryGetValue(id, out identity) && identity != null)
            {
                return identity;
            }
            Debug.LogWarning("NetworkReader: no object with netId " + id);
            return null;
        }

        public GameObject ReadGameObject()
        {
            var identity = ReadNetworkIdentity();
            return identity == null ? null : identity.gameObject;
        }

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            var msg = new TMsg();
            msg.Deserialize(this);
            return msg;
        }

        internal object ReadValue(Type type)
        {
            if (type.IsEnum) return Enum.ToObject(type, ReadInt64());
            if (type == typeof(bool)) return ReadBoolean();
            if (type == typeof(byte)) return ReadByte();
            if (type == typeof(sbyte)) return ReadSByte();
            if (type == typeof(short)) return ReadInt16();
            if (type == typeof(ushort)) return ReadUInt16();
            if (type == typeof(int)) return ReadInt32();
            if (type == typeof(uint)) return ReadUInt32();
            if (type == typeof(long)) return ReadInt64();
            if (type == typeof(ulong)) return ReadUInt64();
            if (type == typeof(float)) return ReadSingle();
            if (type == typeof(double)) return ReadDouble();
            if (type == typeof(string)) return ReadString();
            if (type == typeof(Vector2)) return ReadVector2();
            if (type == typeof(Vector3)) return ReadVector3();
            if (type == typeof(Quaternion)) return ReadQuaternion();
            if (type == typeof(Color)) return ReadColor();
            if (type == typeof(byte[])) return ReadBytesAndSize();
            if (type == typeof(NetworkIdentity)) return ReadNetworkIdentity();
            if (type == typeof(GameObject)) return ReadGameObject();
            if (typeof(MessageBase).IsAssignableFrom(type))
            {
                var msg = (MessageBase)Activator.CreateInstance(type);
                msg.Deserialize(this);
                return msg;
            }
            throw new NotSupportedException("NetworkReader cannot read " + type);
        }
    }
}
