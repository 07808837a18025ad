/*
 * Marks a file input as ZIP and passes the path and name unchanged to WebAPIFileInput.
 */
namespace QuameLor.Core.CustomUrlScheme.WebAPI
{
	public class WebAPIZIPFileInput : WebAPIFileInput
	{
		public WebAPIZIPFileInput(string path, string name)
			: base(path, name)
		{
		}
	}
}
