/*
 * Runs the multiplayer session on both the hosting side and the joining side, and defines the
 * messages they exchange. The host's server tracks each connection in Players, spawns each
 * player's fish on request and broadcasts a player table every 5 seconds. When the rules change,
 * it announces a reset countdown and then clears the map. The client side stores its connection to
 * the server, registers handlers for the table, notice and settings messages, and logs in with its
 * Steam persona name. A joining client readies only after the map has loaded, while the host's own
 * client readies at once.
 */
using Assets.Code.Generic;
using Assets.Code.GameLogic.UI.Dialogues;
using Mode = Assets.Code.GameLogic.UI.Settings.Gameplay.Mode;
using Assets.Code.Libaries;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using XInputDotNetPure;
using Assets.Code;
using Assets.Code.GameLogic.UI;
using Assets.Code.GameLogic.UI.Extensions;
using Assets.Code.GameLogic.UI.Server;
using Assets.Code.Libaries.Generic;
using NATTraversal;
using Assets.Code.Maps;
using Assets.Code.UI;
using Assets.Code.UI.Extensions;
using Unity;
using Assets.Code.Networking.NetworkMessages;

public class CustomNetworkManager : NATTraversal.NetworkManager
{
    /// <summary>
    /// Filled on the server from OnServerConnect, the PlayerLogin handler and OnServerAddPlayer,
    /// whichever comes first, so an entry may briefly lack a name or fish. Entries are removed on
    /// player removal or disconnect.
    /// </summary>
    public Dictionary<NetworkConnection, PlayerInstance> Players = new Dictionary<NetworkConnection, PlayerInstance>();

    /// <summary>
    /// Counts down in Update while serving, so the first player table goes out about 5 seconds
    /// after hosting starts.
    /// </summary>
    float _tableUpdateTimer = 5;
    float LastSentPing;




    public override void Start()
    {
        base.Start();
        // Runs after base.Start, so Instance is null to anything that reads it before this
        // component has started.
        Instance = this;
    }
    
    static CustomNetworkManager _instance;
    public static  NetworkConnection LocalClientToServerConnection { get; private set; }
    public static NetworkConnection ServerToLocalClientConnection { get; private set; }
    public static CustomNetworkManager Instance
    {
        get { return _instance; }
        set { _instance = value; }
    }

    public string Map { get; set; }

    /// <summary>
    /// Round-trip time of this client's link to the server, or -1 while there is no connection or
    /// its hostId is still -1.
    /// </summary>
    public float LocalClientToServerPing
    {
        get
        {
            if (LocalClientToServerConnection == null || LocalClientToServerConnection.hostId == -1)
            {
                return -1;
            }
            byte error = 0;
            var ping = NetworkTransport.GetCurrentRtt(Mathf.Clamp(LocalClientToServerConnection.hostId, 0, 9999), LocalClientToServerConnection.connectionId, out error);
            if (error != 0)
            {
                Debug.LogError("NETWORK ERROR:" + (NetworkError)error);
                // After logging the transport error, the fixed value 37707 is returned in place of
                // a measured time.
                return 37707;
            }
            return ping;
        }
    }

    /// <summary>
    /// Adds the NetworkMatch component on first use and calls StartMatchMaker on every read, not
    /// only the first.
    /// </summary>
    public NetworkMatch MatchMaker
    {
        get
        {
            if (matchMaker == null)
            {
                matchMaker = gameObject.AddComponent<NetworkMatch>();
            }
            StartMatchMaker();
            return matchMaker;
        }
    }

    

    void OnApplicationQuit()
    {
        if (isClient)
        {
            LocalClientToServerConnection.Disconnect();
        }

        if (isServer)
        {
            NetworkServer.DisconnectAll();
            NetworkServer.Shutdown();
        }
    }

    public static bool IsClient
    {
        get
        {
            return LocalClientToServerConnection != null && LocalClientToServerConnection.isConnected;
        }
    }

    /// <summary>
    /// Hides the base member. It is true when any of the three client links (direct, punchthrough
    /// or relay) is connected.
    /// </summary>
    public new bool isClient
    {
        get { return (directClient != null && directClient.isConnected) || (punchthroughClient != null && punchthroughClient.isConnected) || (relayClient != null && relayClient.isConnected); }
    }

