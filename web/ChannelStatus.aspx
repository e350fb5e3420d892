<%@ Page Language="C#" Inherits="ChannelStatus" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Channel status</title>
    <style type="text/css">
        td, th { padding: 2px 8px; }
    </style>
</head>
<body>
    <form id="form1" runat="server">
        <asp:Label ID="Label1" runat="server" />
        <table id="recorder" border="1"><tr><th>Recorder</th><th>Running</th><th>IP</th><th>User</th><th>Started</th><th>Version</th><th>Card</th><th>Channels</th></tr></table>
        <p></p>
        <table id="channels" border="1"><tr><th>Channel</th><th>Type</th><th>Direction</th><th>State</th><th>Call</th><th>Recording</th><th>Calling</th><th>Called</th><th>Remark</th></tr></table>
    </form>
    <script type="text/javascript">
        // asks _default.aspx for the recorder's and channels' status every few seconds
        function row(table, cells, color, bgcolor) {
            var tr = table.insertRow(-1);
            tr.className = 'status';
            if (color) tr.style.color = color;
            if (bgcolor) tr.style.backgroundColor = bgcolor;
            cells.forEach(function (text) { tr.insertCell(-1).textContent = text; });
        }
        function text(node, tag) {
            var e = node.getElementsByTagName(tag)[0];
            return e ? e.textContent : '';
        }
        function refresh() {
            var request = new XMLHttpRequest();
            request.open('GET', '_default.aspx?rcdname=refreshme&t=' + new Date().getTime());
            request.onload = function () {
                var xml = request.responseXML;
                if (!xml) return;
                document.querySelectorAll('tr.status').forEach(function (tr) { tr.remove(); });
                var rcd = xml.getElementsByTagName('rcd')[0];
                row(document.getElementById('recorder'), [rcd.getAttribute('id'), text(rcd, 'run'), text(rcd, 'ip'), text(rcd, 'usr'),
                    text(rcd, 'sys_start'), text(rcd, 'ver'), text(rcd, 'card_type'), text(rcd, 'ch_count')]);
                Array.prototype.forEach.call(xml.getElementsByTagName('ch'), function (ch) {
                    row(document.getElementById('channels'), [ch.getAttribute('id'), text(ch, 'recordtype'), text(ch, 'direction'),
                        text(ch, 'state'), text(ch, 'callduration'), text(ch, 'recordduration'), text(ch, 'callingnumber'),
                        text(ch, 'callednumber'), text(ch, 'remark')], text(ch, 'forecolor'), text(ch, 'bgcolor'));
                });
            };
            request.send();
        }
        refresh();
        setInterval(refresh, 5000);
    </script>
</body>
</html>
