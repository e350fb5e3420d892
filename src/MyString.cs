/*
 * String helpers: left and right cuts of fixed length, trims that also remove NUL characters,
 * padding, a punctuation check, and parsers that turn one free-text condition into a list. The
 * Split methods all work the same way: they map many ASCII and full-width marks to ';', split with
 * empty pieces removed, and keep only the pieces that pass their own test, so bad pieces vanish
 * without an error. SplitNumberCondition also expands "a-b" ranges into every integer between the
 * ends, and SplitDateCondition keeps a piece only if IsDateTime parses it. The Is methods are
 * regex or parse tests that the splitters rely on.
 */
using Microsoft.VisualBasic;
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections;
using System.Text.RegularExpressions;

/// <summary>
/// MyString 的摘要说明
/// </summary>
public class MyString
{
    /// <summary>
    /// 返回字符串左侧len个字符的内容
    /// </summary>
    public static string Left(string sValue, int len)
    {
        string strResult = "";

        // An empty string or a len of 0 or less gives ""; for example Left("abcdef", 3) is "abc",
        // and Left("ab", 5) is "ab" because a len past the end returns the whole string.
        if (sValue != "" && len > 0)
        {
            if (len >= sValue.Length)
            {
                strResult = sValue;
            }
            else
            {
                strResult = sValue.Substring(0, len);
            }
        }
        else
        {
            strResult = "";
        }
        return strResult;
    }

    /// <summary>
    /// 返回字符串右侧len个字符的内容
    /// </summary>
    public static string Right(string sValue, int len)
    {
		string strResult="";

		if (sValue != "" && len > 0)
		{
            if (len >= sValue.Length)
            {
                strResult = sValue;
            }
            else
            {
                // The cut starts at Length - len, so Right("abcdef", 2) starts at index 4 and
                // gives "ef".
                strResult = sValue.Substring(sValue.Length - len);
            }
		}
		else
		{
			strResult = "";
		}
		return strResult;
    }

