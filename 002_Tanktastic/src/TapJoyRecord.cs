/*
 * Pairs a user id with a coin total and writes them as a JSON object, coins first and then userId.
 * The deserializer does not read from the reader; it returns a new record with a null id and 0
 * coins.
 */
using UnityEngine;
using Jboy;

public class TapJoyRecord
{
    public string userId;
    public short coins; // Coins total (mostly for testing).

    public TapJoyRecord()
    {
    }

    public TapJoyRecord(string userId_, short coins_)
    {
      userId = userId_;
      coins = coins_;
    }

    public static object JsonDeserializer(JsonReader reader)
    {
        return new TapJoyRecord();
    }

    public static void JsonSerializer(global::Jboy.JsonWriter writer, object o)
    {
        TapJoyRecord tapJoyRecord = (TapJoyRecord)o;
        writer.WriteObjectStart();
        writer.WritePropertyName("coins");
        // The short coin total is written as a JSON number, so values stay within -32768 to 32767.
        writer.WriteNumber(tapJoyRecord.coins);
        writer.WritePropertyName("userId");
        writer.WriteString(tapJoyRecord.userId);
        writer.WriteObjectEnd();
    }
}
