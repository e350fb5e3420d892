<%@ Page Language="C#" Inherits="UpdatePassword" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Change password</title>
</head>
<body>
    <form id="form1" runat="server">
        <table>
            <tr>
                <td><asp:Label ID="lblUserName" runat="server" SkinID="Lab_UserName" Text="User name" /></td>
                <td><asp:TextBox ID="txtUserName" runat="server" /></td>
                <td><asp:Label ID="lblMsg1" runat="server" ForeColor="Red" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="lblPassword" runat="server" SkinID="Lab_Password" Text="Password" /></td>
                <td><asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></td>
                <td><asp:Label ID="lblMsg2" runat="server" ForeColor="Red" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="lblNewPassword" runat="server" SkinID="Lab_NewPassword" Text="New password" /></td>
                <td><asp:TextBox ID="txtNewPassword" runat="server" TextMode="Password" /></td>
                <td><asp:Label ID="lblMsg3" runat="server" ForeColor="Red" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="lblRepeatNewPassword" runat="server" SkinID="Lab_RepeatNewPassword" Text="Repeat new password" /></td>
                <td><asp:TextBox ID="txtRepeatNewPassword" runat="server" TextMode="Password" /></td>
                <td><asp:Label ID="lblMsg4" runat="server" ForeColor="Red" /></td>
            </tr>
        </table>
        <asp:Button ID="btnUpdate" runat="server" SkinID="Btn_Update" Text="Change" OnClick="btnUpdate_Click" />
        <asp:Button ID="btnReset" runat="server" SkinID="Btn_Reset" Text="Reset" OnClick="btnReset_Click" />
        <asp:Button ID="btnCloseWindow" runat="server" SkinID="Btn_Close" Text="Close" OnClick="btnCloseWindow_Click" />
    </form>
</body>
</html>