    /// <summary>
    /// Gives the first connected link, checked in the order direct, punchthrough, relay, or null if
    /// none is connected.
    /// </summary>
    public NetworkClient Client
    {
        get
        {
            if (directClient != null && directClient.isConnected)
            {
                return directClient;
            }
            if (punchthroughClient != null && punchthroughClient.isConnected)
            {
                return punchthroughClient;
            }
            if (relayClient != null && relayClient.isConnected)
            {
                return relayClient;
            }
            return null;
        }
    }

    public static bool IsServer
    {
        get { return NetworkServer.active; }
    }

    /// <summary>
    /// Same value as IsServer. This lowercase form is what the instance code and the lambdas below
    /// call.
    /// </summary>
    public static bool isServer
    {
        get {  return NetworkServer.active; }
    }


    public override void Update()
    {
        base.Update();

        if (isServer)
        {
            _tableUpdateTimer -= Time.deltaTime;
            if (_tableUpdateTimer < 0)
            {
                _tableUpdateTimer = 5f;

                // The four arrays are parallel: index i in each holds the name, fish, ping and
                // level of the same player, in the dictionary's enumeration order.
                var tableInfoMessage = new PlayerTableMessage();
                int playerCount = Players.Count;
                tableInfoMessage.Names = new string[playerCount];
                tableInfoMessage.Fish = new string[playerCount];
                tableInfoMessage.Levels = new int[playerCount];
                tableInfoMessage.Pings = new int[playerCount];

                int i = 0;
                foreach (var p in Players)
                {
                    tableInfoMessage.Names[i] = p.Value.Name;
                    // A player who has logged in but has no spawned fish yet shows "-" and level
                    // 0.
                    tableInfoMessage.Fish[i] = p.Value.LivingEntity == null ? "-" : p.Value.LivingEntity.name;

                    byte error;
                    // RTT is read for each player's connection id on the host id of the local
                    // client-to-server connection.
                    var pingValue = NetworkTransport.GetCurrentRtt(Mathf.Clamp(LocalClientToServerConnection.hostId, 0, 9999), p.Key.connectionId, out error);
                    tableInfoMessage.Pings[i] = pingValue;
                    tableInfoMessage.Levels[i] = p.Value.LivingEntity == null ? 0 : p.Value.LivingEntity.Level;
                    i++;
                }
                NetworkServer.SendToAll(PlayerTableMessage.OPCODE, tableInfoMessage);
            }
        }
    }

    /// <summary>
    /// Reuses the same matchmaker setup as the MatchMaker getter before starting the host.
    /// </summary>
    public void CustomHost(string name, uint size, string map, Mode mode, string password)
    {
        if (matchMaker == null)
        {
            matchMaker = gameObject.AddComponent<NetworkMatch>();
        }
        StartMatchMaker();

        Debug.Log("starting new server: max players" + size);
        // The match name packs the fields with '#' separators, e.g. "Reef", map "Lagoon" and the
        // mode's string form "Survival" give "Reef#Lagoon#Survival#".
        StartHostAll(name + "#" + map + "#" + mode + "#", size, true, password, 0, 0, 0);

        // Registered on every CustomHost call. The handler creates the Players entry if needed and
        // fills in the name and connection sent by the client.
        NetworkServer.RegisterHandler(PlayerLogin.OPCODE, msg =>
        {
            var name1 = msg.ReadMessage<PlayerLogin>();

            if (!Players.ContainsKey(msg.conn))
            {
                Players.Add(msg.conn, new PlayerInstance());
            }

            Players[msg.conn].Name = name1.Name;
            Players[msg.conn].Connection = msg.conn;
        });
    }

    public override void OnDoneConnectingToFacilitator(ulong guid)
    {
        // A guid of 0 means the facilitator connection failed.
        if (guid == 0)
        {
            Debug.Log("Failed to connect to Facilitator");
        }
        else
        {
            Debug.Log("Facilitator connected");
        }
    }

    public override void OnServerReady(NetworkConnection conn)
    {
        Debug.Log("OnServerReady: " + conn.isReady);
        base.OnServerReady(conn);
    }

    ServerSettingsMessage _loadedServerSettings;

    /// <summary>
    /// Lazily created, so readers never get null, but a fresh instance holds only default values
    /// (MaxLevel 10, no fish entries).
    /// </summary>
    public ServerSettingsMessage LoadedServerSettings
    {
        get
        {
            if (_loadedServerSettings == null)
            {
                _loadedServerSettings = new ServerSettingsMessage();
            }
            return _loadedServerSettings;
        }
        set
        {
            _loadedServerSettings = value;
        }
    }

    ServerSettingsMessage _changedServerSettings;

