/*
 * Looks up strings in the global resource file EvneBex.SharePoint.SmartQuery. When the lookup
 * gives nothing, an empty string or an exception, the result falls back to the key, or in the
 * two-argument form to defaultText if that is not empty.
 */
using System.Web;

namespace EvneBex.SharePoint.SmartQuery
{
	class ResourcesHelper
	{
		private const string resource = "EvneBex.SharePoint.SmartQuery";

		public static string GetResourceString(string key)
		{
			try
			{
				string text = HttpContext.GetGlobalResourceObject(resource, key) as string;

				if (text == null || text == "")
					return key;

				return text;
			}
			catch
			{
				return key;
			}
		}

		public static string GetResourceString(string key, string defaultText)
		{
			string text = string.Empty;
			try
			{
				text = HttpContext.GetGlobalResourceObject(resource, key) as string;
			}
			catch { }

			if (text == null || text == "")
			{
				if (string.IsNullOrEmpty(defaultText))
					return key;
				else
					return defaultText;
			}
			else
				return text;
		}
	}
}
