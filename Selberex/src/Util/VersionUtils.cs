/*
 * Fills URL templates. Each {LANGUAGE} becomes the preferred language, and each {VERSION} becomes
 * the product name, a space and the executing assembly's four-part version.
 */
using System.Reflection;
using Selberex.Preferences;

namespace Selberex.Util
{
	static class VersionUtils
	{
		public static string ReplaceVersionAndLanguage(string url)
		{
			url = url.Replace("{LANGUAGE}", Preferences.Preferences.Instance.Language);
			url = url.Replace("{VERSION}", GetAppNameAndVersion());
			return url;
		}

		public static string GetAppNameAndVersion()
		{
			return App.ProductName + " "
					 + Assembly.GetExecutingAssembly().GetName().Version;
		}
	}
}