    public ServerSettingsMessage ChangedServerSettings
    {
        get
        {
            if (_changedServerSettings == null)
            {
                _changedServerSettings = new ServerSettingsMessage();
            }
            return _changedServerSettings;
        }
        set
        {
            _changedServerSettings = value;
        }
    }

    /// <summary>
    /// Applies the edited settings by reference, so afterwards both properties point at the same
    /// object and later edits to ChangedServerSettings show up in LoadedServerSettings.
    /// </summary>
    public void OnChangeServerSentings()
    {
        LoadedServerSettings = ChangedServerSettings;
        NetworkServer.SendToAll(ServerSettingsMessage.OPCODE, LoadedServerSettings);
        NetworkServer.SendToAll(ServerMessage.OPCODE, new ServerMessage() { Message = "Server host has changed the rules.\nEcosystem will be reset in 10 seconds." });
        // Schedules the countdown at delays 10 - i. For example, i = 9 fires at 1 and says "9
        // seconds", and i = 1 fires at 9 and says "1 seconds".
        for (int i = 9; i > 0; i--)
        {
            // Copies the loop variable so each delayed lambda keeps its own number and does not
            // read i after the loop.
            int j = i;
            RunOnUnity.RunDelayed(10 - i, () => NetworkServer.SendToAll(ServerMessage.OPCODE, new ServerMessage() { Message = "Server host has changed the rules.\nEcosystem will be reset in " + j + " seconds." }));

        }
        // At delay 9 the map's things are destroyed, and one unit later a second pass destroys any
        // left over before the completion notice is sent. Both passes throw if hosting has stopped
        // in the meantime.
        RunOnUnity.RunDelayed(9, () =>
        {
            if (!isServer)
            {
                throw new Exception("Is not server");
            }
            foreach (var t in Assets.Code.Maps.Map.Instance.ActiveThings)
            {
                if (t != null)
                {
                    Destroy(t.gameObject);
                }
            }

            RunOnUnity.RunDelayed(1, () =>
            {
                if (!isServer)
                {
                    throw new Exception("Is not server");
                }
                foreach (var t in Assets.Code.Maps.Map.Instance.ActiveThings)
                {
                    if (t != null)
                    {
                        Destroy(t.gameObject);
                    }
                }
                NetworkServer.SendToAll(ServerMessage.OPCODE, new ServerMessage() { Message = "Ecosystem has been reset." });
            });
        });
    }
 
