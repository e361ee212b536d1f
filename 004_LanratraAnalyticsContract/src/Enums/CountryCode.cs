namespace Lanratra.Analytics.Contract.Enums
{
    /// <summary>
    /// Values are fixed numbers shared with external code and must not be renumbered. INVALID is -1
    /// to match a plate value used elsewhere. Codes 1 to 86 are grouped by country, with older and
    /// special German and Austrian plates kept as separate members. AUS, CAN and USA are far from
    /// the rest, at 399, 598 and 599, and AUS must stay equal to COUNTRYCODE_AUS. Members do not
    /// follow alphabetical order, so always append new ones and never reorder.
    /// </summary>
    public enum CountryCode
    {
        // invalid must be -1 to comply with the option plate legacy value of -1.
        INVALID = -1,// used if no valid country code could be determined. The option plate,
                     // if available, will be set to -1

        UNKNOWN = 0,
        HUNGARY = 1,
        UKRAINE = 2,
        RUSSIA = 3,
        LITHUANIA = 4,
        CZECH_REPUBLIC = 5,
        LATVIA = 6,
        AUSTRIA = 7,
        GERMANY = 8,
        ROMANIA = 9,
        SLOVAKIA = 10,
        POLAND = 11,
        NETHERLANDS = 12,
        FRANCE = 13,
        TAIWAN = 14,
        BRASILIA = 15,
        KOREA = 16,
        ITALY = 17,
        CHILE = 18,
        SLOVENIA = 19,
        MALTA = 20,
        SPAIN = 21,
        SINGAPORE = 22,
        BOSNIA_HERZEGOVINA = 23,
        SAN_MARINO = 24,// EUU.SM
        SWITZERLAND = 25,
        SWEDEN = 26,
        BELGIUM = 27,
        GREAT_BRITAIN = 28,
        DENMARK = 29,
        ANDORRA = 30,// EUR.AND
        CROATIA = 31,
        SERBIA = 32,
        GREECE = 33,
        LUXEMBOURG = 34,
        IRELAND = 35,
        PORTUGAL = 36,
        THAILAND = 37,
        MEXICO = 38,
        SOUTH_AFRICA = 39,
        MACEDONIA = 40,
        BULGARIA = 41,
        ALBANIA = 42,
        ICELAND = 43, // increased value due to mismatching ICAO and UNECE codes
        NEW_ZEALAND = 44,
        QATAR = 45, // UNECE/ ICAO code mismatch, use UNECE code
        BELARUS = 46,//EUR.BLR
        TURKEY = 47,// EUR.TUR
        GEORGIA = 48,
        COLOMBIA = 49,
        SAUDI_ARABIA = 50,
        OMAN = 51,
        KUWAIT = 52,
        BAHRAIN = 53,
        FINLAND = 54,
        ESTONIA = 55,
        JORDAN = 56,
        IRAN = 57,
        UNITED_ARAB_EMIRATES_CD = 58,
        UNITED_ARAB_EMIRATES_DUBAI = 59,
        UNITED_ARAB_EMIRATES_ABU_DHABI = 60,
        UNITED_ARAB_EMIRATES_AJMAN = 61,
        UNITED_ARAB_EMIRATES_FUJAIRAH = 62,
        UNITED_ARAB_EMIRATES_SHARJAH = 63,
        UNITED_ARAB_EMIRATES_UMMAL_QUWAIN = 64,
        UNITED_ARAB_EMIRATES_RAS_AL_KHAIMAH = 65,
        UNITED_ARAB_EMIRATES_UNKNOWN = 66,// used for NAFTHA codes, where only CD is used
        NORWAY = 67,
        LEBANON = 68,
        ARGENTINA = 69,
        MONACO = 70, //EUR.MC
        LIECHTENSTEIN = 71,//EUR.FL
        KAZAKHSTAN = 72,
        MOROCCO = 73,
        CHINA = 74,
        REPUBLIC_OF_KOREA = 75, //EUR.KR -> different from Korea, is it not?
        AUSTRIA_OLD = 76,
        GERMANY_OLD = 77,
        MOLDOVA = 78,
        GERMANY_TEMP = 79,
        GERMANY_TEST = 80,
        GERMANY_OLDTIMER = 81,
        GERMANY_SEASON = 82,
        GERMANY_TEMP_OLD = 83,
        GERMANY_TEST_OLD = 84,
        GERMANY_OLDTIMER_OLD = 85,
        GERMANY_SEASON_OLD = 86,

        AUS = 399, // Australia - ALL OS.AUS, must be in sync with COUNTRYCODE_AUS
        USA = 599, // ALL OS.USA
        CAN = 598, // ALL OS.CAN,

    }
}
