// Stand-in for UNET's UnityEngine.Networking.NetworkBehaviour: a behaviour of a networked object, with its
// roles, state serialization, dirty bits, and the sending of commands and RPCs by method name.
using System;
using System.Reflection;

namespace UnityEngine.Networking
{
    public class NetworkBehaviour : MonoBehaviour
    {
        NetworkIdentity _identity;
        uint _dirtyBits;

        internal NetworkIdentity netIdentity
        {
            get
            {
                if (_identity == null || _identity.gameObject != gameObject)
                {
                    _identity = GetComponent<NetworkIdentity>();
                }
                return _identity;
            }
        }

        public bool isServer
        {
            get { return netIdentity != null && netIdentity.isServer; }
        }

        public bool isClient
        {
            get { return netIdentity != null && netIdentity.isClient; }
        }

        public bool isLocalPlayer
        {
            get { return netIdentity != null && netIdentity.isLocalPlayer; }
        }

        public bool hasAuthority
        {
            get { return netIdentity != null && netIdentity.hasAuthority; }
        }

        public NetworkInstanceId netId
        {
            get { return netIdentity == null ? new NetworkInstanceId(0) : netIdentity.netId; }
        }

        public NetworkConnection connectionToClient
        {
            get { return netIdentity == null ? null : netIdentity.connectionToClient; }
        }

        public NetworkConnection connectionToServer
        {
            get { return netIdentity == null ? null : netIdentity.connectionToServer; }
        }

        protected uint syncVarDirtyBits
        {
            get { return _dirtyBits; }
        }

        internal uint syncVarDirtyBitsValue
        {
            get { return _dirtyBits; }
        }

        public void SetDirtyBit(uint dirtyBit)
        {
            _dirtyBits |= dirtyBit;
        }

        public void ClearAllDirtyBits()
        {
            _dirtyBits = 0;
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStartClient()
        {
        }

        public virtual void OnStartLocalPlayer()
        {
        }

        public virtual void OnStartAuthority()
        {
        }

        public virtual bool OnSerialize(NetworkWriter writer, bool initialState)
        {
            return false;
        }

        public virtual void OnDeserialize(NetworkReader reader, bool initialState)
        {
        }

        protected void SendCommand(string methodName, params object[] args)
        {
            var method = FindMethod(methodName);
            if (isServer)
            {
                Call(method, args);
                return;
            }
            var conn = connectionToServer;
            if (conn == null || !conn.connected)
            {
                Debug.LogError("Command " + methodName + " on " + name + ": no connection to the server");
                return;
            }
            conn.SendWriter(MsgType.Command, Pack(method, args));
        }

        protected void SendRPC(string methodName, params object[] args)
        {
            var method = FindMethod(methodName);
            if (!isServer)
            {
                Debug.LogError("RPC " + methodName + " on " + name + " called on a client");
                return;
            }
            NetworkServer.SendToReady(MsgType.Rpc, Pack(method, args));
        }

        NetworkWriter Pack(MethodInfo method, object[] args)
        {
            var writer = new NetworkWriter();
            writer.WritePackedUInt32(netId.Value);
            writer.WritePackedUInt32((uint)Array.IndexOf(netIdentity.behaviours, this));
            writer.Write(method.Name);
            var parameters = method.GetParameters();
            for (int i = 0; i < parameters.Length; i++)
            {
                writer.WriteValue(parameters[i].ParameterType, args[i]);
            }
            return writer;
        }

        internal void InvokeFromReader(string methodName, NetworkReader reader)
        {
            var method = FindMethod(methodName);
            var parameters = method.GetParameters();
            var args = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                args[i] = reader.ReadValue(parameters[i].ParameterType);
            }
            Call(method, args);
        }

        void Call(MethodInfo method, object[] args)
        {
            try
            {
                method.Invoke(this, args);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        MethodInfo FindMethod(string methodName)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = GetType(); t != null; t = t.BaseType)
            {
                var method = t.GetMethod(methodName, flags);
                if (method != null)
                {
                    return method;
                }
            }
            throw new MissingMethodException(GetType().Name, methodName);
        }
    }
}