    /// <summary>
    /// The add-player payload is a FishSpawnRequestMessage. Its path is loaded from Resources and
    /// must name a prefab with a LivingEntity component.
    /// </summary>
    public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId, NetworkReader reader)
    {
        var spawnRequestMessage = reader.ReadMessage<FishSpawnRequestMessage>();
        Debug.Log("on server add player: [" + spawnRequestMessage.livingEntityPath + "] skin: " + spawnRequestMessage.skin);

        var npcGen = Assets.Code.Maps.Map.Instance.GetComponent<NpcGenerator>();
        var le = ((GameObject)Resources.Load(spawnRequestMessage.livingEntityPath)).GetComponent<LivingEntity>();

        var activeThing = npcGen.SpawnANetworkPlayer(le, spawnRequestMessage.skin, conn, playerControllerId);
        if (!Players.ContainsKey(conn))
        {
            Players.Add(conn, new PlayerInstance());
        }
        // The spawned object is stored through an `as` cast, so it is recorded as null if it is
        // not a LivingEntity, and the table then shows "-".
        Players[conn].LivingEntity = (activeThing as LivingEntity);
    }
    /// <summary>
    /// Reused by the ServerMessage handler so countdown notices overwrite one dialogue's text
    /// instead of opening a new one each time.
    /// </summary>
    NotifyDialogue lastMessageDialogue;

    public override void OnServerConnect(NetworkConnection conn)
    {
        base.OnServerConnect(conn);
        Debug.Log("OnServerConnect");

        // The first connection the server sees is taken to be the host's own local client. It is
        // kept for the server's lifetime, and it is the one connection not sent settings below.
        if (ServerToLocalClientConnection == null)
        {
            ServerToLocalClientConnection = conn;
        }

        if (!Players.ContainsKey(conn))
        {
            Players.Add(conn, new PlayerInstance());
        }

        if (conn != ServerToLocalClientConnection)
        {
            // Remote players receive the current rules on connecting, which their
            // ServerSettingsMessage handler then applies.
            conn.Send(ServerSettingsMessage.OPCODE, LoadedServerSettings);
        }
    }

    public override void OnClientConnect(NetworkConnection conn)
    {
        LocalClientToServerConnection = conn;
        Debug.Log("OnClientConnect" );

        // Handlers are registered on each client connect, before the login is sent, so replies
        // that follow the login find a handler.
        PlayerCurrency.Amount = 0;
        client.RegisterHandler(PlayerTableMessage.OPCODE, msg =>
        {
            var playerStatsMessage = msg.ReadMessage<PlayerTableMessage>();
            MultiplayerTable.Instance.Packet = playerStatsMessage;
        });

        client.RegisterHandler(ServerMessage.OPCODE, msg =>
        {
            var serverMessage = msg.ReadMessage<ServerMessage>();
            if (lastMessageDialogue != null)
            {
                lastMessageDialogue.label.text = serverMessage.Message;
            }
            else
            {
                lastMessageDialogue = NotifyDialogue.ShowNotify(serverMessage.Message, 11);
            }
        });

        client.RegisterHandler(ServerSettingsMessage.OPCODE, msg =>
        {
            var serverSettingsMessage = msg.ReadMessage<ServerSettingsMessage>();

            // The host ignores its own settings broadcast because its server already holds them.
            if (isServer)
            {
                return;
            }

            Debug.Log("RecievedServerSettings");
            // Clears the selected fish, since the new rules may no longer allow it.
            FishSelectButton.CurrentlySelectedLivingEntity = null;


            LoadedServerSettings = serverSettingsMessage;
        });
        client.Send(PlayerLogin.OPCODE, new PlayerLogin() { Name = Steamworks.SteamFriends.GetPersonaName() });

        // The host's client readies immediately because the map is already loaded on the server
        // side.
        if (isServer)
        {
            ClientScene.Ready(LocalClientToServerConnection);
            return;
        }

        // A joining client loads the map first, then after a delay of 1 readies and drops the UI
        // camera's AudioListener. It also hides the server settings button, which only the host
        // uses, and closes open dialogues.
        LoadingScreen.Load(Map, () =>
        {
            RunOnUnity.RunDelayed(1f, () =>
            {
                ClientScene.Ready(LocalClientToServerConnection);
                if (UICamera.Instance.GetComponent<AudioListener>() != null)
                {
                    Destroy(UICamera.Instance.GetComponent<AudioListener>());
                }

                ServerSettingsButton.Instance.gameObject.SetActive(false);
                Dialogue.CloseAll();
            });
        });
    }
    public override void OnServerRemovePlayer(NetworkConnection conn, UnityEngine.Networking.PlayerController player)
    {
        if (Players.ContainsKey(conn))
        {
            // Unity's bool conversion is false for a missing or destroyed entity, so only a living
            // fish is broken into meat before the entry is dropped.
            if (Players[conn].LivingEntity)
            {
                Players[conn].LivingEntity.BreakIntoMeat();
            }
            Players.Remove(conn);
        }
        Debug.Log("OnServerRemovePlayer");
    }

    public override void OnServerDisconnect(NetworkConnection conn)
    {
        Debug.Log("OnServerDisconnect");
        // Same cleanup as OnServerRemovePlayer, so whichever callback runs first does the work and
        // the other finds no entry.
        if (Players.ContainsKey(conn))
        {
            if (Players[conn].LivingEntity)
            {
                Players[conn].LivingEntity.BreakIntoMeat();
            }
            Players.Remove(conn);
        }
    }


    public override void OnClientDisconnect(NetworkConnection conn)
    {
        base.OnClientDisconnect(conn);
        Dialogue.ShowOk("Disconnected from server.");
    }
}

namespace Assets.Code.Networking.NetworkMessages
{
public class ServerSettingsMessage : MessageBase
{
    /// <summary>
    /// Opcodes 1000 to 1003 must stay distinct, since the handlers above are keyed by them.
    /// </summary>
    public static short OPCODE = 1000;
    public float ExperienceRate;
    public int MaxLevel = 10;
    
    private Dictionary<string, FishSetting> _fishSpawnsEnabled;

    public Dictionary<string, FishSetting> FishSpawnsEnabled
    {
        get
        {
            if (_fishSpawnsEnabled == null)
            {
                _fishSpawnsEnabled = new Dictionary<string, FishSetting>();
            }

            return _fishSpawnsEnabled;
        }
    }
    public class FishSetting
    {
        public bool AllowPlayerSpawn;
        public bool AllowBotSpawn;
        public int MinCount;
        public int MaxCount;
        public int Price;
    }

