<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>Notice</title></head>
<body>
<form runat="server">
    <wp:WebPartManager runat="server" />
    <wp:WebPartZone ID="Main" runat="server">
        <eb:SmartQueryWebPart ID="SmartQuery" runat="server" LayoutControlPath="~/_CONTROLTEMPLATES/EvneBex_ExampleQueryLayout.ascx" />
        <sp:XsltListViewWebPart ID="XsltListView" runat="server" />
    </wp:WebPartZone>
    <wp:WebPartZone ID="Side" runat="server">
        <eb:SmartQueryWebPart ID="NoLayout" runat="server" />
    </wp:WebPartZone>
    <sp:ToolPane runat="server" />
</form>
</body>
</html>
