/*
 * Wraps one info string and derives a type code, a premium flag and a date from it by fixed
 * offsets and a text search.
 */
using System;

public class DatabaseInfo {

    /// <summary>
    /// Edition codes that getType results can be compared against; they are public static fields,
    /// not constants.
    /// </summary>
    public static int COUNTRY_EDITION = 1;
    public static int REGION_EDITION_REV0 = 7;
    public static int REGION_EDITION_REV1 = 3;
    public static int CITY_EDITION_REV0 = 6;
    public static int CITY_EDITION_REV1 = 2;
    public static int ORG_EDITION = 5;
    public static int ISP_EDITION = 4;
    public static int PROXY_EDITION = 8;
    public static int ASNUM_EDITION = 9;
    public static int NETSPEED_EDITION = 10;
    public static int DOMAIN_EDITION = 11;
    public static int COUNTRY_EDITION_V6 = 12;
    public static int ASNUM_EDITION_V6 = 21;
    public static int ISP_EDITION_V6 = 22;
    public static int ORG_EDITION_V6 = 23;
    public static int DOMAIN_EDITION_V6 = 24;
    public static int CITY_EDITION_REV1_V6 = 30;
    public static int CITY_EDITION_REV0_V6 = 31;
    public static int NETSPEED_EDITION_REV1 = 32;
    public static int NETSPEED_EDITION_REV1_V6 = 33;

    private string info;

    public DatabaseInfo(string info) {
        this.info = info;
    }

    public int getType() {
        // A null or empty string falls back to COUNTRY_EDITION. Otherwise the three characters at
        // index 4 are parsed and reduced by 105, so "106" there yields 1. A short string or
        // non-digits make Substring or Convert throw.
        if (info == null | info == string.Empty) {
            return COUNTRY_EDITION;
        }
        return System.Convert.ToInt32(info.Substring(4, 3)) - 105;
    }

    public bool isPremium() {
        return (info.IndexOf("FREE") < 0);
    }

    public DateTime getDate() {
        // The bound Length - 9 keeps i + 1 + 8 inside the string. Only the first whitespace is
        // tried, and a failed parse is logged and ends the scan, so the current time is returned.
        for (int i = 0; i < (info.Length - 9); ++i) {
            if (char.IsWhiteSpace(info[i])) {
                string date = info.Substring(i + 1, 8);
                try {
                    return DateTime.ParseExact(date, "yyyyMMdd", null);
                } catch (Exception ex) {
                    System.Console.Write(ex.Message);
                }
                break;
            }
        }
        return DateTime.Now;
    }

    public string toString() {
        return info;
    }
}
