<%@ Application Language="C#" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<script runat="server">
    // The host's part: the list Notice of this site, filled once when the site starts.
    static bool filled;

    void Application_BeginRequest(object sender, EventArgs e)
    {
        lock (typeof(SPSite))
        {
            if (filled) return;
            filled = true;
        }
        SPWeb web = new SPSite(Request.Url.ToString()).RootWeb;
        web.Lists.Add("Notice", "", SPListTemplateType.GenericList);
        SPList list = web.Lists["Notice"];
        list.Fields.Add("Body", SPFieldType.Note, false);
        string[,] notices = {
            { "Meeting notice", "Staff meeting on Friday in room 301" },
            { "Network maintenance", "The network is down on Friday night" },
            { "Holiday notice", "The office is closed on Monday" },
            { "Canteen menu", "New dishes this week" },
        };
        for (int i = 0; i < notices.GetLength(0); i++)
        {
            SPListItem item = list.Items.Add();
            item["Title"] = notices[i, 0];
            item["Body"] = notices[i, 1];
            item["Modified"] = DateTime.Today.AddDays(-i);
            item.Update();
        }
    }
</script>
