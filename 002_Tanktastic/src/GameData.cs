/*
 * Holds the game's static lookup tables: map, mode, time and vehicle enums, plus string-keyed
 * dictionaries that tie menu names to maps, per-map settings and species. The string tables are
 * linked by shared names. A mode name from TypeGames followed by a player count is a MapsList key,
 * each map name in those lists is a key of ConformityMaps and MapSpecs, and ConformityMaps turns a
 * name into the byte value of GameMap. Vehicles.SpeciesConformity builds a name-to-Species
 * dictionary on first access by walking the enum's integer values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Provides game data and definitions.
/// </summary>
public static class GameData
{
    /// <summary>
    /// Map types.
    /// </summary>
    public enum GameMap : byte
    {
        /// <summary>
        /// These byte values match the values in ConformityMaps, so a map name found there can be
        /// cast straight to GameMap.
        /// </summary>
        DemoMap = 0,
        Military = 1,
        OilField = 2,
        City = 3,
        Forest = 4,
        Winter = 5,
        Industrial = 6,
        Jungle = 7,
        Village = 8,
	}

    /// <summary>
    /// Game modes.
    /// </summary>
    public enum GameMode : byte
    {
        /// <summary>
        /// The values are explicit bytes, so casting from a stored byte gives back the same mode.
        /// </summary>
        DM = 0,
        TDM = 1,
        CTF = 2
    }

    /// <summary>
    /// Types of time
    /// </summary>
    public enum TimeMode : byte
    {
        DayTime = 0,
        NightTime = 1,
        DynamicTime = 2
    }

    /// <summary>
    /// Round time lengh list.
    /// </summary>
    public static List<string> RoundDurations = new List<string> { "10", "15", "20", "25", "30", "40", "50", "60" };
    
    /// <summary>
    /// Goal limit list for Deathmatch mode.
    /// </summary>
    public static List<string> GoalsDM = new List<string> { "10", "15", "20", "30", "40", "50", "60", "70" };
    
    /// <summary>
    /// Goal limit list for Team Deathmatch mode.
    /// </summary>
    public static List<string> GoalsTDM = new List<string> { "20", "50", "75", "100", "125", "150", "175", "200" };

	
    /// <summary>
    /// Goal limit list for Capture The Flag mode.
    /// </summary>
    public static List<string> GoalsCTF = new List<string> { "1", "2", "3", "5", "7", "10", "12", "15" };

    /// <summary>
    /// Time of day list.
    /// </summary>
    public static List<string> TimeOfDay = new List<string>(3){ "day", "night", "dynamic" };

    /// <summary>
    /// Keys are a mode name from TypeGames followed by a player count of 4, 8, 12 or 16. The
    /// 4-player lists hold only DemoMap, Military, Industrial and Village, while the 16-player
    /// lists drop DemoMap and Industrial. A key outside these twelve throws when read with the
    /// indexer.
    /// </summary>
    public static Dictionary<string, List<string>> MapsList = new Dictionary<string, List<string>>
    {
        {"deathmatch4", new List<string> { "DemoMap", "Military", "Industrial", "Village"}},
        {"deathmatch8", new List<string> { "DemoMap", "Military", "City", "Forest", "OilField", "Winter", "Industrial", "Jungle", "Village"}},
        {"deathmatch12", new List<string> { "DemoMap", "Military", "City", "Forest", "OilField", "Winter", "Industrial", "Jungle", "Village"}},
        {"deathmatch16", new List<string> { "Military", "City", "Forest", "OilField", "Winter", "Jungle", "Village"}},
        {"team deathmatch4", new List<string> { "DemoMap", "Military", "Industrial", "Village"}},
        {"team deathmatch8", new List<string> { "DemoMap", "Military", "City", "Forest", "OilField", "Winter", "Industrial", "Jungle", "Village"}},
        {"team deathmatch12", new List<string> { "DemoMap", "Military", "City", "Forest", "OilField", "Winter", "Industrial", "Jungle", "Village"}},
        {"team deathmatch16", new List<string> { "Military", "City", "Forest", "OilField", "Winter", "Jungle", "Village"}},
        {"capture the flag4", new List<string> { "DemoMap", "Military", "Industrial", "Village"}},
        {"capture the flag8", new List<string> { "DemoMap", "Military", "City", "Forest", "OilField", "Winter", "Industrial", "Jungle", "Village"}},
        {"capture the flag12", new List<string> { "DemoMap", "Military", "City", "Forest", "OilField", "Winter", "Industrial", "Jungle", "Village"}},
        {"capture the flag16", new List<string> { "Military", "City", "Forest", "OilField", "Winter", "Jungle", "Village"}}
	};

    /// <summary>
    /// The mode strings here are the prefixes of MapsList keys; for example "team deathmatch" plus
    /// "8" gives "team deathmatch8".
    /// </summary>
    public static Dictionary<string, List<string>> TypeGames = new Dictionary<string, List<string>> 
	{
        {"plunging", new List<string> {"team deathmatch", "capture the flag"} },
        {"all types", new List<string> {"deathmatch", "team deathmatch", "capture the flag"} }
    };

    /// <summary>
    /// Each entry gives the same number as the GameMap member of that name; for example "Jungle"
    /// maps to 7, which equals (byte)GameMap.Jungle.
    /// </summary>
    public static Dictionary<string, byte> ConformityMaps = new Dictionary<string, byte> {
        {"DemoMap", 0},
        {"Military", 1},
        {"OilField", 2},
        {"City", 3},
        {"Forest", 4},
        {"Winter", 5},
        {"Industrial", 6},
        {"Jungle", 7},
        {"Village", 8}
    };

    /// <summary>
    /// Every map has the same four keys: MaxZoom, CriticalHeight, SilverBonus and ExpBonus. Map
    /// names are spelled exactly as in ConformityMaps, and any other name or key throws on indexer
    /// lookup.
    /// </summary>
    public static Dictionary<string, Dictionary<string, float>> MapSpecs = new Dictionary<string, Dictionary<string, float>>{
        {"DemoMap", new Dictionary<string, float> {
            {"MaxZoom", 20f},
            {"CriticalHeight", 30f},
            {"SilverBonus", 5f},
            {"ExpBonus", 5f}
        }},
        {"Military", new Dictionary<string, float> {
            {"MaxZoom", 20f},
            {"CriticalHeight", 60f},
            {"SilverBonus", 10f},
            {"ExpBonus", 10f}
        }},
        {"OilField", new Dictionary<string, float> {
            {"MaxZoom", 60f},
            {"CriticalHeight", 130f},
            {"SilverBonus", 20f},
            {"ExpBonus", 20f}
        }},
        {"City", new Dictionary<string, float> {
            {"MaxZoom", 30f},
            {"CriticalHeight", 30f},
            {"SilverBonus", 30f},
            {"ExpBonus", 30f}
        }},
        {"Forest", new Dictionary<string, float> {
            {"MaxZoom", 20f},
            {"CriticalHeight", 70f},
            {"SilverBonus", 30f},
            {"ExpBonus", 30f}
        }},
        {"Winter", new Dictionary<string, float> {
            {"MaxZoom", 60f},
            {"CriticalHeight", 200f},
            {"SilverBonus", 40f},
            {"ExpBonus", 40f}
        }},
        {"Industrial", new Dictionary<string, float> {
            {"MaxZoom", 30f},
            {"CriticalHeight", 30f},
            {"SilverBonus", 5f},
            {"ExpBonus", 5f}
        }},
        {"Jungle", new Dictionary<string, float> {
            {"MaxZoom", 60f},
            {"CriticalHeight", 220f},
            {"SilverBonus", 40f},
            {"ExpBonus", 40f}
        }},
        {"Village", new Dictionary<string, float> {
            {"MaxZoom", 60f},
            {"CriticalHeight", 50f},
            {"SilverBonus", 10f},
            {"ExpBonus", 10f}
        }}
    };

    /// <summary>
    /// Vehicles
    /// </summary>
    public static class Vehicles
    {

        /// <summary>
        /// Chassis Types
        /// </summary>
        public enum ChassisType : byte
        {
            Tracks = 0,
            Wheels = 1,
            Propeller = 2
        }

        /// <summary>
        /// Country Types
        /// </summary>
        public enum CountryType : byte
        {
            /// <summary>
            /// USSR and Russia are separate values here; RegionType has its own USSR member with a
            /// different number.
            /// </summary>
            USA = 0,
            UK = 1,
            Germany = 2,
            France = 3,
            Italy = 4,
            USSR = 5,
            Russia = 6,
            Ukraine = 7,
            Romania = 8,
            Japan = 9,
            China = 10,
            Korea = 11,
            India = 12,
            Israel = 13,
            Iran = 14
        }

        /// <summary>
        /// Geographical Regions
        /// </summary>
        public enum RegionType : byte
        {
            NATO = 0,
            USSR = 1,
            OTHER = 2
        }

        /// <summary>
        /// Turret Types
        /// </summary>
        public enum TurretType : byte
        {
            Movable = 0,
            Fixed = 1
        }

        /// <summary>
        /// Camera Views
        /// </summary>
        public enum CameraViewType : byte
        {
            /// <summary>
            /// Explosion compares the current camera mode with FPS to decide whether to hide nearby
            /// effects.
            /// </summary>
            D3 = 0,
            FPS = 1,
            Plunging = 2,
            Helicopter = 3
        }

        /// <summary>
        /// Vehicle species.
        /// </summary>
        public enum Species
        {
            /// <summary>
            /// Default is 0 and is the one member left out of SpeciesConformity. The members run
            /// contiguously from 0 to 84, which the loop in SpeciesConformity depends on.
            /// </summary>
            Default = 0,
            amx56,
            challenger1,
            k2,
            leopard2,
            abrams,
            merkava4,
            t90,
            type99,
            m60,
            leopard1,
            m50,
            m551,
            spahpanzer,
            t10,
            t62,
            type90,
            oplot,
            brm1k,
            pt76,
            arjun,
            c1,
            fv101,
            kanonen,
            mbt70,
            tr85,
            zulfiqar,
            asu85,
            m48,
            type59,
            marder1,
            type61,
            type74,
            type10,
            t72,
            t80,
            t64,
            mi24,
            m109,
            m270,
            tos1a,
            mstas,
            blackeagle,
            m1128,
            m8,
            chieftain,
            amx30,
            amx32,
            amx40,
            raketen2,
            amx13,
            stingray,
            fv102,
            type69ii,
            type79,
            type85,
            t95medium,
            k9thunder,
            k1,
            /// <summary>
            /// ptz89 is declared before sprutsd but takes 60, while sprutsd takes 59. Together with
            /// k1 = 58 and bmpt = 61, this keeps the values gapless, so ikv91 continues at 62.
            /// </summary>
            ptz89 = 60,
            sprutsd = 59,
            bmpt = 61,
            ikv91,
            magach,
            object279,
            strv74,
            su152taran,
            conqueror,
            type60,
            kpz3485m,
            challenger2,
            m42duster,
            centurion,
            bmp3,
            is4,
            t54,
            m26pershing,
            is3,
            zsu23,
            arl44,
            type89ifv,
            jaguar,
            type82,
            supersherman,
            tiger1	
        }

        /// <summary>
        /// Gets the diction of Species Conformities 
        /// </summary>
        private static Dictionary<string, Species> _SpeciesConformity;
        /// <summary>
        /// Lazily built and then cached in _SpeciesConformity; later reads return the same
        /// dictionary instance.
        /// </summary>
        public static Dictionary<string, Species> SpeciesConformity
        {
            get
            {
                if (_SpeciesConformity == null)
                {
                    // This counts the declared members, 85 here. The loop therefore casts 1
                    // through 84, which reaches every member only as long as the values stay
                    // gapless and unique.
                    int length = Enum.GetValues(typeof(Species)).Length;
                    _SpeciesConformity = new Dictionary<string, Species>(length);
                    for (int speciesInt = 1; speciesInt < length; speciesInt++)
                    {
                        // Enum ToString gives the member name, so (Species)5 is stored under
                        // "abrams". A gap in the values would store a numeric string instead, and
                        // Add throws if a name is repeated.
                        _SpeciesConformity.Add(((Species)speciesInt).ToString(), (Species)speciesInt);
                    }
                }

                return _SpeciesConformity;
            }
        }
    }
}
