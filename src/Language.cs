/*
 * Translates page text by looking up ids in language packs held in application state and picking
 * the column that matches the visitor's language. There are two packs, each a Hashtable of
 * LanguageText keyed by LanguageID. The main pack comes from Language.lan and fills the English,
 * simplified and traditional Chinese texts. The user pack comes from USER.lan and fills only the
 * custom text. SetInterfaceLanguage and SetStringLanguage reload any empty pack, decide the
 * language from the session or, in auto mode, from the browser header, and translate only when the
 * chosen pack has entries. Controls are walked recursively, and each control's SkinID is its
 * lookup key.
 */
using System;
using System.Data;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI;
using System.Web.Security;
using System.Collections;
using System.Web;
using System.Web.Caching;
using System.IO;

/// <summary>
/// 语言管理类
/// </summary>
public class Language
{

    /// <summary>
    /// 语言包的路径
    /// </summary>
    static string sLanguagePath = "";

    /// <summary>
    /// 语言包结构
    /// </summary>
    private struct LanguageText
    {
        public string ENG;//英语
        public string CHS;//简体中文
        public string CHT;//繁体中文
        public string USR;//用户自定义

        /// <summary>
        /// Sets all four texts to empty strings rather than the null a struct field would otherwise
        /// hold.
        /// </summary>
        public LanguageText(int x)
        {
            this.ENG = "";
            this.CHS = "";
            this.CHT = "";
            this.USR = "";
        }
    }

    /// <summary>
    /// 取得语言包
    /// </summary>
    /// <returns></returns>
    private static Hashtable GetlanguagePack()
    {
        // The table lives in application state, so every session shares it. If the entry is
        // missing or is not a Hashtable, an empty table is returned, which callers treat as "not
        // loaded" and reload.
        if (HttpContext.Current.Application["langpack"] != null)
        {
            Hashtable ht;
            try
            {
                ht = (Hashtable)HttpContext.Current.Application["langpack"];
            }
            catch (Exception ex)
            {
                Debug.Errdeal(ex);
                Log.SaveLog("Load language from application error");
                ht = new Hashtable();
            }
            return ht;
        }
        else
        {
            return new Hashtable();
        }
    }

    /// <summary>
    /// 取得用户语言包
    /// </summary>
    /// <returns></returns>
    private static Hashtable GetUserLanguagePack()
    {
        // Same as GetlanguagePack, but for the user pack. An empty result makes callers call
        // LoadUserLanguage.
        if (HttpContext.Current.Application["userlangpack"] != null)
        {
            Hashtable ht;
            try
            {
                ht = (Hashtable)HttpContext.Current.Application["userlangpack"];
            }
            catch (Exception ex)
            {
                Debug.Errdeal(ex);
                Log.SaveLog("Load user language from application error");
                ht = new Hashtable();
            }
            return ht;
        }
        else
        {
            return new Hashtable();
        }
    }

    /// <summary>
    /// 加载语言文件
    /// </summary>
    private static void LoadLanguage()
    {
        // The path is resolved from the application root only while the static field is still
        // empty; later loads reuse the stored value.
        if (sLanguagePath == "")
        {
            sLanguagePath = MyServer.GetPath("~/") + "Language.lan";
        }
        // Replaces the shared table on every call. GetLanguageMap returns an empty table when the
        // file is missing or cannot be read, and that case is logged below.
        HttpContext.Current.Application["langpack"] = GetLanguageMap(
            sLanguagePath);

        if (GetlanguagePack().Count <= 0)
        {
            Log.SaveLog("Current language pack is empty.");
        }
    }

    /// <summary>
    /// 加载用户语言文件
    /// </summary>
    private static void LoadUserLanguage()
    {
        if (sLanguagePath == "")
        {
            sLanguagePath = MyServer.GetPath("~/") + "USER.lan";
        }
        // GetUserLanguageMap builds its own path to USER.lan, so the table stored here does not
        // depend on the branch above.
        HttpContext.Current.Application["userlangpack"] = GetUserLanguageMap();

        if (GetUserLanguagePack().Count <= 0)
        {
            Log.SaveLog("Current user language pack is empty.");
        }
    }

