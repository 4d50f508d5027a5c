/*
 * Holds one player's identity and lobby choices and converts them to and from bytes through a
 * static Serialize(object) and Deserialize(byte[]) pair. Both methods walk the same fixed field
 * order: Id, Nickname, ControllerId, ColorId, HeadId, then IsHost. The reader relies on position
 * alone, so a field added to one side must be added at the same place on the other.
 */
using System.IO;

/// <summary>
/// One local player's choices, sent to the room as a Photon custom type.
/// </summary>
public class PlayerData
{
    public string Id { get; set; }
    public string Nickname { get; set; }
    public int ControllerId { get; set; }
    public int ColorId { get; set; }
    public string HeadId { get; set; }
    public bool IsHost { get; set; }

    public PlayerData(string id, string nickname, int controllerId)
    {
        Id = id;
        Nickname = nickname;
        ControllerId = controllerId;
    }

    public static byte[] Serialize(object customType)
    {
        // The cast throws InvalidCastException for anything that is not a PlayerData.
        PlayerData data = (PlayerData)customType;
        using (MemoryStream stream = new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                WriteString(writer, data.Id);
                WriteString(writer, data.Nickname);
                writer.Write(data.ControllerId);
                writer.Write(data.ColorId);
                WriteString(writer, data.HeadId);
                writer.Write(data.IsHost);
            }
            // The writer's using block has already disposed the writer and closed the stream,
            // which flushes it; MemoryStream.ToArray still works on a closed stream.
            return stream.ToArray();
        }
    }

    public static object Deserialize(byte[] data)
    {
        using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
        {
            string id = ReadString(reader);
            string nickname = ReadString(reader);
            int controllerId = reader.ReadInt32();
            // ColorId, HeadId and IsHost are set after construction because the constructor takes
            // only the first three values.
            PlayerData playerData = new PlayerData(id, nickname, controllerId);
            playerData.ColorId = reader.ReadInt32();
            playerData.HeadId = ReadString(reader);
            playerData.IsHost = reader.ReadBoolean();
            return playerData;
        }
    }

    // A leading flag keeps null strings null after the round trip.
    private static void WriteString(BinaryWriter writer, string value)
    {
        writer.Write(value != null);
        if (value != null)
        {
            // BinaryWriter.Write(string) writes a length prefix and then the text as UTF-8, which
            // BinaryReader.ReadString reads back.
            writer.Write(value);
        }
    }

    private static string ReadString(BinaryReader reader)
    {
        return reader.ReadBoolean() ? reader.ReadString() : null;
    }
}