    /// <summary>
    /// 去除字符串右侧的空字符和空格
    /// </summary>
    public static string MyRTrim(string sValue)
    {
        string strResult = "";
        string strTmp1 = "";
        int Cnt = 0;

        // String.Trim runs on both ends first, so MyRTrim also removes leading white space. Trim
        // does not treat NUL as white space, which is why the loop below exists.
        strTmp1 = sValue.Trim();
        if (strTmp1 != "")
        {
            // The loop counts the run of NUL and space characters at the end and stops at the
            // first other character: "ab \0" counts 2 and Left keeps "ab". A tab behind a NUL
            // stays, so "ab\t\0" gives "ab\t".
            for (int i = strTmp1.Length - 1; i >= 0; i--)
            {
                char chrTmp1;
                // Char.Parse of a one-character substring simply returns that character.
                chrTmp1 = Char.Parse(strTmp1.Substring(i, 1));
                if ((chrTmp1 == 0x00) || (chrTmp1 == ' '))
                {
                }
                else
                {
                    break;
                }
                Cnt = Cnt + 1;
            }
            if (Cnt > 0)
            {
                strResult = Left(strTmp1, strTmp1.Length - Cnt);
            }
            else
            {
                strResult = strTmp1;
            }
        }
        else
        {
            strResult = "";
        }
        return strResult;
    }
    /// <summary>
    /// 去除字符串左侧的空字符和空格
    /// </summary>
    public static string MyLTrim(string sValue)
    {
        string strResult = "";
        string strTmp1 = "";
        int Cnt = 0;

        strTmp1 = sValue.Trim();
        if (strTmp1 != "")
        {
            // This mirrors MyRTrim from the front: "\0 ab" counts 2 and Right keeps "ab".
            for (int i = 0; i < strTmp1.Length; i++)
            {
                char chrTmp1;
                chrTmp1 = Char.Parse(strTmp1.Substring(i, 1));
                if ((chrTmp1 == 0x00) || (chrTmp1 == ' '))
                {
                }
                else
                {
                    break;
                }
                Cnt = Cnt + 1;
            }
            if (Cnt > 0)
            {
                // A string made only of NULs counts its full length, and Right with 0 then returns
                // "".
                strResult = Right(strTmp1, strTmp1.Length - Cnt);
            }
            else
            {
                strResult = strTmp1;
            }
        }
        else
        {
            strResult = "";
        }

        return strResult;
    }
    /// <summary>
    /// 去除字符串两侧的空字符和空格
    /// </summary>
    public static string MyTrim(string sValue)
    {
        // MyLTrim runs first; its inner Trim has already removed outer white space, and MyRTrim
        // then strips any trailing NULs and spaces.
        return MyString.MyRTrim(MyString.MyLTrim(sValue));
    }
    /// <summary>
    /// 对字符串指定方向添加字符
    /// </summary>
    /// <param name="direction">填充方向，小于0 左边，其他 右边</param>
    /// <param name="len">字符串长度</param>
    /// <param name="chr">填充字符</param>
    public static string FillString(string value, int direction, int len, string chr)
    {
		string result=value;
		// A value longer than len comes back unchanged rather than cut. A value exactly len long
		// skips the loop.
		if (value.Length <= len)
		{
			if (chr == "")
			{
                chr = " ";
			}
		    // Each pass adds one copy of chr and checks the length: FillString("7", -1, 3, "0")
		    // gives "07" and then "007". A chr of several characters can overshoot, and the cut
		    // keeps the value's side: padding "x" on the right to 4 with "ab" goes "xab", then
		    // "xabab", then "xaba".
		    for(int i=0;i<len - value.Length;i++)
			{
			    if (direction<0)
				{
					result = chr + result;
				}
				else
				{
					result = result + chr;
				}

				if (result.Length==len)
				{
					return result;
				}
				else
				{
				    if (result.Length>len)
					{
						return (direction<0) ? result.Substring(result.Length - len) : result.Substring(0, len);
					}
				}
			}
			// This line is reached only when value is already exactly len long and the loop never
			// ran, since every pass otherwise reaches or passes len in time.
			return result;
		}
		else
		{
			return value;
		}
    }
    /// <summary>
    /// 检查是否包含特殊字符
    /// </summary>
    public static  bool HaveNoSpecialChar(string data)
    {
		// Null and "" both give false, so true means a non-empty string with none of the listed
		// marks. Underscore, hyphen and period count as special; spaces and full-width punctuation
		// do not.
		if (data!=null)
		{
			if (data!="")
			{
                string[] mystring = {"!","@","#","$","%","^","&","*","(",")","_","-","+","=","\\","|",":",";","\"","'","<",">",",",".","?","/"};
                foreach (string encode in mystring)
                {
                    if (data.IndexOf(encode) >= 0)
                    {
                        return false;
                    }
                }
                return true;
            }
			else
			{
                return false;
            }
		}
		else
		{
            return false;
        }
    }
    /// <summary>
    /// 一个范围最多分解出的数字个数
    /// </summary>
    private const int MAX_RANGE_COUNT = 10000;
    /// <summary>
    /// 将条件分解成合法的数组 条件之间用";"进行分割数字和字符的条件可以指定为"-"
    /// </summary>
    public static ArrayList SplitNumberCondition(string numbercondition)
    {
        string NewNumberCondition = "";
        ArrayList NewNumberConditionList = new ArrayList();
        NewNumberCondition = numbercondition.Trim();
        if (NewNumberCondition != "")
        {
            // Each mark below becomes ';', so "1,3.5" splits into 1, 3 and 5: a decimal point is a
            // separator here.
            NewNumberCondition = NewNumberCondition.Replace(".", ";");
            NewNumberCondition = NewNumberCondition.Replace("。", ";");
            NewNumberCondition = NewNumberCondition.Replace("/", ";");
            NewNumberCondition = NewNumberCondition.Replace("\\", ";");
            NewNumberCondition = NewNumberCondition.Replace(",", ";");
            NewNumberCondition = NewNumberCondition.Replace("，", ";");
            NewNumberCondition = NewNumberCondition.Replace("|", ";");
            NewNumberCondition = NewNumberCondition.Replace("；", ";");
            NewNumberCondition = NewNumberCondition.Replace("'", ";");
            NewNumberCondition = NewNumberCondition.Replace("‘", ";");
            NewNumberCondition = NewNumberCondition.Replace("\"", ";");
            NewNumberCondition = NewNumberCondition.Replace("“", ";");
            NewNumberCondition = NewNumberCondition.Replace("”", ";");
            NewNumberCondition = NewNumberCondition.Replace("：", ";");
            NewNumberCondition = NewNumberCondition.Replace(":", ";");
            // Spaces are removed rather than turned into separators, so "1 2" reads as 12.
            NewNumberCondition = NewNumberCondition.Replace(" ", "");
            NewNumberCondition = NewNumberCondition.Replace(" ", "");

            // Underscore, the double full-width dash and "->" all become '-'. Because the split on
            // '-' below drops empty pieces, any repeated dashes left over still act as one.
            NewNumberCondition = NewNumberCondition.Replace("_", "-");
            NewNumberCondition = NewNumberCondition.Replace("——", "-");
            NewNumberCondition = NewNumberCondition.Replace("--", "-");
            NewNumberCondition = NewNumberCondition.Replace("---", "-");
            NewNumberCondition = NewNumberCondition.Replace("->", "-");

            // Empty entries are removed, so ";;1;;" yields only 1.
            string[] aryNewNumberConditionList = NewNumberCondition.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            string tempString;
            string[] subNewNumberConditionList;
            for (int i = 0; i < aryNewNumberConditionList.Length; i++)
            {
                // A plain run of digits is one value, and "0" is accepted. Duplicates are kept, so
                // "3;1-3" gives 3, 1, 2, 3.
                if (IsPositiveInteger(aryNewNumberConditionList[i]))
                {
                    NewNumberConditionList.Add(MyUtil.ParseToInteger(aryNewNumberConditionList[i]));
                }
                else
                {
                    // Anything else must be exactly two digit runs split by dashes. Other pieces
                    // are dropped without an error, including a negative number such as "-5",
                    // which splits into one part.
                    tempString = aryNewNumberConditionList[i];
                    subNewNumberConditionList = tempString.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                    if ((subNewNumberConditionList.Length == 2) && IsPositiveInteger(subNewNumberConditionList[0]) && IsPositiveInteger(subNewNumberConditionList[1]))
                    {
                        int nMaxValue;
                        int nMinValue;
                        // The ends are put in order, so "5-2" gives 2, 3, 4, 5 just like "2-5".
                        if (MyUtil.ParseToInteger(subNewNumberConditionList[0]) < MyUtil.ParseToInteger(subNewNumberConditionList[1]))
                        {
                            nMaxValue = MyUtil.ParseToInteger(subNewNumberConditionList[1]);
                            nMinValue = MyUtil.ParseToInteger(subNewNumberConditionList[0]);
                        }
                        else
                        {
                            nMaxValue = MyUtil.ParseToInteger(subNewNumberConditionList[0]);
                            nMinValue = MyUtil.ParseToInteger(subNewNumberConditionList[1]);
                        }

                        // a range gives at most MAX_RANGE_COUNT numbers, from its lower end
                        if (nMaxValue - nMinValue >= MAX_RANGE_COUNT)
                        {
                            // For example "1-20000" is cut to 1 through 10000.
                            nMaxValue = nMinValue + MAX_RANGE_COUNT - 1;
                        }
                        // j is a long so that j++ cannot wrap when nMaxValue is int.MaxValue; an
                        // int counter would never pass the bound and the loop would not end.
                        for (long j = nMinValue; j <= nMaxValue; j++)
                        {
                            NewNumberConditionList.Add((int)j);
                        }
                    }
                }
            }
        }
        return NewNumberConditionList;
    }
    /// <summary>
    /// 将条件分解成合法的数组 条件之间用";"进行分割
    /// </summary>
    public static ArrayList SplitStringCondition(string stringcondition)
    {
        string NewStringCondition = "";
        ArrayList NewStringConditionList = new ArrayList();
        NewStringCondition = stringcondition.Trim();
        if (NewStringCondition != "")
        {
            // This uses the same separators as SplitNumberCondition, but keeps spaces inside a
            // piece and does not touch dashes. Each piece is trimmed and kept as text, so "ab,
            // cd;ef" gives "ab", "cd" and "ef".
            NewStringCondition = NewStringCondition.Replace(".", ";");
            NewStringCondition = NewStringCondition.Replace("。", ";");
            NewStringCondition = NewStringCondition.Replace("/", ";");
            NewStringCondition = NewStringCondition.Replace("\\", ";");
            NewStringCondition = NewStringCondition.Replace(",", ";");
            NewStringCondition = NewStringCondition.Replace("，", ";");
            NewStringCondition = NewStringCondition.Replace("|", ";");
            NewStringCondition = NewStringCondition.Replace("；", ";");
            NewStringCondition = NewStringCondition.Replace("'", ";");
            NewStringCondition = NewStringCondition.Replace("‘", ";");
            NewStringCondition = NewStringCondition.Replace("\"", ";");
            NewStringCondition = NewStringCondition.Replace("“", ";");
            NewStringCondition = NewStringCondition.Replace("”", ";");
            NewStringCondition = NewStringCondition.Replace("：", ";");
            NewStringCondition = NewStringCondition.Replace(":", ";");

            string[] aryNewStringConditionList = NewStringCondition.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            string tempString;
            for (int i = 0; i < aryNewStringConditionList.Length; i++)
            {
                tempString = aryNewStringConditionList[i].Trim();
                if (tempString != "")
                {
                    NewStringConditionList.Add(tempString);
                }
            }
        }

        return NewStringConditionList;
    }

