<%@ Page Language="C#" Inherits="RecordPlayer" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>Player</title>
</head>
<body>
    <form id="form1" runat="server" onsubmit="leaving = false;">
        <h3><asp:Label ID="lblPlayerTitle" runat="server" SkinID="Lab_PlayerTitle" Text="Record player" /></h3>
        <audio id="player" controls autoplay src="<%# WavTarget %>" data-seek="<%# seek_duration %>"></audio>
        <table>
            <tr>
                <td><asp:Label ID="lblChannel" runat="server" SkinID="Lab_Channel" Text="Channel" /></td>
                <td><asp:Label ID="lblChannelInfo" runat="server" /></td>
                <td><asp:Label ID="lblRecordType" runat="server" SkinID="Lab_RecordType" Text="Type" /></td>
                <td><asp:Label ID="lblRecordTypeInfo" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="lblStartTime" runat="server" SkinID="Lab_RecordTime" Text="Start time" /></td>
                <td><asp:Label ID="lblStartTimeInfo" runat="server" /></td>
                <td><asp:Label ID="lblDuration" runat="server" SkinID="Lab_Duration" Text="Duration" /></td>
                <td><asp:Label ID="lblDurationInfo" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="lblRemark" runat="server" SkinID="Lab_Remark" Text="Remark" /></td>
                <td colspan="3"><asp:TextBox ID="txtRemark" runat="server" Columns="40" OnTextChanged="txtRemark_TextChanged" /></td>
            </tr>
        </table>
        <p>
            <asp:CheckBox ID="chkImportRecord" runat="server" SkinID="Chk_ImportRecord" Text="Important" />
            <asp:CheckBox ID="chkAbandoneUselessVoice" runat="server" SkinID="Chk_AbandoneUselessVoice" Text="Skip silence" AutoPostBack="true" OnCheckedChanged="chkAbandoneUselessVoice_CheckedChanged" />
            <asp:CheckBox ID="chkAutoPlay" runat="server" SkinID="Chk_AutoPlay" Text="Auto play" />
            <asp:Button ID="btnSave" runat="server" SkinID="Btn_Save" Text="Save" OnClick="btnSave_Click" />
            <asp:HyperLink ID="hplDownloadWavFile" runat="server" SkinID="Lnk_Download" Text="Download" />
        </p>
        <p>
            <asp:Label ID="lblVoiceAmplification" runat="server" SkinID="Lab_VoiceAmplification" Text="Amplification" />
            <asp:RadioButton ID="rdoVoiceAmplification0_5" runat="server" Text="0.5" />
            <asp:RadioButton ID="rdoVoiceAmplification0_75" runat="server" Text="0.75" />
            <asp:RadioButton ID="rdoVoiceAmplification1" runat="server" Text="1" />
            <asp:RadioButton ID="rdoVoiceAmplification2" runat="server" Text="2" />
            <asp:RadioButton ID="rdoVoiceAmplification3" runat="server" Text="3" />
            <asp:RadioButton ID="rdoVoiceAmplification4" runat="server" Text="4" />
            <asp:RadioButton ID="rdoVoiceAmplification5" runat="server" Text="5" />
            <asp:RadioButton ID="rdoVoiceAmplification6" runat="server" Text="6" />
        </p>
        <p>
            <asp:Button ID="btnPlayPrevious" runat="server" SkinID="Btn_Previous" Text="Previous" OnClick="btnPlayPrevious_Click" />
            <asp:Button ID="btnPlayNext" runat="server" SkinID="Btn_Next" Text="Next" OnClick="btnPlayNext_Click" />
            <asp:Button ID="btnCloseWindow" runat="server" SkinID="Btn_Close" Text="Close" OnClick="btnCloseWindow_Click" />
        </p>
        <p><asp:Label ID="lblShowMessage" runat="server" ForeColor="Red" /></p>
        <asp:HiddenField ID="HiddenField1" runat="server" />
    </form>
    <script type="text/javascript">
        var leaving = true;
        var player = document.getElementById('player');
        player.addEventListener('loadedmetadata', function () { player.currentTime = Number(player.getAttribute('data-seek')) || 0; });
        window.addEventListener('pagehide', function () {
            if (leaving && '<%= KeepTmpVoice() %>' != 'true')
                fetch('MyTmpPage.aspx?p1=c001&p2=' + encodeURIComponent('<%= GetCurrentTargetName() %>'), { keepalive: true });
        });
    </script>
</body>
</html>
