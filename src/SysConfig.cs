/*
 * Fixed settings of the site: the language codes stored in Session["language"], the output
 * character set and language ids used by the helpers.
 */
public class SysConfig
{
    public const string LANGUAGE_ENG = "ENG";
    public const string LANGUAGE_CHS = "CHS";
    public const string LANGUAGE_CHT = "CHT";
    public const string LANGUAGE_USER = "USER";
    public const string LANGUAGE_AUTO = "AUTO";

    public const string WebOutputCharSet = "utf-8";

    public const string LAB_ERR_DOWNLOAD = "Err_Download";
}
