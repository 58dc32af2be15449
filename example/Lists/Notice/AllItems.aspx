<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>Notice</title></head>
<body>
<form runat="server">
    <wp:WebPartManager runat="server" />
    <wp:WebPartZone ID="Main" runat="server">
        <eb:ListQueryWebPart ID="ListQuery" runat="server" SelectedFields="Title;Body" ColumnsNum="2" />
        <sp:ListViewWebPart ID="ListView" runat="server" />
    </wp:WebPartZone>
    <p><a href="?ToolPaneView=2&amp;WebPartID=ListQuery">修改查询设置</a></p>
    <sp:ToolPane runat="server" />
</form>
</body>
</html>
