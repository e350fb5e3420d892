<%@ Page Language="C#" Inherits="ServerManager" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Server manager</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:GridView ID="grdServerList" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="10"
            OnRowEditing="grdServerList_RowEditing" OnRowCancelingEdit="grdServerList_RowCancelingEdit"
            OnRowUpdating="grdServerList_RowUpdating" OnRowDeleting="grdServerList_RowDeleting"
            OnSelectedIndexChanged="grdServerList_SelectedIndexChanged" OnRowDataBound="grdServerList_RowDataBound"
            OnRowCommand="grdServerList_RowCommand" OnPageIndexChanging="grdServerList_PageIndexChanging">
            <Columns>
                <asp:BoundField DataField="WebName" HeaderText="WebName" />
                <asp:BoundField DataField="WebAddress" HeaderText="WebAddress" />
                <asp:BoundField DataField="Note" HeaderText="Note" />
                <asp:CommandField ShowEditButton="true" />
                <asp:CommandField ShowDeleteButton="true" />
                <asp:ButtonField CommandName="OpenWebSite" Text="Open" />
            </Columns>
        </asp:GridView>
        <table>
            <tr>
                <td><asp:Label ID="lblWebName" runat="server" SkinID="Lab_WebName" Text="Site name" /></td>
                <td><asp:TextBox ID="txtWebName" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="lblWebAddress" runat="server" SkinID="Lab_WebAddress" Text="Address" /></td>
                <td><asp:TextBox ID="txtWebAddress" runat="server" Columns="40" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="lblNote" runat="server" SkinID="Lab_Note" Text="Note" /></td>
                <td><asp:TextBox ID="txtNote" runat="server" Columns="40" /></td>
            </tr>
        </table>
        <asp:Button ID="btnAddNewWebSite" runat="server" SkinID="Btn_AddSite" Text="Add site" OnClick="btnAddNewWebSite_Click" />
        <asp:Button ID="btnCloseWindow" runat="server" SkinID="Btn_Close" Text="Close" OnClick="btnCloseWindow_Click" />
        <p><asp:Label ID="lblShowMessage" runat="server" /></p>
        <table>
            <tr>
                <td><asp:Label ID="lblLocalSiteName" runat="server" SkinID="Lab_LocalSiteName" Text="Local site name" /></td>
                <td><asp:TextBox ID="txtLocalSiteName" runat="server" /></td>
                <td><asp:Button ID="btnSave" runat="server" SkinID="Btn_Save" Text="Save" OnClick="btnSave_Click" /></td>
            </tr>
            <tr>
                <td colspan="3"><asp:CheckBox ID="chkUseSQLServer" runat="server" SkinID="Chk_UseSQLServer" Text="Use SQL Server database" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="lblSQLServerAddress" runat="server" SkinID="Lab_SQLServerAddress" Text="SQL Server address" /></td>
                <td><asp:TextBox ID="txtSQLServerAddress" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="lblSQLServerDatabaseName" runat="server" SkinID="Lab_SQLServerDatabaseName" Text="Database name" /></td>
                <td><asp:TextBox ID="txtSQLServerDatabaseName" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="lblSQLServerUserName" runat="server" SkinID="Lab_SQLServerUserName" Text="SQL Server user" /></td>
                <td><asp:TextBox ID="txtSQLServerUserName" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="lblSQLServerPassword" runat="server" SkinID="Lab_SQLServerPassword" Text="SQL Server password" /></td>
                <td><asp:TextBox ID="txtSQLServerPassword" runat="server" /></td>
                <td><asp:Button ID="btnSaveSQLServerSettings" runat="server" SkinID="Btn_Save" Text="Save" OnClick="btnSaveSQLServerSettings_Click" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label1" runat="server" SkinID="Lab_BackupDirectory" Text="Backup folder" /></td>
                <td><asp:TextBox ID="txtBackupDirectory" runat="server" Columns="40" /></td>
                <td><asp:Button ID="btnSaveBackupDir" runat="server" SkinID="Btn_Save" Text="Save" OnClick="btnSaveBackupDir_Click" /></td>
            </tr>
        </table>
    </form>
</body>
</html>
