<%@ Page Language="C#" Inherits="ErrPage" ValidateRequest="false" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Error</title>
</head>
<body>
    <form id="form1" runat="server">
        <p><asp:Label ID="lblError" runat="server" SkinID="Lab_Error" Text="An error occurred:" /></p>
        <p><asp:Label ID="lblShowMessage" runat="server" ForeColor="Red" /></p>
        <asp:Button ID="btnReturn" runat="server" SkinID="Btn_Return" Text="Return" OnClick="btnReturn_Click" />
    </form>
</body>
</html>
