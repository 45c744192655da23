/*
 * Holds a user's id, name and currency and rank counts, and writes them as a JSON object through
 * Jboy's writer. The password field is not set by either constructor and is not written out. The
 * id goes out under the key "userId_", while the other keys match the field names. The
 * deserializer returns a new record with default values.
 */
using UnityEngine;
using Jboy;

public class UserLoginRecord
{
    public string userId;
    public string password;
    public string username;
    public short silver; // Silver coins (lower value currency).
    public short gold; // Gold coins (higher value currency).
    public short rank; // Admin stuff.

    public UserLoginRecord()
    {
    }

    /// <summary>
    /// Every field except password is taken from the arguments, so password stays null.
    /// </summary>
    public UserLoginRecord(string userId_, string username_, short silver_, short gold_, short rank_)
    {
      userId = userId_;
      username = username_;
      silver = silver_;
      gold = gold_;
      rank = rank_;
    }

    public static object JsonDeserializer(JsonReader reader)
    {
        return new UserLoginRecord();
    }

    public static void JsonSerializer(JsonWriter writer, object o)
    {
        UserLoginRecord record = (UserLoginRecord)o;
        writer.WriteObjectStart();
        // The key carries a trailing underscore, so anything reading this JSON must look for
        // "userId_" rather than "userId".
        writer.WritePropertyName("userId_");
        writer.WriteString(record.userId);
        writer.WritePropertyName("username");
        writer.WriteString(record.username);
        writer.WritePropertyName("silver");
        writer.WriteNumber(record.silver);
        writer.WritePropertyName("gold");
        writer.WriteNumber(record.gold);
        writer.WritePropertyName("rank");
        writer.WriteNumber(record.rank);
        writer.WriteObjectEnd();
    }
}
