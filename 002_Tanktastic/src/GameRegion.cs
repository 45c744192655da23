/*
 * Maps a two-letter country code to one of three game regions and picks the free starter unit for
 * it. The unit is chosen by region first and then by per-country exceptions. GetFreeUnit calls
 * GetRegion, and RegionFreeUnit supplies each region's default unit.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using static GameData;
using static GameData.Vehicles;

public class GameRegion {
    /// <summary>
    /// Has an entry for every Region value, so the lookup in GetFreeUnit cannot miss for any result
    /// of GetRegion.
    /// </summary>
    public static Dictionary<Region, Species> RegionFreeUnit = new Dictionary<Region, Species> { { Region.ASIA, Species.type59 }, { Region.NATO, Species.m26pershing }, { Region.USSR, Species.is3 } };

    /// <summary>
    /// ISO 3166 ALPHA-2 Country Codes
    /// </summary>
    private static readonly string[] asia = { "AP", "AE", "AF", "AO", "BD", "BF", "BH", "BI", "BJ", "BR", "BS", "BT", "BW", "CC", "CD", "CF", "CG", "CI", "CM", "CN", "CV", "CX", "DJ", "DZ", "EC", "EG", "EH", "ER", "ET", "FK", "FM", "GA", "GH", "GM", "GN", "GQ", "GS", "GU", "GW", "HK", "ID", "IL", "IN", "IO", "IQ", "IR", "JO", "JP", "KE", "KH", "KI", "KM", "KP", "KR", "KW", "LA", "LB", "LK", "LR", "LS", "MA", "MG", "ML", "MM", "MO", "MR", "MU", "MV", "MW", "MY", "MZ", "NA", "NC", "NE", "NF", "NG", "NI", "NP", "NR", "NU", "OM", "PF", "PG", "PH", "PK", "PS", "PW", "QA", "RE", "RW", "SA", "SB", "SC", "SD", "SG", "SL", "SN", "SO", "ST", "SY", "SZ", "SY", "SZ", "TC", "TD", "TG", "TH", "TK", "TN", "TO", "TL", "TV", "TW", "TZ", "UG", "UM", "VN", "VU", "WF", "WS", "YE", "YT", "ZM", "ZW", "SS" };
    private static readonly string[] nato = { "--", "EU", "AD", "AG", "AI", "AL", "CW", "AR", "AS", "AT", "AU", "AW", "BA", "BB", "BE", "BM", "BO", "BV", "BZ", "CA", "CH", "CK", "CL", "CO", "CR", "CY", "DE", "DK", "DM", "DO", "ES", "FJ", "FO", "FR", "SX", "GB", "GD", "GF", "GI", "GL", "GP", "GR", "GT", "GY", "HM", "HN", "HR", "HT", "IE", "IS", "IT", "JM", "KN", "KY", "LC", "LI", "LU", "MC", "MH", "MK", "MP", "MQ", "MS", "MT", "MX", "NL", "NO", "NZ", "PA", "PE", "PM", "PN", "PR", "PT", "PY", "SE", "SH", "SI", "SJ", "SM", "SR", "SV", "SV", "TF", "TR", "TT", "US", "UY", "VA", "VC", "VE", "VI", "VG", "ZA", "ME", "BQ", "MF", "BL", "JE", "IM", "GG" };
    private static readonly string[] ussr = { "AM", "AQ", "AZ", "BG", "BY", "CU", "CZ", "FI", "GE", "HU", "KG", "KZ", "LT", "EE", "LV", "LY", "MD", "MN", "PL", "RO", "RU", "SK", "TJ", "TM", "UA", "UZ", "RS", "AX" };

    public static Species GetFreeUnit(string country) {
        // The region default is taken first and may be replaced below. For example, "pl" maps to
        // USSR and is3, and the switch then turns it into kpz3485m.
        Species FreeUnit = RegionFreeUnit[GetRegion(country)];
        // Matching is case-insensitive because the code is uppercased here. Countries without a
        // case keep the region default. "jp" is ASIA, whose default is type59, but it is switched
        // to m26pershing.
        switch(country.ToUpper()) {
        case "GB": FreeUnit = Species.centurion; break;
        case "IN": FreeUnit = Species.centurion; break;
        case "CA": FreeUnit = Species.centurion; break;
        case "AU": FreeUnit = Species.centurion; break;
        case "NZ": FreeUnit = Species.centurion; break;
        case "EG": FreeUnit = Species.centurion; break;
        case "JP": FreeUnit = Species.m26pershing; break;
        case "KR": FreeUnit = Species.m26pershing; break;
        case "IS": FreeUnit = Species.centurion; break;
        case "PL": FreeUnit = Species.kpz3485m; break;
        case "RO": FreeUnit = Species.kpz3485m; break;
        case "CZ": FreeUnit = Species.kpz3485m; break;
        case "HU": FreeUnit = Species.kpz3485m; break;
        case "KP": FreeUnit = Species.kpz3485m; break;
        }
        return FreeUnit;
    }
        
    /// <summary>
    /// Gets the region whitin the country in case.
    /// </summary>
    /// <returns>The region.</returns>
    /// <param name="country">Country.</param>
    public static Region GetRegion(string country) {
        // Uppercasing makes "ru" and "RU" equal; a null country throws here.
        country = country.ToUpper();
        // The USSR list is checked before the Asia list. Any code in neither list falls through to
        // NATO, whether or not it appears in the NATO list, so unknown codes count as NATO.
        if (ussr.Any(country.Equals))
            return Region.USSR;
        if (asia.Any(country.Equals))
            return Region.ASIA;
        return Region.NATO;
    }

    /// <summary>
    /// Defines the regions of Tanktastic
    /// it has it's own economic control
    /// </summary>
    public enum Region: byte {
        /// <summary>
        /// Byte-backed values 0 to 2; they are also the keys of RegionFreeUnit.
        /// </summary>
        ASIA = 0,
        NATO = 1,
        USSR = 2
    }
}
