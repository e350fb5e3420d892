/*
 * Lets a user change a password through a form with name, current password, new password and
 * repeat fields, each paired with a message label. btnUpdate_Click clears the labels and runs
 * CheckUserInput. Only when that passes does it call Security.ChangePassword, treating a return of
 * 0 as success. InitControls empties every field and label, and it is shared by the first load,
 * the reset button and a successful change.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
/// <summary>
/// 提供用户修改密码
/// </summary>
public class UpdatePassword : System.Web.UI.Page
{
    protected Label lblUserName;
    protected TextBox txtUserName;
    protected Label lblMsg1;
    protected Label lblPassword;
    protected TextBox txtPassword;
    protected Label lblMsg2;
    protected Label lblNewPassword;
    protected TextBox txtNewPassword;
    protected Label lblMsg3;
    protected Label lblRepeatNewPassword;
    protected TextBox txtRepeatNewPassword;
    protected Label lblMsg4;
    protected Button btnUpdate;
    protected Button btnReset;
    protected Button btnCloseWindow;
    protected HtmlForm form1;

    /// <summary>
    /// 初始化显示的内容
    /// </summary>
    private void InitControls()
    {
        txtPassword.Text = "";
        txtUserName.Text = "";
        txtNewPassword.Text = "";
        txtRepeatNewPassword.Text = "";

        lblMsg1.Text = "";
        lblMsg2.Text = "";
        lblMsg3.Text = "";
        lblMsg4.Text = "";
    }    
    /// <summary>
    /// 检查用户输入是否合法
    /// </summary>
    /// <returns></returns>
    private bool CheckUserInput()
    {
        // All four inputs are trimmed, so whitespace-only input counts as empty and surrounding
        // spaces never become part of a password; btnUpdate_Click trims the same way, so the
        // checked and submitted values match.
        string strUser = txtUserName.Text.Trim();
        string strPassWord = txtPassword.Text.Trim();
        string strNewPassword = txtNewPassword.Text.Trim();
        string strRepeatNewPassword = txtRepeatNewPassword.Text.Trim();

        try 
        { 
            // Checks run in a fixed order and stop at the first failure, writing one message to
            // the label beside that field; for example, an empty name together with a wrong
            // password shows only lblMsg1.
            if (strUser != "")
            { 
                if (strPassWord != "")
                {
                    // The current password is verified here through Security.GetUserSecurity, and
                    // ChangePassword later receives it again.
                    if (Security.GetUserSecurity(strUser, strPassWord).OK) 
                    {
                        if (strNewPassword != "")
                        {
                            // Both values are compared after trimming, so "abc" and "abc " count
                            // as equal.
                            if (strNewPassword == strRepeatNewPassword) 
                            {
                                return true; 
                            }
                            else 
                            { 
                                lblMsg4.Text = "* " + Language.SetStringLanguage("Msg_RepeatPasWrong"); 
                                return false;
                            }
                        }
                        else 
                        { 
                            lblMsg3.Text = "* " + Language.SetStringLanguage("Msg_NewPasCantEmpty"); 
                            return false;
                        }
                    }
                    else 
                    { 
                        lblMsg2.Text = "* " + Language.SetStringLanguage("Msg_WrongNameOrPas"); 
                        return false;
                    }
                }
                else 
                { 
                    lblMsg2.Text = "* " + Language.SetStringLanguage("Msg_InputPas"); 
                    return false;
                }
            }
            else 
            { 
                lblMsg1.Text = "* " + Language.SetStringLanguage("Msg_InputUserName"); 
                return false;
            }
        }
        catch (MyException ex) { throw new MyException ("Err_CheckInput", ex); }
    }   
 
    protected void Page_Load(object sender, EventArgs e)
    {
        // Fields are cleared and the interface language applied only on the first request, so
        // postbacks keep the typed values; the title is set on every request.
        if (!Page.IsPostBack)
        {
            InitControls();
            Language.SetInterfaceLanguage(Page);
        }
        Page.Title = Language.SetStringLanguage("Title_ChangePassword");
    }
    protected void btnReset_Click(object sender, EventArgs e)
    {
        InitControls();
    }
    protected void btnUpdate_Click(object sender, EventArgs e)
    {
        // Messages from an earlier attempt are cleared first; otherwise a corrected field would
        // still show its old error.
        lblMsg1.Text = "";
        lblMsg2.Text = "";
        lblMsg3.Text = "";
        lblMsg4.Text = "";

        string strUser = txtUserName.Text.Trim();
        string strPassWord = txtPassword.Text.Trim();
        string strNewPassword = txtNewPassword.Text.Trim();
        try
        {
            if (CheckUserInput())
            {
                // Any non-zero result is reported as failure, and the form keeps its values for
                // another try.
                if (Security.ChangePassword(strUser, strPassWord, strNewPassword) == 0)
                {
                    MyServer.Msgbox(Page, Language.SetStringLanguage("Msg_Success"));
                    InitControls();
                }
                else
                {
                    MyServer.Msgbox(Page, Language.SetStringLanguage("Msg_Failed"));
                } 
            } 
        }
        catch (MyException ex) { Debug.ShowError(ex); }
    }
    protected void btnCloseWindow_Click(object sender, EventArgs e)
    {
        MyServer.CloseWindow();
    }
}
