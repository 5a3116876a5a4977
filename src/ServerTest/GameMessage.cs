using System.Collections.Generic;
using System.IO;
using ServerTest.Messages;

namespace ServerTest
{
    public enum MsgType : byte { CONNECTION, MESSAGE, HIT }

    /// <summary>
    /// One datagram: its type, the connection details (the server's answer to CONNECTION) and the
    /// units. On the wire: the type byte, a flag and ConnectionInfo's own bytes, the unit count and
    /// each unit's fields in order.
    /// </summary>
    public class GameMessage
    {
        public MsgType Type;
        public ConnectionInfo connectionInfo;
        public List<GameUnitInfo> unitInfo;

        public GameMessage(MsgType type, List<GameUnitInfo> units, ConnectionInfo connection = null)
        {
            Type = type;
            unitInfo = units;
            connectionInfo = connection;
        }

        public GameMessage(byte[] data)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(data));
            Type = (MsgType)reader.ReadByte();
            if (reader.ReadBoolean())
            {
                connectionInfo = new ConnectionInfo(reader.ReadBytes(ConnectionInfo.byteSize));
            }
            int count = reader.ReadInt32();
            unitInfo = new List<GameUnitInfo>();
            for (int i = 0; i < count; i++)
            {
                unitInfo.Add(new GameUnitInfo
                {
                    id = reader.ReadInt32(), name = reader.ReadString(), type = reader.ReadInt32(),
                    body = reader.ReadInt16(), jaw = reader.ReadInt16(), weapon = reader.ReadInt16(), special = reader.ReadInt16(),
                    posX = reader.ReadSingle(), posY = reader.ReadSingle(), rotation = reader.ReadSingle(),
                    velocityX = reader.ReadSingle(), velocityY = reader.ReadSingle(), angularVelocity = reader.ReadSingle(),
                    hp = reader.ReadInt32(), eventCount = reader.ReadInt32(), dcCount = reader.ReadInt32(),
                });
            }
        }

        public byte[] GetBytes()
        {
            MemoryStream mem = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(mem);
            writer.Write((byte)Type);
            writer.Write(connectionInfo != null);
            if (connectionInfo != null)
            {
                writer.Write(connectionInfo.GetBytes());
            }
            writer.Write(unitInfo.Count);
            foreach (GameUnitInfo unit in unitInfo)
            {
                writer.Write(unit.id); writer.Write(unit.name); writer.Write(unit.type);
                writer.Write(unit.body); writer.Write(unit.jaw); writer.Write(unit.weapon); writer.Write(unit.special);
                writer.Write(unit.posX); writer.Write(unit.posY); writer.Write(unit.rotation);
                writer.Write(unit.velocityX); writer.Write(unit.velocityY); writer.Write(unit.angularVelocity);
                writer.Write(unit.hp); writer.Write(unit.eventCount); writer.Write(unit.dcCount);
            }
            return mem.ToArray();
        }

        /// <summary>
        /// Takes in a newer message: each of its units replaces the one with the same id unless that
        /// one has seen more events, and units not known yet are added.
        /// </summary>
        public void Update(GameMessage newer)
        {
            foreach (GameUnitInfo unit in newer.unitInfo)
            {
                int index = unitInfo.FindIndex(u => u.id == unit.id);
                if (index < 0)
                {
                    unitInfo.Add(unit);
                }
                else if (unit.eventCount >= unitInfo[index].eventCount)
                {
                    unitInfo[index] = unit;
                }
            }
        }
    }
}
