/*
 * Converts between time differences and "hh:mm:ss" duration text, and parses date strings with a
 * fallback. GetDateDiff and GetDateDiffWithSecond fold whole days into the hour count, so hours
 * can exceed 23. FormatSecToDuration and FormatDurationToSec convert between seconds and text, and
 * -1 marks invalid text. Parse returns the current time for null or unparseable input.
 */
using System;

/// <summary>
/// MyDateTime 的摘要说明
/// </summary>
public class MyDateTime
{
    /// <summary>
    /// 将两个时间相差的天数和小时数折算成小时数，然后与分钟和秒按格式返回 
    /// 如时间差为1天1小时20分钟30秒，则返回格式为 25:20:30 
    /// </summary>
    /// <param name="dt1"></param>
    /// <param name="dt2"></param>
    /// <returns></returns>
    public static String GetDateDiff(DateTime dt1, DateTime dt2)
    {
        // Example: a difference of 1 day 1 hour 20 minutes 30 seconds gives Days 1 and Hours 1, so
        // iHour is 25 and the result is "25:20:30". When dt2 is before dt1, every part is negative
        // and prints with a sign, such as "-01".
        TimeSpan ts = dt2.Subtract(dt1);
        int iHour = ts.Days * 24 + ts.Hours;
        int iMinute = ts.Minutes;
        int iSecond = ts.Seconds;
        return iHour.ToString("00") + ":" + iMinute.ToString("00") + ":" + iSecond.ToString("00");
    }

    /// <summary>
    /// 返回两个时间相差的秒数 
    /// </summary>
    /// <param name="dt1"></param>
    /// <param name="dt2"></param>
    /// <returns></returns>
    public static long GetDateDiffWithSecond(DateTime dt1, DateTime dt2)
    {
        // Only whole days, hours, minutes and seconds are summed, so milliseconds are dropped; 1
        // day and 5 seconds gives 86405. The result is negative when dt2 is earlier.
        TimeSpan ts = dt2.Subtract(dt1);
        int iHour = ts.Days * 24 + ts.Hours;
        int iMinute = ts.Minutes;
        int iSecond = ts.Seconds;
        return (iHour * 3600 + iMinute * 60 + iSecond);
    }

    //将秒数格式化为时长格式 
    public static String FormatSecToDuration(long second)
    {
        // Zero and negative input both give "00:00:00". Example: 3725 gives ss 5, mm 62 % 60 = 2
        // and hh 1, so "01:02:05". Hours never wrap, so 90000 gives "25:00:00".
        if (second > 0)
        {
            long ss = second % 60;
            long mm = (second - ss) / 60 % 60;
            long hh = second / 3600;
            return hh.ToString("00") + ":" + mm.ToString("00") + ":" + ss.ToString("00");
        }
        else
        {
            return "00:00:00";
        }
    }

    /// <summary>
    /// Accepts only digits and exactly two colons after trimming, with non-empty fields and minutes
    /// and seconds from 0 to 59; any other input is logged and returns -1. Hours have no upper
    /// limit, so "25:02:05" gives 90125.
    /// </summary>
    public static long FormatDurationToSec(string formatduration)
    {
        int iMaohao = 0;
        string sch = "";
        string sWork = formatduration.Trim();

        //检查表示方式是否由数字和冒号组成，且仅包含2个冒号分隔符 
        for (int i = 0; i < sWork.Length; i++)
        {
            sch = sWork.Substring(i, 1);
            if ((sch != ":") && (!Char.IsNumber(sch, 0)))
            {
                Log.SaveLog("!DurationToSec WrongFormat [" + formatduration + "]");
                return -1;
            }
            else if (sch == ":")
            {
                iMaohao += 1;
                if (iMaohao > 2)
                {
                    Log.SaveLog("!DurationToSec WrongFormat [" + formatduration + "]");
                    return -1;
                }
            }
        }
        if (iMaohao != 2)
        {
            Log.SaveLog("!DurationToSec WrongFormat [" + formatduration + "]");
            return -1;
        }

        // Because the loop above allows exactly two colons, Split always yields three fields. An
        // input such as "1::05" still fails the empty-field test below.
        string[] arrVal = sWork.Split(':');

        if ((arrVal[0] != "") && (arrVal[1] != "") && (arrVal[2] != ""))
        {
            int hh = MyUtil.ParseToInteger(arrVal[0]);
            int mm = MyUtil.ParseToInteger(arrVal[1]);
            int ss = MyUtil.ParseToInteger(arrVal[2]);

            if ((mm >= 0) && (mm <= 59) && (ss >= 0) && (ss <= 59))
            {
                try
                {
                    long lsec = hh * 3600 + mm * 60 + ss;
                    return lsec;
                }
                catch (Exception ex)
                {
                    Debug.Errdeal(ex);
                    return -1;
                }
            }
            else
            {
                Log.SaveLog("!DurationToSec WrongFormat [" + formatduration + "]");
                return -1;
            }
        }
        else
        {
            Log.SaveLog("!DurationToSec WrongFormat [" + formatduration + "]");
            return -1;
        }
    }

    //2008-1220 增加针对日期串的解析 
    public static DateTime Parse(string datestring)
    {
        try
        {
            if (datestring != null)
                return DateTime.Parse(datestring);
            else
                return DateTime.Now;
        }
        catch (Exception e)
        {
            // On failure the input is logged and the current time is returned, so the caller gets
            // a valid DateTime and the failure shows only in the log.
            Log.SaveLog("!ParseDateString [" + datestring + "]" + e.Message);
            return DateTime.Now;
        }
    }
}
