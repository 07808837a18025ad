/*
 * Holds timestamp-server settings: URL and credentials go into the TSAParams base, Required and
 * Allowed are extra flags, and every input is logged during construction.
 */
using System.Windows.Forms;

namespace QuameLor.Core.CustomUrlScheme.WebAPI
{
	public class WebAPITimestampParams : TSAParams
	{
		public bool Required
		{
			get;
			private set;
		}

		public bool Allowed
		{
			get;
			private set;
		}

		public WebAPITimestampParams(string url, string username, string password, bool required, bool allowed)
		{
			base.Url = url;
			base.User = username;
			base.Password = password;
			Required = required;
			Allowed = allowed;
			// Null values are logged through StringValueOrNullStr, and the password goes through
			// HidePasswordInRelease before it is logged.
			Logging.Logger.Log(string.Format("Input timestamp parameters as: Url={0}, Username={1}, Pasword={2}, Required={3}, Allowed={4}", Util.StringValueOrNullStr(url), Util.StringValueOrNullStr(username), Util.StringValueOrNullStr(Util.HidePasswordInRelease(password)), required, allowed));
		}
	}
}