    /// <summary>
    /// 取得语言类型
    /// </summary>
    /// <param name="systemlanguage"></param>
    /// <returns></returns>
    public static string GetMyLanuageType(string systemlanguage)
    {
        string syslan = "";
        // Accept-Language may list several tags, e.g. "zh-CN,zh;q=0.9,en;q=0.8"; only "zh-CN" is
        // kept. A null argument throws here.
        if (systemlanguage.Contains(","))
        {
            //取第一语言类型
            syslan = systemlanguage.Split(',')[0].Trim();
        }
        else
        {
            syslan = systemlanguage;
        }

        // Matching ignores case, so "zh-CN" becomes "zh-cn" and gives LANGUAGE_CHS. Any other tag,
        // such as "fr-FR" or a bare "zh", falls through to English.
        switch (syslan.ToLower())
        {
            case "zh-cn":
                Log.SaveLog("web language type = [LANGUAGE_CHS]");
                return SysConfig.LANGUAGE_CHS;
            case "zh-tw":
                Log.SaveLog("web language type = [LANGUAGE_CHT]");
                return SysConfig.LANGUAGE_CHT;
            case "en-us":
                Log.SaveLog("web language type = [LANGUAGE_ENG]");
                return SysConfig.LANGUAGE_ENG;
        }

        Log.SaveLog("web language type = [LANGUAGE_ENG]");
        return SysConfig.LANGUAGE_ENG;
    }

    /// <summary>
    /// 决定采用何种语言
    /// </summary>
    /// <returns></returns>
    private static string DecideInterfaceLanguage()
    {
        // Any session value other than the auto setting (compared after trimming and upper-casing)
        // is returned unchanged. TransferString must therefore find it exactly among the SysConfig
        // language constants; otherwise it falls to its English default. The browser header is
        // read only in auto mode.
        string ret = MyUtil.NoNullString(HttpContext.Current.Session["language"]);

        if (ret.Trim().ToUpper() != SysConfig.LANGUAGE_AUTO)
        {
            return ret;
        }

        return GetMyLanuageType(MyServer.GetLocalLanguage());
    }

    /// <summary>
    /// 设置接口语言
    /// </summary>
    /// <param name="page"></param>
    public static void SetInterfaceLanguage(System.Web.UI.Page page)
    {
        // A null page is ignored.
        if (page != null)
        {
            Hashtable hash = GetlanguagePack();

            //如果语言包不存在
            if (hash == null || hash.Count <= 0)
            {
                LoadLanguage();
            }

            Hashtable ht = GetUserLanguagePack();
            //如果用户语言包不存在
            if (ht == null || ht.Count <= 0)
            {
                LoadUserLanguage();
            }

            string lan = DecideInterfaceLanguage();
            int i = 0;

            // The count of the pack that TransferString will use decides whether any control is
            // touched. With an empty pack the page keeps the text it was designed with.
            if (lan.Equals(SysConfig.LANGUAGE_USER))
            {
                //选中用户语言包
                i = GetUserLanguagePack().Count;
            }
            else
            {
                i = GetlanguagePack().Count;

            }

            if (i > 0)
            {
                // Only the page's direct children are passed in; SetControlsText recurses from
                // there.
                for (int ii = 0; ii < page.Controls.Count; ii++)
                {
                    SetControlsText(page.Controls[ii]);
                }
            }
        }
    }

    /// <summary>
    /// 转换字符串
    /// </summary>
    /// <param name="id"></param>
    public static string SetStringLanguage(string id)
    {
        // Uses the same load-and-choose steps as SetInterfaceLanguage. It returns "" for a null id
        // or an empty chosen pack. Otherwise TransferString's result is returned, which falls back
        // to the English text and then to the id itself.
        if (id != null)
        {
            Hashtable hash = GetlanguagePack();

            //如果语言包不存在
            if (hash == null || hash.Count <= 0)
            {
                LoadLanguage();
            }
            Hashtable ht = GetUserLanguagePack();

            //如果用户定义语言包不存在
            if (ht == null || ht.Count <= 0)
            {
                LoadUserLanguage();
            }

            string lan = DecideInterfaceLanguage();
            int i = 0;
            if (lan.Equals(SysConfig.LANGUAGE_USER))
            {
                i = GetUserLanguagePack().Count;
            }
            else
            {
                i = GetlanguagePack().Count;
            }

            if (i > 0)
            {
                return TransferString(id);
            }

            return "";
        }

        return "";
    }