    /// <summary>
    /// 将路径名条件分解成合法的数组 条件之间用";"进行分割
    /// </summary>
    public static ArrayList SplitPathStringCondition(string stringcondition)
    {
        string NewStringCondition = "";
        ArrayList NewStringConditionList = new ArrayList();
        NewStringCondition = stringcondition.Trim();
        if (NewStringCondition != "")
        {
            // The path version leaves '.', '/', '\\', ':' and the ASCII double quote alone so that
            // paths and drive letters survive, and it maps the full-width colon to ':' rather than
            // ';'. For example "C:\a.wav,D:\b" gives two paths.
            NewStringCondition = NewStringCondition.Replace("。", ";");
            NewStringCondition = NewStringCondition.Replace(",", ";");
            NewStringCondition = NewStringCondition.Replace("，", ";");
            NewStringCondition = NewStringCondition.Replace("|", ";");
            NewStringCondition = NewStringCondition.Replace("；", ";");
            NewStringCondition = NewStringCondition.Replace("'", ";");
            NewStringCondition = NewStringCondition.Replace("‘", ";");
            NewStringCondition = NewStringCondition.Replace("“", ";");
            NewStringCondition = NewStringCondition.Replace("”", ";");
            NewStringCondition = NewStringCondition.Replace("：", ":");

            string[] aryNewStringConditionList = NewStringCondition.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            string tempString;
            for (int i = 0; i < aryNewStringConditionList.Length; i++)
            {
                tempString = aryNewStringConditionList[i].Trim();
                if (tempString != "")
                {
                    NewStringConditionList.Add(tempString);
                }
            }
        }

        return NewStringConditionList;
    }
    /// <summary>
    /// 将日期条件分解成合法的数组 条件之间用";"进行分割
    /// </summary>
    public static ArrayList SplitDateCondition(string datecondition)
    {
        string NewDateCondition = "";
        ArrayList NewDateConditionList = new ArrayList();
        NewDateCondition = datecondition.Trim();
        if (NewDateCondition != "")
        {
            // Date pieces keep '/', '-', ':' and inner spaces. The full-width colon becomes ':',
            // and underscore or the double full-width dash becomes '-', so time parts and date
            // separators survive while '.' and the list marks split pieces.
            NewDateCondition = NewDateCondition.Replace(".", ";");
            NewDateCondition = NewDateCondition.Replace("。", ";");
            NewDateCondition = NewDateCondition.Replace(",", ";");
            NewDateCondition = NewDateCondition.Replace("，", ";");
            NewDateCondition = NewDateCondition.Replace("|", ";");
            NewDateCondition = NewDateCondition.Replace("；", ";");
            NewDateCondition = NewDateCondition.Replace("'", ";");
            NewDateCondition = NewDateCondition.Replace("‘", ";");
            NewDateCondition = NewDateCondition.Replace("\"", ";");
            NewDateCondition = NewDateCondition.Replace("“", ";");
            NewDateCondition = NewDateCondition.Replace("”", ";");
            NewDateCondition = NewDateCondition.Replace("：", ":");
            NewDateCondition = NewDateCondition.Replace("_", "-");
            NewDateCondition = NewDateCondition.Replace("——", "-");

            string[] aryNewDateConditionList = NewDateCondition.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            string tempString;
            for (int i = 0; i < aryNewDateConditionList.Length; i++)
            {
                tempString = aryNewDateConditionList[i].Trim();
                if (tempString != "")
                {
                    // A piece is kept as its original text only when IsDateTime parses it; the
                    // parsed value is not stored, and pieces that fail are dropped silently.
                    if (IsDateTime(tempString))
                    {
                        NewDateConditionList.Add(tempString);
                    }
                }
            }
        }
        return NewDateConditionList;
    }