    /// <summary>
    /// Writes the global ExperienceRate setting, not this object's field, and copies it into the
    /// field first. A receiver therefore gets the sender's current global value.
    /// </summary>
    public override void Serialize(NetworkWriter writer)
    {
        ExperienceRate = ServerSettings.Instance[ServerSettings.F.ExperienceRate];

        writer.Write(ServerSettings.Instance[ServerSettings.F.ExperienceRate]);
        writer.Write(MaxLevel);
        writer.Write(FishSpawnsEnabled.Count);
        foreach (var i in FishSpawnsEnabled)
        {
            writer.Write(i.Key);
            writer.Write((byte)(i.Value.AllowBotSpawn ? 1 : 0));
            writer.Write((byte)(i.Value.AllowPlayerSpawn ? 1 : 0));
            // MinCount is narrowed to one byte and MaxCount and Price to 16 bits, so values wrap,
            // e.g. a MinCount of 300 arrives as 44 and a Price of 70000 as 4464.
            writer.Write((byte)i.Value.MinCount);
            writer.Write((UInt16)i.Value.MaxCount);
            writer.Write((UInt16)i.Value.Price);
        }
    }

    /// <summary>
    /// Reads fields in exactly the order Serialize writes them, bot flag before player flag, and
    /// replaces any existing fish entries.
    /// </summary>
    public override void Deserialize(NetworkReader reader)
    {
        _fishSpawnsEnabled = new Dictionary<string, FishSetting>();
        ExperienceRate = reader.ReadSingle();
        MaxLevel = reader.ReadInt32();

        int count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            string name = reader.ReadString();
            // Only a byte of exactly 1 counts as true, which matches the 1/0 bytes Serialize
            // writes.
            bool allowBotSpawn = reader.ReadByte() == 1;
            bool allowPlayerSpawn = reader.ReadByte() == 1;
            byte minCount = reader.ReadByte();
            int maxCount = reader.ReadUInt16();
            int price = reader.ReadUInt16();
            _fishSpawnsEnabled.Add(name, new FishSetting() {
                AllowBotSpawn = allowBotSpawn, AllowPlayerSpawn = allowPlayerSpawn, MinCount = minCount, MaxCount = maxCount, Price = price
            });
        }
    }
}
}


/// <summary>
/// Has no opcode of its own because it travels as the extra payload of the add-player request read
/// in OnServerAddPlayer.
/// </summary>
public class FishSpawnRequestMessage : MessageBase
{
    public string livingEntityPath;
    public int skin;
    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(livingEntityPath);
        // The skin index is sent as a packed unsigned int and cast back to int on reading.
        writer.WritePackedUInt32((UInt32)skin);
    }
    public override void Deserialize(NetworkReader reader)
    {
        livingEntityPath = reader.ReadString();
        skin = (int)reader.ReadPackedUInt32();
    }
}

public class ServerMessage : MessageBase
{
    public static short OPCODE = 1001;
    public string Message;

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(Message);
    }

    public override void Deserialize(NetworkReader reader)
    {
        Message = reader.ReadString();
    }
}

public class PlayerTableMessage : MessageBase
{
    public static short OPCODE = 1002;
    public string[] Names;
    public int[] Pings;
    public string[] Fish;
    public int[] Levels;

    /// <summary>
    /// The four arrays must be written and read in the same order (Names, Pings, Fish, Levels) for
    /// Deserialize to line them up.
    /// </summary>
    public override void Serialize(NetworkWriter writer)
    {
        GeneratedNetworkCode._WriteArrayString_None(writer, Names);
        GeneratedNetworkCode._WriteArrayInt32_None(writer, Pings);
        GeneratedNetworkCode._WriteArrayString_None(writer, Fish);
        GeneratedNetworkCode._WriteArrayInt32_None(writer, Levels);
    }

    public override void Deserialize(NetworkReader reader)
    {
        Names = GeneratedNetworkCode._ReadArrayString_None(reader);
        Pings = GeneratedNetworkCode._ReadArrayInt32_None(reader);
        Fish = GeneratedNetworkCode._ReadArrayString_None(reader);
        Levels = GeneratedNetworkCode._ReadArrayInt32_None(reader);
    }
}


/// <summary>
/// Sent by each client right after connecting so the server can attach a display name to its
/// Players entry.
/// </summary>
public class PlayerLogin : MessageBase
{
    public static short OPCODE = 1003;
    public string Name;

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(Name);
    }

    public override void Deserialize(NetworkReader reader)
    {
        Name = reader.ReadString();
    }
}
