/*
 * Read-only pair of a file path and a name, both set only by the constructor and stored without
 * any checks.
 */
using System.IO;

namespace QuameLor.Core.CustomUrlScheme.WebAPI
{
	public class WebAPIFileInput
	{
		private string path;

		private string name;

		public string Path
		{
			get
			{
				return this.path;
			}
			private set
			{
				this.path = value;
			}
		}

		public string Name
		{
			get
			{
				return this.name;
			}
			private set
			{
				this.name = value;
			}
		}

		public WebAPIFileInput(string path, string name)
		{
			this.Path = path;
			this.Name = name;
		}
	}
}
