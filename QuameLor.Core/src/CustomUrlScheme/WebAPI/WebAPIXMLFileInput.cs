/*
 * Marks a file input as XML and passes the path and name unchanged to WebAPIFileInput.
 */
namespace QuameLor.Core.CustomUrlScheme.WebAPI
{
	public class WebAPIXMLFileInput : WebAPIFileInput
	{
		public WebAPIXMLFileInput(string path, string name)
			: base(path, name)
		{
		}
	}
}
