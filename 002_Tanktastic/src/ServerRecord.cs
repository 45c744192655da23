/*
 * Holds one game server's listing data and writes it as a JSON object through Jboy's writer. The
 * serializer writes every field under its own name in declaration order, with numbers widened from
 * short and the start time turned into a string. The deserializer does not read from the reader;
 * it returns a new record with all fields at their defaults.
 */
using System;
using UnityEngine;
using Jboy;

public class ServerRecord
{
    public string key;
    public string creator_id; // Needed to update their record when they change maps, or quit.
    public short creator_cei;
    public DateTime start_utc; // Used for gametime.
    public short map;
    public short mode;
    public short max_players;
    public short gole;
    public short time_limit;
    public bool passworded { get; set; }

    /// <summary>
    /// Copies each argument into its matching field one for one, with no checks on range or null.
    /// </summary>
    public ServerRecord(string key_, string creator_id_, short creator_cei_, DateTime start_utc_, short map_, short mode_, short max_players_, short gole_, short time_limit_, bool passworded_)
    {
      key = key_;
      creator_id = creator_id_;
      creator_cei = creator_cei_;
      start_utc = start_utc_;
      map = map_;
      mode = mode_;
      max_players = max_players_;
      gole = gole_;
      time_limit = time_limit_;
      passworded = passworded_;
    }

    /// <summary>
    /// Leaves the strings null, the shorts 0, start_utc at DateTime.MinValue and passworded false.
    /// </summary>
    public ServerRecord()
    {
    }

    public static object JsonDeserializer(JsonReader reader)
    {
        return new ServerRecord();
    }

    public static void JsonSerializer(global::Jboy.JsonWriter writer, object o)
    {
        ServerRecord record = (ServerRecord)o;
        writer.WriteObjectStart();
        writer.WritePropertyName("key");
        writer.WriteString(record.key);
        writer.WritePropertyName("creator_id");
        writer.WriteString(record.creator_id);
        writer.WritePropertyName("creator_cei");
        writer.WriteNumber(record.creator_cei);
        writer.WritePropertyName("start_utc");
        // HH is the 24-hour clock, so 2:05:09 PM is written as 14:05:09, and no time zone marker
        // is added.
        writer.WriteString(record.start_utc.ToString("yyyy-MM-dd HH:mm:ss"));
        writer.WritePropertyName("map");
        writer.WriteNumber(record.map);
        writer.WritePropertyName("mode");
        writer.WriteNumber(record.mode);
        writer.WritePropertyName("max_players");
        writer.WriteNumber(record.max_players);
        writer.WritePropertyName("gole");
        writer.WriteNumber(record.gole);
        writer.WritePropertyName("time_limit");
        writer.WriteNumber(record.time_limit);
        writer.WritePropertyName("passworded");
        writer.WriteBoolean(record.passworded);
        writer.WriteObjectEnd();
    }
}
