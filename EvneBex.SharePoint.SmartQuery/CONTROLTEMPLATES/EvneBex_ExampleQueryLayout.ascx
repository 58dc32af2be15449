<%@ Control Language="C#" Inherits="EvneBex.SharePoint.SmartQuery.BaseLayoutControl" %>
<%@ Register TagPrefix="eb" Namespace="EvneBex.SharePoint.SmartQuery" Assembly="EvneBex.SharePoint.SmartQuery" %>
<eb:QueryControlField ID="QueryTitle" runat="server" FieldName="Title" />
<eb:QueryControlField ID="QueryBody" runat="server" FieldName="Body" />
<asp:Button ID="Search" runat="server" Text="查询" />