    /// <summary>
    /// 将控件文本转换为适当语言
    /// </summary>
    /// <param name="ct"></param>
    private static void SetControlsText(System.Web.UI.Control ct)
    {
        // For a container, each child index recurses into that child and also sets the container's
        // own text. A control without children is translated directly in the else branch.
        if (ct.Controls.Count > 0)
        {
            for (int i = 0; i < ct.Controls.Count; i++)
            {
                // A Page passed in here is not walked.
                if (!(ct is System.Web.UI.Page))
                {
                    // Each column header is looked up by its current HeaderText, and both the
                    // rendered header cell, when the grid is bound and has one, and the column
                    // definition are updated. Controls inside the grid are not walked.
                    if (ct is GridView)
                    {
                        for (int j = 0; j < ((GridView)ct).Columns.Count; j++)
                        {
                            string txt = TransferString(((GridView)ct).Columns[j].HeaderText);
                            // An empty result comes only from an empty header. An unknown header
                            // comes back as itself, so it is rewritten with the same text.
                            if (txt != "")
                            {
                                if (((GridView)ct).HeaderRow != null)
                                    ((GridView)ct).HeaderRow.Cells[j].Text = txt;
                                ((GridView)ct).Columns[j].HeaderText = txt;
                            }
                        }
                        // When MyVersion.VERSION matches this literal, the third column header
                        // is set to a fixed English label; this needs at least three columns.
                        if (MyVersion.VERSION.ToUpper().Equals("1.00A49S1"))
                        {
                            if (((GridView)ct).HeaderRow != null)
                                ((GridView)ct).HeaderRow.Cells[2].Text = "Line Number";
                            ((GridView)ct).Columns[2].HeaderText = "Line Number";
                        }
                    }
                    else if (!(ct is ToolZone))
                    {
                        // ToolZone containers and everything inside them keep their text.
                        SetControlsText(ct.Controls[i]);
                        SetOneControlText(ct);
                    }
                }
            }
        }
        else
        {
            SetOneControlText(ct);
        }
    }

    /// <summary>
    /// 转换单个控件的信息
    /// </summary>
    /// <param name="ct"></param>
    private static void SetOneControlText(System.Web.UI.Control ct)
    {
        if (ct != null)
        {
            // SkinID serves as the lookup key; a control with no SkinID gets "" and is left
            // unchanged. RadioButton derives from CheckBox, so radio buttons take the CheckBox
            // branch, with the same effect. A Page gets its Title set instead of Text.
            string txt = TransferString(ct.SkinID);

            if (txt != "")
            {
                if (ct is Button)
                {
                    ((Button)ct).Text = txt;
                }
                else if (ct is CheckBox)
                {
                    ((CheckBox)ct).Text = txt;
                }
                else if (ct is Label)
                {
                    ((Label)ct).Text = txt;
                }
                else if (ct is RadioButton)
                {
                    ((RadioButton)ct).Text = txt;
                }
                else if (ct is HyperLink)
                {
                    ((HyperLink)ct).Text = txt;
                }
                else if (ct is LinkButton)
                {
                    ((LinkButton)ct).Text = txt;
                }
                else if (ct is Page)
                {
                    ((Page)ct).Title = txt;
                }
            }
        }
    }

