<%@ Page Language="C#" Inherits="PlayLogManager" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Play log</title>
</head>
<body>
    <form id="form1" runat="server">
        <p>
            <asp:Label ID="Label1" runat="server" SkinID="Lab_UserName" Text="User name" />
            <asp:TextBox ID="txtUsername" runat="server" />
        </p>
        <p>
            <asp:Label ID="Label2" runat="server" SkinID="Lab_StartTime" Text="From" />
            <asp:DropDownList ID="ddlOperationStartYear" runat="server" />-<asp:DropDownList ID="ddlOperationStartMonth" runat="server" />-<asp:DropDownList ID="ddlOperationStartDay" runat="server" />
            <asp:Label ID="Label4" runat="server" Text=" " />
            <asp:DropDownList ID="ddlOperationStartHour" runat="server" />:<asp:DropDownList ID="ddlOperationStartMin" runat="server" />:<asp:DropDownList ID="ddlOperationStartSec" runat="server" />
            <asp:Label ID="Label3" runat="server" SkinID="Lab_EndTime" Text="to" />
            <asp:DropDownList ID="ddlOperationEndYear" runat="server" />-<asp:DropDownList ID="ddlOperationEndMonth" runat="server" />-<asp:DropDownList ID="ddlOperationEndDay" runat="server" />
            <asp:Label ID="Label5" runat="server" Text=" " />
            <asp:DropDownList ID="ddlOperationEndHour" runat="server" />:<asp:DropDownList ID="ddlOperationEndMin" runat="server" />:<asp:DropDownList ID="ddlOperationEndSec" runat="server" />
        </p>
        <p>
            <asp:Button ID="btnShowResult" runat="server" SkinID="Btn_Search" Text="Search" OnClick="btnShowResult_Click" />
            <asp:Button ID="btnRefresh" runat="server" SkinID="Btn_ShowAll" Text="All" OnClick="btnRefresh_Click" />
            <asp:Label ID="lblShowMessage" runat="server" />
        </p>
        <asp:GridView ID="grdPlaylogList" runat="server" AutoGenerateColumns="false">
            <Columns>
                <asp:BoundField DataField="pl_time" HeaderText="PlayTime" DataFormatString="{0:yyyy-MM-dd HH:mm:ss}" />
                <asp:BoundField DataField="username" HeaderText="UserName" />
                <asp:BoundField DataField="channelid" HeaderText="Channel" />
                <asp:BoundField DataField="telnumber" HeaderText="ChannelNumber" />
                <asp:BoundField DataField="dtmf" HeaderText="DialNumber" />
                <asp:BoundField DataField="dept" HeaderText="Department" />
                <asp:BoundField DataField="rcdtime" HeaderText="Time" DataFormatString="{0:yyyy-MM-dd HH:mm:ss}" />
                <asp:BoundField DataField="callerid" HeaderText="CallerID" />
                <asp:BoundField DataField="calltype" HeaderText="CallType" />
                <asp:BoundField DataField="duration" HeaderText="Duration" />
                <asp:BoundField DataField="filepath" HeaderText="FilePath" />
            </Columns>
        </asp:GridView>
    </form>
</body>
</html>
