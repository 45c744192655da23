/*
 * Defines the account and profile records that are stored through MongoDB BSON and sent over uLink
 * bit streams. Schemes.Initialize registers each record's serializer and deserializer pair with
 * BitStreamCodec, and it must run before any stream reads or writes these types. Profile's stream
 * codec nests the Authenticator and Account codecs through stream.Write and stream.Read<T>. The
 * reader consumes fields in the same order the writer emits them, so the two methods must change
 * together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization.Attributes;
using uLink;

namespace Tanktastic
{
    public static class Schemes
    {
        /// <summary>
        /// Registers one codec pair per type, along with its array form, so that stream.Write(obj)
        /// and stream.Read&lt;T&gt;() resolve these types. The order of registrations does not
        /// matter, because lookups happen when a stream is used.
        /// </summary>
        public static void Initialize()
        {
            BitStreamCodec.AddAndMakeArray<Order>(Order.Deserializer, Order.Serializer);
            BitStreamCodec.AddAndMakeArray<Message>(Message.Deserializer, Message.Serializer);
            BitStreamCodec.AddAndMakeArray<News>(News.Deserializer, News.Serializer);
            BitStreamCodec.AddAndMakeArray<Notification>(Notification.Deserializer, Notification.Serializer);
            BitStreamCodec.AddAndMakeArray<Profile>(Profile.Deserializer, Profile.Serializer);
            BitStreamCodec.AddAndMakeArray<Unit>(Unit.Deserializer, Unit.Serializer);
            BitStreamCodec.AddAndMakeArray<Administrator>(Administrator.Deserializer, Administrator.Serializer);
            BitStreamCodec.AddAndMakeArray<Clan>(Clan.Deserializer, Clan.Serializer);
            BitStreamCodec.AddAndMakeArray<Profile.Authenticator>(Profile.Authenticator.Deserializer, Profile.Authenticator.Serializer);
            BitStreamCodec.AddAndMakeArray<Account>(Account.Deserializer, Account.Serializer);
            BitStreamCodec.AddAndMakeArray<FriendInvitation>(FriendInvitation.Deserializer, FriendInvitation.Serializer);
            BitStreamCodec.AddAndMakeArray<WorldManager.Region>(WorldManager.Region.Deserializer, WorldManager.Region.Serializer);
            BitStreamCodec.AddAndMakeArray<WorldManager.Attack>(WorldManager.Attack.Deserializer, WorldManager.Attack.Serializer);
            BitStreamCodec.AddAndMakeArray<WorldManager.Battle>(WorldManager.Battle.Deserializer, WorldManager.Battle.Serializer);
        }
    }

    /// <summary>
    /// A lightweight reference to another profile, as kept in Profile.friends.
    /// </summary>
    public class Account
    {
        public ObjectId Id { get; set; }
        public string username { get; set; }

        /// <summary>
        /// Not stored in the database, and false when loaded from it, but Serializer still sends
        /// it, so the network copy can carry a live value.
        /// </summary>
        [BsonIgnore, BsonDefaultValue(false)]
        public bool online { get; set; }

        public Account()
        {
        }

        public Account(ObjectId Id, string username)
        {
            this.Id = Id;
            this.username = username;
            online = false;
        }

        /// <summary>
        /// The same account is the same Id, whichever sync the object came from.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Compares only Id, so two Account objects with different username or online values
            // still match. List lookups and hashing therefore treat them as one account.
            Account other = obj as Account;
            return other != null && other.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public static void Serializer(BitStream stream, object value, params object[] codecOptions)
        {
            Account account = (Account) value;

            stream.Write(account.Id);
            stream.WriteString(account.username);
            stream.WriteBoolean(account.online);
        }

        public static object Deserializer(BitStream stream, params object[] codecOptions)
        {
            return new Account
            {
                Id = stream.Read<ObjectId>(),
                username = stream.ReadString(),
                online = stream.ReadBoolean()
            };
        }
    }

    public class Profile
    {
        /// <summary>
        /// Name of the database collection that holds profiles.
        /// </summary>
        public const string COLLECTION = "profile";

        public class Authenticator
        {
            public enum Kind : byte
            {
                Password,
                Device,
                Vkontakte,
                Facebook,
                Twitter,
                Google
            }

            public Kind kind { get; set; }
            public string uid { get; set; }
            public string key { get; set; }

            public Authenticator()
            {
            }

            public Authenticator(Kind kind, string uid, string key)
            {
                this.kind = kind;
                this.uid = uid;
                this.key = key;
            }

            public static void Serializer(BitStream stream, object value, params object[] codecOptions)
            {
                Authenticator authenticator = (Authenticator) value;

                // Kind is a byte enum, and Deserializer reads it back with Read<Kind>.
                stream.Write(authenticator.kind);
                stream.WriteString(authenticator.uid);
                stream.WriteString(authenticator.key);
            }

            public static object Deserializer(BitStream stream, params object[] codecOptions)
            {
                return new Authenticator
                           {
                               kind = stream.Read<Kind>(),
                               uid = stream.ReadString(),
                               key = stream.ReadString()
                           };
            }
        }

        public ObjectId Id { get; set; }

        /// <summary>
        /// BsonElement attributes like this one store the property under the given short name
        /// instead of the property name.
        /// </summary>
        [BsonElement("auth")]
        public List<Authenticator> Authenticators { get; set; }

        public string username { get; set; }
        public string email { get; set; }
        public ObjectId clan { get; set; }
        public string country { get; set; }
        public List<string> devices { get; set; }
        public List<Account> friends { get; set; }

        public List<ObjectId> units { get; set; }
        public ObjectId currentUnit { get; set; }

        public DateTime created { get; set; }
        public DateTime updated { get; set; }
        public DateTime premium { get; set; }
        public DateTime banned { get; set; }
        public DateTime muted { get; set; }

        public uint experience { get; set; }
        public byte rank { get; set; }
        public uint silver { get; set; }
        public uint gold { get; set; }

        public uint dailyrating { get; set; }
        public uint weeklyrating { get; set; }
        public uint monthlyrating { get; set; }

        public ObjectId lastmatch { get; set; }

        [BsonElement("tw")]
        public bool usedTwitterSharing { get; set; }

        [BsonElement("fb")]
        public bool usedFacebookSharing { get; set; }

        [BsonElement("lastbonusdate")]
        public DateTime LastDailyBonusDate { get; set; }

        [BsonElement("lastbonus")]
        public byte LastDailyBonus { get; set; }

        /// <summary>
        /// Used by the BSON mapper and by Deserializer. It leaves every list null, so Serializer
        /// must not be called on a profile built only this way.
        /// </summary>
        public Profile()
        {
        }

        /// <summary>
        /// Fills every list with an empty instance, sets clan, currentUnit and lastmatch to
        /// ObjectId.Empty, and sets the premium, ban and mute expiries to DateTime.MinValue. The
        /// resulting profile is safe to serialize straight away.
        /// </summary>
        public Profile(string username, string email)
        {
            Authenticators = new List<Authenticator>();
            this.username = username;
            this.email = email;
            clan = ObjectId.Empty;
            country = "--";
            devices = new List<string>();
            friends = new List<Account>();
            units = new List<ObjectId>();
            currentUnit = ObjectId.Empty;
            created = DateTime.UtcNow;
            updated = DateTime.UtcNow;
            premium = DateTime.MinValue;
            banned = DateTime.MinValue;
            muted = DateTime.MinValue;
            experience = 0;
            rank = 0;
            silver = 0;
            gold = 0;
            dailyrating = 0;
            weeklyrating = 0;
            monthlyrating = 0;
            lastmatch = ObjectId.Empty;
            usedTwitterSharing = false;
            usedFacebookSharing = false;
            LastDailyBonusDate = DateTime.MinValue;
            LastDailyBonus = 0;
        }

        /// <summary>
        /// Premium, Banned and Muted each treat their stored date as an expiry: the state holds
        /// only while that date is later than serverTime. DateTime.MinValue is never later, so a
        /// fresh profile is none of the three.
        /// </summary>
        public bool Premium(DateTime serverTime)
        {
            return premium > serverTime;
        }

        public bool Banned(DateTime serverTime)
        {
            return banned > serverTime;
        }

        public bool Muted(DateTime serverTime)
        {
            return muted > serverTime;
        }

        public static void Serializer(BitStream stream, object value, params object[] codecOptions)
        {
            Profile profile = (Profile)value;

            stream.Write(profile.Id);
            // Authenticators and devices use a byte count, so each must stay at or below 255
            // entries for the reader to read the right number. Friends and units use a ushort
            // count, limited to 65535.
            stream.WriteByte((byte) profile.Authenticators.Count);
            foreach (Authenticator authenticator in profile.Authenticators)
                stream.Write(new Authenticator(authenticator.kind, authenticator.uid, string.Empty));
            stream.WriteString(profile.username);
            stream.WriteString(profile.email);
            stream.Write(profile.clan);
            stream.WriteString(profile.country);
            stream.WriteByte((byte) profile.devices.Count);
            foreach (var device in profile.devices)
                stream.WriteString(device);
            stream.WriteUInt16((ushort) profile.friends.Count);
            foreach (var friend in profile.friends)
                stream.Write(friend);
            stream.WriteUInt16((ushort) profile.units.Count);
            foreach (var unit in profile.units)
                stream.Write(unit);
            stream.Write(profile.currentUnit);
            stream.WriteDateTime(profile.created);
            stream.WriteDateTime(profile.updated);
            stream.WriteDateTime(profile.premium);
            stream.WriteDateTime(profile.banned);
            stream.WriteDateTime(profile.muted);
            stream.WriteUInt32(profile.experience);
            stream.WriteByte(profile.rank);
            stream.WriteUInt32(profile.silver);
            stream.WriteUInt32(profile.gold);
            stream.WriteUInt32(profile.dailyrating);
            stream.WriteUInt32(profile.weeklyrating);
            stream.WriteUInt32(profile.monthlyrating);
            stream.Write(profile.lastmatch);
            stream.WriteBoolean(profile.usedTwitterSharing);
            stream.WriteBoolean(profile.usedFacebookSharing);
            stream.WriteDateTime(profile.LastDailyBonusDate);
            stream.WriteByte(profile.LastDailyBonus);
        }

        public static object Deserializer(BitStream stream, params object[] codecOptions)
        {
            // Reads fields in exactly the order Serializer writes them. A field added on one side
            // only shifts every later read.
            Profile profile =  new Profile();

            profile.Id = stream.Read<ObjectId>();
            // new List<T>(n) sets Capacity to exactly n, and the loop below uses that Capacity as
            // the entry count read from the stream. A count of 0 reads nothing and leaves an empty
            // list.
            profile.Authenticators = new List<Authenticator>(stream.ReadByte());
            for (int i = 0; i < profile.Authenticators.Capacity; i++)
                profile.Authenticators.Add(stream.Read<Authenticator>());
            profile.username = stream.ReadString();
            profile.email = stream.ReadString();
            profile.clan = stream.Read<ObjectId>();
            profile.country = stream.ReadString();
            profile.devices = new List<string>(stream.ReadByte());
            for (var i = 0; i < profile.devices.Capacity; i++)
                profile.devices.Add(stream.ReadString());
            profile.friends = new List<Account>(stream.ReadUInt16());
            for (var i = 0; i < profile.friends.Capacity; i++)
                profile.friends.Add(stream.Read<Account>());
            profile.units = new List<ObjectId>(stream.ReadUInt16());
            for (var i = 0; i < profile.units.Capacity; i++)
                profile.units.Add(stream.Read<ObjectId>());
            profile.currentUnit = stream.Read<ObjectId>();
            profile.created = stream.ReadDateTime();
            profile.updated = stream.ReadDateTime();
            profile.premium = stream.ReadDateTime();
            profile.banned = stream.ReadDateTime();
            profile.muted = stream.ReadDateTime();
            profile.experience = stream.ReadUInt32();
            profile.rank = stream.ReadByte();
            profile.silver = stream.ReadUInt32();
            profile.gold = stream.ReadUInt32();
            profile.dailyrating = stream.ReadUInt32();
            profile.weeklyrating = stream.ReadUInt32();
            profile.monthlyrating = stream.ReadUInt32();
            profile.lastmatch = stream.Read<ObjectId>();
            profile.usedTwitterSharing = stream.ReadBoolean();
            profile.usedFacebookSharing = stream.ReadBoolean();
            profile.LastDailyBonusDate = stream.ReadDateTime();
            profile.LastDailyBonus = stream.ReadByte();

            return profile;
        }
    }
}