    /// <summary>
    /// 将ID转换为字符串
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    private static string TransferString(string id)
    {
        // Results: a null or empty id gives "". An id absent from the pack gives the id back. An
        // entry whose chosen text is empty falls back to its English text, then to the id.
        // Example: in user mode an entry with USR "" returns the id, because user-pack entries
        // always have ENG "".
        if (id != null && id != "")
        {
            string lan = DecideInterfaceLanguage();
            Hashtable hash;
            if (lan.Equals(SysConfig.LANGUAGE_USER))
            {
                hash = GetUserLanguagePack();
            }
            else
            {
                hash = GetlanguagePack();
            }

            // The key must be the exact LanguageID string, since Hashtable keys compare by case.
            if (hash.Contains(id))
            {
                if (hash[id] != null)
                {
                    LanguageText txt;
                    try
                    {
                        // Unboxes the stored struct; a failed cast is logged and the id is
                        // returned.
                        txt = (LanguageText)hash[id];
                        string ret;
                        // Case labels require the SysConfig language values to be constants. An
                        // unmatched value uses the English text.
                        switch (lan)
                        {
                            case SysConfig.LANGUAGE_CHS:
                                ret = MyUtil.NoNullString(txt.CHS);
                                break;
                            case SysConfig.LANGUAGE_CHT:
                                ret = MyUtil.NoNullString(txt.CHT);
                                break;
                            case SysConfig.LANGUAGE_ENG:
                                ret = MyUtil.NoNullString(txt.ENG);
                                break;
                            case SysConfig.LANGUAGE_USER:
                                ret = MyUtil.NoNullString(txt.USR);
                                break;
                            default:
                                ret = MyUtil.NoNullString(txt.ENG);
                                break;

                        }

                        // English text serves as the fallback for every language whose own text is
                        // empty.
                        string retenglish = MyUtil.NoNullString(txt.ENG);
                        if (ret != "")
                        {
                            return ret;
                        }
                        else if (retenglish != "")
                        {
                            return retenglish;
                        }
                        else
                        {
                            return id;
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.Errdeal(ex);
                        return id;
                    }
                }
                return id;
            }

            return id;
        }

        return "";
    }

    /// <summary>
    /// 从用户语言包中取得用户译文
    /// </summary>
    /// <returns></returns>
    private static Hashtable GetUserLanguageMap()
    {
        Hashtable htmap = new Hashtable();
        string path = MyServer.GetPath("~/") + "USER.lan";

        if (File.Exists(path))
        {
            try
            {
                // Each row of the Language table is one entry keyed by LanguageID. Only the USR
                // column is read, so the other three texts stay empty.
                string sql = "select * from [Language]";
                DataView dv = MsAccess.ExecuteQueryForDataView(MsAccess.ConnectDatabase(path, ""), sql);
                if (dv != null && dv.Count > 0)
                {
                    for (int i = 0; i < dv.Count; i++)
                    {
                        string id = MyUtil.NoNullString(dv.Table.Rows[i]["LanguageID"]);
                        LanguageText lt;
                        lt.CHS = "";
                        lt.CHT = "";
                        lt.ENG = "";
                        lt.USR = MyUtil.NoNullString(dv.Table.Rows[i]["USR"]);
                        // Hashtable.Add throws ArgumentException on a duplicate LanguageID. Only
                        // MyException is caught here, so that exception leaves the method.
                        htmap.Add(id, lt);
                    }
                }

            }
            catch (MyException me)
            {
                // The error is logged, and the rows added before it are still returned.
                Console.WriteLine(me.Message);
                Log.SaveLog("Can not get user language data");
            }
        }
        else
        {
            Log.SaveLog("Can not find user language packet");
        }

        return htmap;
    }

    /// <summary>
    /// 从语言包中取译文
    /// </summary>
    /// <param name="langpath"></param>
    /// <returns></returns>
    private static Hashtable GetLanguageMap(string langpath)
    {
        Hashtable htmap = new Hashtable();
        if (File.Exists(langpath))
        {
            try
            {
                string sql = "select * from [Language]";
                DataView dv = MsAccess.ExecuteQueryForDataView(MsAccess.ConnectDatabase(langpath, ""), sql);
                string lan = DecideInterfaceLanguage();
                if (dv != null && dv.Count > 0)
                {
                    for (int i = 0; i < dv.Count; i++)
                    {
                        // Each row fills the three fixed-language texts; USR stays empty because
                        // custom text comes only from the user pack.
                        string id = MyUtil.NoNullString(dv.Table.Rows[i]["LanguageID"]);
                        LanguageText lt;
                        lt.CHS = MyUtil.NoNullString(dv.Table.Rows[i]["CHS"]);
                        lt.CHT = MyUtil.NoNullString(dv.Table.Rows[i]["CHT"]);
                        lt.ENG = MyUtil.NoNullString(dv.Table.Rows[i]["ENG"]);
                        lt.USR = "";
                        // A duplicate LanguageID makes Add throw ArgumentException, which is not
                        // caught here.
                        htmap.Add(id, lt);
                    }
                }

            }
            catch (MyException me)
            {
                Console.WriteLine(me.Message);
                // The error is logged, and whatever rows were added before it form the pack.
                Log.SaveLog("Can not get language data");
            }
        }
        else
        {
            Log.SaveLog("Can not find language packet");
        }

        return htmap;
    }
}
