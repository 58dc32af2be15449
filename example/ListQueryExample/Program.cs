using System;
using System.IO;
using EvneBex.SharePoint.CamlQuery;
using Microsoft.SharePoint;

namespace ListQueryExample
{
    /// <summary>
    /// Fills the list Notice from a text file (title, a tab, body: one item a line) and prints the items
    /// whose title contains the given text, ordered by title.
    /// Usage: mono ListQueryExample.exe notices.txt "notice"
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            SPWeb web = new SPSite("http://localhost").RootWeb;
            web.Lists.Add("Notice", "", SPListTemplateType.GenericList);
            SPList list = web.Lists["Notice"];
            list.Fields.Add("Body", SPFieldType.Note, false);
            foreach (string line in File.ReadAllLines(args[0]))
            {
                string[] parts = line.Split('\t');
                SPListItem item = list.Items.Add();
                item["Title"] = parts[0];
                item["Body"] = parts.Length > 1 ? parts[1] : "";
                item.Update();
            }

            QueryField title = new QueryField("Title");
            QueryField body = new QueryField("Body");
            foreach (SPListItem item in ListQuery.Select(title, body).From(list).Where(title.Contains(args[1])).OrderBy(title).GetItems())
                Console.WriteLine(item.Title + "\t" + item["Body"]);
        }
    }
}
