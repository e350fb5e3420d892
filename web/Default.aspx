<%@ Page Language="C#" Inherits="_Default" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Records</title>
</head>
<body>
    <form id="form1" runat="server">
        <h2><asp:Label ID="lblSystemName" runat="server" SkinID="Lab_SystemName" Text="Call Recording System" /></h2>
        <p>
            <asp:Button ID="btnChangePassword" runat="server" SkinID="Btn_ChangePassword" Text="Change password" OnClick="btnChangePassword_Click" />
            <asp:Button ID="btnEditServerList" runat="server" SkinID="Btn_ServerManager" Text="Server manager" OnClick="btnEditServerList_Click" />
            <asp:Button ID="btnChannelState" runat="server" SkinID="Btn_ChannelStatus" Text="Channel status" OnClick="btnChannelState_Click" />
            <asp:Button ID="btnOperationLog" runat="server" SkinID="Btn_PlayLog" Text="Play log" OnClick="btnOperationLog_Click" />
            <asp:LinkButton ID="lbtnLogout" runat="server" SkinID="Btn_Logout" Text="Logout" OnClick="lbtnLogout_Click" />
        </p>
        <table>
            <tr>
                <td><asp:Label ID="lblChannelNumber" runat="server" SkinID="Lab_ChannelNumber" Text="Channel number" /></td>
                <td><asp:DropDownList ID="ddlChannelNumber" runat="server" /></td>
                <td><asp:Label ID="lblChannel" runat="server" SkinID="Lab_Channel" Text="Channels" /></td>
                <td><asp:TextBox ID="txtChannel" runat="server" /></td>
                <td><asp:Label ID="lblExt" runat="server" SkinID="Lab_Ext" Text="Extensions" /></td>
                <td><asp:TextBox ID="txtExt" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="lblDialNumber" runat="server" SkinID="Lab_DialNumber" Text="Dial number" /></td>
                <td><asp:TextBox ID="txtDialNumber" runat="server" /></td>
                <td><asp:Label ID="lblUserName" runat="server" SkinID="Lab_UserName" Text="User name" /></td>
                <td><asp:TextBox ID="txtUserName" runat="server" /></td>
                <td><asp:Label ID="lblDepartment" runat="server" SkinID="Lab_Department" Text="Department" /></td>
                <td><asp:TextBox ID="txtDepartment" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="lblNote" runat="server" SkinID="Lab_Note" Text="Note" /></td>
                <td><asp:TextBox ID="txtNote" runat="server" /></td>
                <td><asp:Label ID="lblDuration" runat="server" SkinID="Lab_Duration" Text="Duration" /></td>
                <td colspan="3">
                    <asp:DropDownList ID="ddlCompare" runat="server" />
                    <asp:DropDownList ID="ddlDurationHour" runat="server" />:<asp:DropDownList ID="ddlDurationMin" runat="server" />:<asp:DropDownList ID="ddlDurationSec" runat="server" />
                </td>
            </tr>
            <tr>
                <td><asp:Label ID="lblStartTime" runat="server" SkinID="Lab_StartTime" Text="From" /></td>
                <td colspan="5">
                    <asp:DropDownList ID="ddlRecordStartYear" runat="server" OnSelectedIndexChanged="ddlRecordStartYear_SelectedIndexChanged" />-<asp:DropDownList ID="ddlRecordStartMonth" runat="server" />-<asp:DropDownList ID="ddlRecordStartDay" runat="server" />
                    <asp:DropDownList ID="ddlRecordStartHour" runat="server" />:<asp:DropDownList ID="ddlRecordStartMin" runat="server" />:<asp:DropDownList ID="ddlRecordStartSec" runat="server" />
                    <asp:Label ID="lblEndTime" runat="server" SkinID="Lab_EndTime" Text="to" />
                    <asp:DropDownList ID="ddlRecordEndYear" runat="server" />-<asp:DropDownList ID="ddlRecordEndMonth" runat="server" />-<asp:DropDownList ID="ddlRecordEndDay" runat="server" />
                    <asp:DropDownList ID="ddlRecordEndHour" runat="server" />:<asp:DropDownList ID="ddlRecordEndMin" runat="server" />:<asp:DropDownList ID="ddlRecordEndSec" runat="server" />
                </td>
            </tr>
            <tr>
                <td colspan="6">
                    <asp:CheckBox ID="chkCallIn" runat="server" SkinID="Chk_CallIn" Text="Call in" />
                    <asp:CheckBox ID="chkCallOut" runat="server" SkinID="Chk_CallOut" Text="Call out" />
                    <asp:CheckBox ID="chkNoAnswer" runat="server" SkinID="Chk_NoAnswer" Text="No answer" />
                    <asp:CheckBox ID="chkOutNoAnswer" runat="server" SkinID="Chk_OutNoAnswer" Text="Out no answer" />
                    <asp:CheckBox ID="chkAudio" runat="server" SkinID="Chk_Audio" Text="Audio" />
                    <asp:CheckBox ID="chkImportRecord" runat="server" SkinID="Chk_ImportRecord" Text="Important" />
                    <asp:CheckBox ID="chkNormalRecord" runat="server" SkinID="Chk_NormalRecord" Text="Normal" />
                </td>
            </tr>
        </table>
        <p>
            <asp:Button ID="btnShowResult" runat="server" SkinID="Btn_Search" Text="Search" OnClick="btnShowResult_Click" />
            <asp:Button ID="btnRefresh" runat="server" SkinID="Btn_Refresh" Text="Refresh" OnClick="btnRefresh_Click" />
            <asp:Button ID="btnExportExcel" runat="server" SkinID="Btn_Export" Text="Export" OnClick="btnExportExcel_Click" />
            <asp:Button ID="btnGetChannelReport" runat="server" SkinID="Btn_ChannelReport" Text="Channel report" OnClick="btnGetChannelReport_Click" />
            <asp:Button ID="btnGetNumberReport" runat="server" SkinID="Btn_NumberReport" Text="Number report" OnClick="btnGetNumberReport_Click" />
            <asp:Label ID="lblMessage" runat="server" />
        </p>
        <p><asp:Label ID="lblShowMessage" runat="server" /></p>
        <asp:GridView ID="grdRecord" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="20"
            OnPageIndexChanging="grdRecord_PageIndexChanging" OnPageIndexChanged="grdRecord_PageIndexChanged"
            OnSelectedIndexChanging="grdRecord_SelectedIndexChanging" OnSelectedIndexChanged="grdRecord_SelectedIndexChanged">
            <Columns>
                <asp:CommandField ShowSelectButton="true" SelectText="&gt;" HeaderText="Play" />
                <asp:BoundField DataField="Chnl" HeaderText="Channel" />
                <asp:BoundField DataField="Telno" HeaderText="ChannelNumber" />
                <asp:BoundField DataField="DTMF" HeaderText="DialNumber" />
                <asp:BoundField DataField="Time" HeaderText="Time" DataFormatString="{0:yyyy-MM-dd HH:mm:ss}" />
                <asp:BoundField DataField="Duration" HeaderText="Duration" DataFormatString="{0:HH:mm:ss}" />
                <asp:BoundField DataField="TypeText" HeaderText="CallType" />
                <asp:BoundField DataField="Username" HeaderText="UserName" />
                <asp:BoundField DataField="EXT" HeaderText="Ext" />
                <asp:BoundField DataField="Dept" HeaderText="Department" />
                <asp:BoundField DataField="Keep" HeaderText="Important" />
                <asp:BoundField DataField="Remark" HeaderText="Remark" />
            </Columns>
        </asp:GridView>
    </form>
</body>
</html>
