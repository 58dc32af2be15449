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
				// Any missing, empty or failing lookup returns the key itself, so callers always
				// get displayable text.
				string br = HttpContext.GetGlobalResourceObject(resource, key) as string;

				if (br == null || br == "")
					return key;

				return br;
			}
			catch
			{
				return key;
			}
		}

		public static string GetResourceString(string key, string defaultText)
		{
			string br = string.Empty;
			try
			{
				br = HttpContext.GetGlobalResourceObject(resource, key) as string;
			}
			catch { }

			// Falls back to defaultText, or to the key when defaultText is empty.
			if (br == null || br == "")
			{
				if (string.IsNullOrEmpty(defaultText))
					return key;
				else
					return defaultText;
			}
			else
				return br;
		}
	}
}
