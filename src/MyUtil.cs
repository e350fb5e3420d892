/*
 * Helpers that turn database values and other objects into strings, numbers and booleans without
 * throwing. Most convert either through ToString and Parse or by a direct unboxing cast, log any
 * exception through Debug.Errdeal and return 0, false or an empty string instead.
 */
using System;

public class MyUtil {
    public static bool ParseToBool(Object obj) {
        try {
            // A null obj throws inside the try and returns false. Parse accepts only True or
            // False, in any letter case and with surrounding spaces allowed.
            return Boolean.Parse(obj.ToString());
        } catch (Exception e) {
            Debug.Errdeal(e);
            return false;
        }
    }

    public static int ParseToInteger(Object obj) {
        try {
            // Empty text returns 0 without logging. Text such as 12.5 or 3000000000 fails
            // int.Parse and returns 0 after logging.
            if (obj.ToString().Equals("")){
                return 0;
            }
            return int.Parse(obj.ToString());
        } catch (Exception e) {
            Debug.Errdeal(e);
            return 0;
        }
    }

    public static int LongToInt(long val) {
        try {
            return checked((int)val);
        } catch (Exception e) {
            Debug.Errdeal(e);
            return 0;
        }
    }

    public static UInt16 ParseToUShort(Object obj) {
        try {
            return ushort.Parse(obj.ToString());
        } catch (Exception e) {
            Debug.Errdeal(e);
            return 0;
        }
    }

    public static double ParseToDouble(Object obj)
    {
        try
        {
            // Double.Parse follows the current culture, so 1.5 and 1,5 can parse differently
            // depending on server settings.
            return Double.Parse(obj.ToString());
        }
        catch (Exception e)
        {
            Debug.Errdeal(e);
            return 0;
        }
    }

    /// <summary>
    /// DBNull.Value is not null, so a database NULL goes through ToString, which gives an empty
    /// string.
    /// </summary>
    public static String NoNullString(Object data) {
        if (data!=null){
            return data.ToString();
        } else {
            return "";
        }
    }

    // doubles single quotes so a value can sit inside a quoted SQL literal
    public static String SqlEscape(String value) {
        if (value == null) {
            return "";
        }
        return value.Replace("'", "''");
    }

    public static Int32 NoNullInt(Object data) {
        if (data != null) {
            try {
                // Unboxing needs the boxed type to be exactly Int32. A boxed Int16, a string or
                // DBNull throws and yields 0 after logging.
                return (Int32)data;
            } catch (Exception e) {
                Debug.Errdeal(e);
                return 0;
            }
        } else {
            return 0;
        }
    }

    public static Int64 NoNulllong(Object data) {
        if (data != null) {
            try {
                return (Int64)data;
            } catch (Exception e) {
                Debug.Errdeal(e);
                return 0;
            }
        } else {
            return 0;
        }
    }

    public static double NoNullDouble(Object data) {
        if (data != null)
        {
            try
            {
                return (double)data;
            }
            catch (Exception e)
            {
                Debug.Errdeal(e);
                return 0;
            }
        }
        else {
            return 0;
        }
    }

    /// <summary>
    /// A database NULL arrives as DBNull, which fails the cast and yields false after logging.
    /// </summary>
    public static bool NoNullBool(Object data) {
        if (data != null)
        {
            try
            {
                return (bool)data;
            }
            catch (Exception e)
            {
                Debug.Errdeal(e);
                return false;
            }
        }
        else {
            return false;
        }
    }

    /// <summary>
    /// Seeds a new Random from the current ticks cast to Int32, so two calls with the same tick
    /// value return the same number. A num of 0 or less uses a bound of 100. For example,
    /// GetRandom(10000) returns 0 to 9999.
    /// </summary>
    public static int GetRandom(int num) {
        DateTime time = System.DateTime.Now;
        Random rd = new Random((Int32)time.Ticks);
        return rd.Next((num > 0) ? num : 100);
    }

    public static long DoubleToLong(double val)
    {
        try
        {
            return (long)val;
        }
        catch (Exception e)
        {
            Debug.Errdeal(e);
            return 0;
        }
    }
}
