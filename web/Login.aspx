<%@ Page Language="C#" Inherits="MyLogin" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Login</title>
</head>
<body>
    <form id="form1" runat="server">
        <h2><asp:Label ID="lblSystemName" runat="server" SkinID="Lab_SystemName" Text="Call Recording System" /></h2>
        <table>
            <tr>
                <td><asp:Label ID="lblLanguage" runat="server" SkinID="Lab_Language" Text="Language" /></td>
                <td><asp:DropDownList ID="ddlLanguage" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlLanguage_SelectedIndexChanged" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="lblSite" runat="server" SkinID="Lab_Site" Text="Site" /></td>
                <td><asp:DropDownList ID="ddlServerList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlServerList_SelectedIndexChanged" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="lblUserName" runat="server" SkinID="Lab_UserName" Text="User name" /></td>
                <td><asp:TextBox ID="txtUserName" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="lblPassword" runat="server" SkinID="Lab_Password" Text="Password" /></td>
                <td><asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></td>
            </tr>
            <tr>
                <td></td>
                <td><asp:CheckBox ID="chkUseSQLServer" runat="server" SkinID="Chk_UseSQLServer" Text="Use SQL Server database" /></td>
            </tr>
            <tr>
                <td></td>
                <td><asp:Button ID="btnLogin" runat="server" SkinID="Btn_Login" Text="Login" OnClick="btnLogin_Click" /></td>
            </tr>
        </table>
        <p><asp:Label ID="lblMessage" runat="server" /></p>
    </form>
</body>
</html>