    /// <summary>
    /// 判断字符串是否数字[0-9][.]
    /// </summary>
    /// <param name="str">需要判断的字符串</param>
    /// <returns>bool</returns>
    public static bool IsNumeric(string str)
    {
        // The pattern is an optional leading minus, digits, an optional point, then optional
        // digits: "12." and "-3.5" match, while ".5" and "+1" do not. In .NET, \d also matches
        // non-ASCII Unicode digits.
        return System.Text.RegularExpressions.Regex.IsMatch(str, @"^[-]?\d+[.]?\d*$");
    }
    /// <summary>
    /// 判断字符串是否全是正整数 [0-9]
    /// </summary>
    /// <param name="str">需要判断的字符串</param>
    /// <returns>bool</returns>
    public static bool IsPositiveInteger(string str)
    {
        // Zero counts: "0" and "007" both match, but any sign or space fails.
        return Regex.IsMatch(str, @"^\d+$");
    }
    /// <summary>
    /// 判断字符串是否整数
    /// </summary>
    /// <param name="str">需要判断的字符串</param>
    /// <returns>bool</returns>
    public static bool IsInteger(string str)
    {
        // This is like IsPositiveInteger but allows one leading minus, so "-0" matches.
        return Regex.IsMatch(str, @"^-?\d+$");
    }

    /// <summary>
    /// 判断字符串是否日期
    /// </summary>
    /// <param name="str">需要判断的字符串</param>
    /// <returns>bool</returns>
    public static bool IsDateTime(string str)
    {
        try
        {
            // DateTime.Parse follows the current culture, so the same text can pass on one server
            // and fail on another. A null input throws inside the try and gives false.
            System.DateTime.Parse(str);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
