/*
 * Helper methods used across the core library, mostly static and mostly logging their outcome
 * instead of throwing. ResolveWorkingFolder works out the app's home folder from environment
 * variables, the registry or a default. It also moves any older copy of that folder there, zipping
 * a backup first, and records the new location in user settings. The other helpers cover HTTP
 * requests, responses, cookies and URI queries, hex and Base64 encoding, masking user names and
 * passwords for logs, and Windows native calls for certificate dialogs and known folders. Many of
 * them call CheckInitialized first and pair Logger.Indent with Logger.Unindent in a finally block.
 */
namespace QuameLor.Core
{
	#region Usings

	using QuameLor.Core.ClassExtensions;
	using QuameLor.Core.Logging;
	using QuameLor.Core.Properties;
	using SBX509;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Runtime.InteropServices;
	using System.Security.Cryptography.X509Certificates;
	using System.Text;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Windows.Forms;
	using System.Xml;
	using ServicePointManager = System.Net.ServicePointManager;

	#endregion

	public partial class Util
	{
		#region Public Static

		#region Working folder

		/// <summary>
		/// Returns the working folder, migrating an older one when found. The base folder is chosen
		/// in this order: machine env var, user env var, machine registry value, user registry
		/// value, then parentFolder\&lt;LocalAppData folder name&gt;\&lt;short app name&gt;. The
		/// result is that base plus workingFolderName. If the base cannot be read, the base itself
		/// is returned. If anything throws before the end, the short app name path under
		/// parentFolder is returned instead. onTargetFileExists is passed through to MoveTo.
		/// </summary>
		public static string ResolveWorkingFolder(string parentFolder, string workingFolderName, Func<string, string, bool> onTargetFileExists = null)
		{
			Logger.Log($"parentFolder = \"{parentFolder}\", workingFolderName = {StringValueOrNullStr(workingFolderName)}", Logger.Verbosity.DEFAULT);
			Logger.Indent(1);

			CheckInitialized();

			// Maps a null name to empty, so every Path.Combine below gets a usable segment and the
			// path ends at its parent.
			string effectiveWorkingFolderName = string.IsNullOrEmpty(workingFolderName) ? string.Empty : workingFolderName;

			string platformInvariantPath = Path.Combine(parentFolder, effectiveWorkingFolderName);

			string longCallingAppNamePath = Path.Combine(parentFolder, CallingAppNameLong, effectiveWorkingFolderName);

			string defaultAppFolderPath = Path.Combine(parentFolder, CallingAppNameShort, effectiveWorkingFolderName);

			// Default base under parentFolder, used when no env var or registry value is set.
			string defaultAppDataPath = Path.Combine(parentFolder, Constants.LocalAppData.FOLDER_NAME, CallingAppNameShort);

			string futureHomeFolderPath = Path.Combine(defaultAppDataPath, effectiveWorkingFolderName);

			// Keeps the default home path before any override, so it can later be found as a
			// migration source and compared for the in-place case.
			string preHomeFolderPath = futureHomeFolderPath;

			// Fallback result if an exception is thrown before the final assignment below.
			string toReturn = defaultAppFolderPath;

			eCallingApp callingApp = GetCallingApp();

			// Only the token app uses the token variable; any other calling app uses the signer
			// variable.
			string environmentVariableName = callingApp == eCallingApp.eToken
				? Constants.EnvironmentVariables.TOKEN_LTD_APP_FOLDER
				: Constants.EnvironmentVariables.SIGNER_LITE_APP_FOLDER;

			string appDataPathBase = null;

			// A machine-level value wins over a user-level one, and blank or whitespace values
			// count as unset.
			string environmentVariableAppDataPathBaseMachine = GetEnvironmentVariable_Safe(environmentVariableName, EnvironmentVariableTarget.Machine, false);
			if (!string.IsNullOrWhiteSpace(environmentVariableAppDataPathBaseMachine))
			{
				appDataPathBase = environmentVariableAppDataPathBaseMachine;
				Logger.Log($"using env var value (machine): {appDataPathBase}", Logger.Verbosity.DEFAULT);
			}
			else
			{
				string environmentVariableAppDataPathBaseUser = GetEnvironmentVariable_Safe(environmentVariableName, EnvironmentVariableTarget.User, false);
				if (!string.IsNullOrWhiteSpace(environmentVariableAppDataPathBaseUser))
				{
					appDataPathBase = environmentVariableAppDataPathBaseUser;
					Logger.Log($"using env var value (user): {appDataPathBase}", Logger.Verbosity.DEFAULT);
				}
			}

			// Note: The environment variable value has precedence over the registry value(s).

			if (string.IsNullOrEmpty(appDataPathBase))
			{
				// Registry values may contain %VAR% references, so they are expanded; env var
				// values are used as read.
				string keyValue = (string)Registry_GetValue_Safe(
					callingApp == eCallingApp.eToken ? Constants.Registry.Keys.Machine.ETOKEN : Constants.Registry.Keys.Machine.SIGNER,
					Constants.Registry.Keys.REG_KEY_HOME_FOLDER, string.Empty, false);

				if (!string.IsNullOrWhiteSpace(keyValue))
				{
					appDataPathBase = Environment.ExpandEnvironmentVariables(keyValue);
					Logger.Log($"using registry value (machine): {appDataPathBase}", Logger.Verbosity.DEFAULT);
				}
				else
				{
					string keyValue2 = (string)Registry_GetValue_Safe(
						callingApp == eCallingApp.eToken ? Constants.Registry.Keys.User.ETOKEN : Constants.Registry.Keys.User.SIGNER,
						Constants.Registry.Keys.REG_KEY_HOME_FOLDER, string.Empty, false);

					if (!string.IsNullOrWhiteSpace(keyValue2))
					{
						appDataPathBase = Environment.ExpandEnvironmentVariables(keyValue2);
						Logger.Log($"using registry value (user): {appDataPathBase}", Logger.Verbosity.DEFAULT);
					}
				}
			}

			if (string.IsNullOrEmpty(appDataPathBase))
			{
				appDataPathBase = defaultAppDataPath;
			}

			// Recomputed here because appDataPathBase may now differ from the default used in the
			// first computation.
			futureHomeFolderPath = Path.Combine(appDataPathBase, effectiveWorkingFolderName);

			try
			{
				// If we don't have R/W access to the parent folder, return the parent folder itself.

				try
				{
					// Used only as a probe: an UnauthorizedAccessException means the folder exists
					// but cannot be accessed.
					Directory.GetAccessControl(appDataPathBase);
				}
				catch (UnauthorizedAccessException ex)
				{
					Logger.Log($"No R/W access to the parent folder \"{appDataPathBase}\" - \"{ex.Message}\" => using the parent folder", Logger.Verbosity.DEFAULT);

					// Returns early with the base itself, skipping migration; the finally block
					// still unindents and logs.
					toReturn = appDataPathBase;
					return toReturn;
				}
				catch (Exception)
				{
					// The GetAccessControl method seems to crash if the directory doesn't exist. In that case we just log it and
					// continue with the working folder resolution logic & try to create the folder later.

					Logger.Log($"No R/W access to the parent folder \"{appDataPathBase}\" - not a problem, the folder does not exist => trying to create it", Logger.Verbosity.DEFAULT);

					// If this throws, the outer catch logs the error and the earlier fallback path
					// is returned.
					Directory.CreateDirectory(appDataPathBase);
				}

				// Otherwise, copy content.

				string targetFolderPath = callingApp == eCallingApp.eSigner
					? Settings.Default.HomeFolderSigner
					: Settings.Default.HomeFolderEToken;

				// Stays null when no source folder is found; candidates are tried in order: the
				// saved setting (unless it already equals the target),
				// parentFolder\workingFolderName (only for a non-empty name), the long and short
				// app name folders, then the default home path if the target was moved away from
				// it.
				DirectoryInfo folderFrom = null;

				if (!string.IsNullOrEmpty(targetFolderPath) && Directory.Exists(targetFolderPath) && !CheckPathsAreEqual(targetFolderPath, futureHomeFolderPath))
				{
					Logger.Log($"Resolved path via local setting: {targetFolderPath}", Logger.Verbosity.DEFAULT);

					folderFrom = new DirectoryInfo(targetFolderPath);
				}
				else if (!string.IsNullOrEmpty(effectiveWorkingFolderName) && Directory.Exists(platformInvariantPath))
				{
					Logger.Log($"Resolved path: {platformInvariantPath} (exists)", Logger.Verbosity.DEFAULT);

					folderFrom = new DirectoryInfo(platformInvariantPath);
				}
				else if (Directory.Exists(longCallingAppNamePath))
				{
					Logger.Log($"Resolved path: {longCallingAppNamePath} (exists)", Logger.Verbosity.DEFAULT);

					folderFrom = new DirectoryInfo(longCallingAppNamePath);
				}
				else if (Directory.Exists(defaultAppFolderPath))
				{
					Logger.Log($"Resolved path: {defaultAppFolderPath} (exists)", Logger.Verbosity.DEFAULT);

					folderFrom = new DirectoryInfo(defaultAppFolderPath);
				}
				else if (Directory.Exists(preHomeFolderPath))
				{
					// We need to check also the default home path, otherwise we will move/zip the future home folder to itself.

					if (!preHomeFolderPath.EqualsIgnoreCase(futureHomeFolderPath))
					{
						Logger.Log($"Resolved path: {preHomeFolderPath} (exists)", Logger.Verbosity.DEFAULT);

						folderFrom = new DirectoryInfo(preHomeFolderPath);
					}
				}

				// A candidate that holds the future home folder (the parent folder itself, when the
				// app's name is empty) would be moved into itself and deleted, so it stays where it is.
				if (folderFrom != null && (Path.GetFullPath(futureHomeFolderPath) + Path.DirectorySeparatorChar).StartsWith(folderFrom.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
				{
					Logger.Log($"{folderFrom.FullName} holds {futureHomeFolderPath} => not moved", Logger.Verbosity.DEFAULT);
					folderFrom = null;
				}

				// A backup zip is written before moving. Its result is not checked, so the move
				// goes ahead either way.
				if (folderFrom != null)
				{
					Logger.Log("Zipping...", Logger.Verbosity.DEFAULT);
					bool isZipped = folderFrom.ZipTo(Environment.ExpandEnvironmentVariables(Constants.LocalAppData.BACKUP_ZIPPED_FOLDER), false);

					// True when the target is the default home path, that is, no env var or
					// registry override applied.
					bool isInPlace = CheckPathsAreEqual(preHomeFolderPath, futureHomeFolderPath);
					if (isInPlace)
					{
						Logger.Log($"Target and source (= future home folder) folder are the same => moving back...", Logger.Verbosity.DEFAULT);
					}
					else
					{
						Logger.Log($"Moving...", Logger.Verbosity.DEFAULT);
					}

					// The saved setting changes only when MoveTo reports success. An in-place move
					// clears it so the default is used next time; otherwise it stores the new
					// path.
					if (folderFrom.MoveTo(futureHomeFolderPath, MoveOptions.None, onTargetFileExists))
					{
						try
						{
							if (callingApp == eCallingApp.eSigner)
							{
								Settings.Default.HomeFolderSigner = isInPlace ? string.Empty : futureHomeFolderPath;
								Settings.Default.Save();
							}
							else if (callingApp == eCallingApp.eToken)
							{
								Settings.Default.HomeFolderEToken = isInPlace ? string.Empty : futureHomeFolderPath;
								Settings.Default.Save();
							}
						}
						catch (Exception ex)
						{
							Logger.Log($"Failed to save the HomeFolder setting, ex = {ex.Message}", Logger.Verbosity.DEFAULT);
						}
					}
				}

				// Reached whether or not a folder was moved, as long as nothing threw.
				toReturn = futureHomeFolderPath;
			}
			catch (Exception e)
			{
				Logger.Log(e.ToString(), Logger.Verbosity.DEFAULT);
			}
			finally
			{
				Logger.Unindent(1);
				Logger.Log($"Resolved working folder => {toReturn}", Logger.Verbosity.DEFAULT);
			}

			return toReturn;
		}

		#endregion

		/// <summary>
		/// Returns true once the header is set. HttpWebRequest throws on Headers.Add for restricted
		/// headers such as Content-Type, User-Agent and Connection, so these are set through their
		/// properties instead. The key match is case-sensitive, so "content-type" goes to
		/// Headers.Add. Null request, key or value, or a throwing setter, gives false.
		/// </summary>
		public static bool SetRequestHeader(ref HttpWebRequest request, string key, string value)
		{
			CheckInitialized();

			if (request == null)
			{
				Logger.Log("The request is null => NOP", Logger.Verbosity.DEFAULT);

				return false;
			}

			if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
			{
				Logger.Log("The key or value is null or empty => NOP", Logger.Verbosity.DEFAULT);

				return false;
			}

			try
			{
				// Authorization values are masked in the debug log so credentials are not written
				// out.
				bool isSensitive = key.Equals("Authorization", StringComparison.OrdinalIgnoreCase)
					|| key.Equals("Proxy-Authorization", StringComparison.OrdinalIgnoreCase);
				Logger.DebugLog($"Setting key = {key} to value = {(isSensitive ? HidePassword(value) : value)}");

				if (key.Equals("Content-Type"))
				{
					request.ContentType = value;
				}
				else if (key.Equals("User-Agent"))
				{
					request.UserAgent = value;
				}
				else if (key.Equals("Connection"))
				{
					// The Connection property rejects "Keep-Alive", so that value is mapped to the
					// KeepAlive flag.
					if (value.Equals("Keep-Alive"))
					{
						request.KeepAlive = true;
					}
					else
					{
						request.Connection = value;
					}
				}
				else
				{
					request.Headers.Add(key, value);
				}

				return true;
			}
			catch (Exception ex)
			{
				Logger.Log($"Failed to set the key = \"{key}\": \"{ex.Message}\"", Logger.Verbosity.DEFAULT);
			}

			return false;
		}

		/// <summary>
		/// Returns the smaller argument unless it is negative, in which case the other one is
		/// returned even if it is negative too. Examples: (3,7) gives 3, (-1,5) gives 5, and
		/// (-4,-2) gives -2.
		/// </summary>
		public static int PositiveMin(int a, int b)
		{
			if (a < b)
			{
				return a >= 0 ? a : b;
			}
			else
			{
				return b >= 0 ? b : a;
			}
		}

		/// <summary>
		/// Returns false both when IE is not in protected mode and when the native call fails or
		/// returns a non-S_OK HRESULT.
		/// </summary>
		public static bool IE_IsInProtectedMode()
		{
			CheckInitialized();

			Logger.Indent(1);

			try
			{
				bool isProtected = false;
				int hr = Native.IEIsProtectedModeProcess(ref isProtected);

				Logger.Log("IEIsProtectedModeProcess: hr = " + hr + ", isProtected = " + isProtected.ToString(), Logger.Verbosity.DEFAULT);

				if (hr == Native.S_OK)
				{
					return isProtected;
				}
			}
			catch (Exception e)
			{
				Logger.Log("Failed to IEIsProtectedModeProcess - " + e.ToString(), Logger.Verbosity.DEFAULT);
			}
			finally
			{
				Logger.Unindent(1);
			}

			// Just pretend the best case.

			return false;
		}

		/// <summary>
		/// Returns the LocalLow known folder path, or an empty string on failure.
		/// </summary>
		public static string IE_GetLocalLowFolder()
		{
			CheckInitialized();

			Logger.Indent(1);

			string toReturn = "";

			try
			{
				IntPtr dataFolderPtr = IntPtr.Zero;
				uint hr = Native.SHGetKnownFolderPath(Native.FOLDERID_LocalAppDataLow, 0, IntPtr.Zero, out dataFolderPtr);
				if (hr == Native.S_OK)
				{
					toReturn = Marshal.PtrToStringUni(dataFolderPtr);
					Logger.Log("SHGetKnownFolderPath >> " + toReturn, Logger.Verbosity.DEFAULT);
				}

				// SHGetKnownFolderPath allocates the string with the COM task allocator, so it is
				// freed here once copied.
				if (dataFolderPtr != IntPtr.Zero)
				{
					Marshal.FreeCoTaskMem(dataFolderPtr);
				}
			}
			catch (Exception e)
			{
				Logger.Log("Failed to SHGetKnownFolderPath - " + e.ToString(), Logger.Verbosity.DEFAULT);
			}
			finally
			{
				Logger.Unindent(1);
			}

			return toReturn;
		}

		public static string HideUserName(string userName)
		{
			if (userName == null)
			{
				return null;
			}

			if (userName.Trim().Length == 0)
			{
				return "";
			}

			int atIndex = userName.IndexOf('@');
			string namePart = atIndex == -1 ? userName : userName.Substring(0, atIndex);
			string domainPart = atIndex == -1 ? "" : userName.Substring(atIndex);

			const int MAX_MASK_LENGTH = 7;
			int maskLength = Math.Max(1, Math.Min(MAX_MASK_LENGTH, namePart.Length - 2)); // Mask MAX_MASK_LENGTH chars at most, and at least one char.

			StringBuilder sb = new StringBuilder();
			sb.Append(userName.Substring(0, namePart.Length - maskLength)); // Keep the beginning of the name part.
			for (int i = 0; i < maskLength; i++)
			{
				sb.Append('*');
			}
			sb.Append(domainPart); // Keep the domain part.

			return sb.ToString();
		}

		/// <summary>
		/// Returns one "●" per UTF-16 char, so the masked text keeps the password's length and no
		/// other detail.
		/// </summary>
		public static string HidePassword(string password)
		{
			if (string.IsNullOrEmpty(password))
			{
				return string.Empty;
			}

			StringBuilder sb = new StringBuilder();

			for (int i = 0; i < password.Length; i++)
			{
				sb.Append("●");
			}

			return sb.ToString(); // Hide the whole password.
		}

		/// <summary>
		/// Spaces are removed first, then each pair of hex digits becomes one byte. For example,
		/// "0A FF" gives {10, 255}. A trailing odd digit is ignored. Null input or a non-hex
		/// character makes Uri.FromHex or Replace throw, and null is returned.
		/// </summary>
		public static byte[] HexToBytes(string Input)
		{
			try
			{
				Input = Input.Replace(" ", "");
				int numOutputBytes = Input.Length;
				byte[] array = new byte[numOutputBytes / 2];
				for (int i = 0; i < numOutputBytes / 2; i++)
				{
					array[i] = (byte)(16 * Uri.FromHex(Input[2 * i]) + Uri.FromHex(Input[2 * i + 1]));
				}

				return array;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// BitConverter gives uppercase pairs joined by dashes, such as "0A-FF"; the flags give
		/// "0AFF" or "0a-ff". An empty array gives "".
		/// </summary>
		public static string BytesToHex(byte[] bytes, bool useDashes = true, bool lowerCase = false)
		{
			string toReturn = BitConverter.ToString(bytes);
			if (!string.IsNullOrEmpty(toReturn))
			{
				if (!useDashes)
				{
					toReturn = toReturn.Replace("-", "");
				}
				if (lowerCase)
				{
					toReturn = toReturn.ToLower();
				}
			}

			return toReturn;
		}

		/// <summary>
		/// Parses one Set-Cookie header. For example, "Set-Cookie: id=42; path=/; HttpOnly" gives
		/// cookie id=42 with Path "/". Flag tokens and any token that does not split into exactly
		/// two parts on '=' are skipped. The last other name=value pair becomes the cookie. Returns
		/// null for empty input, when no pair is found, or when Cookie rejects the values.
		/// </summary>
		public static Cookie CookieFromString(string setCookieString)
		{
			string path = null,
				domain = null,
				name = null,
				value = null;
			DateTime expire = DateTime.MinValue;

			if (string.IsNullOrEmpty(setCookieString))
			{
				return null;
			}

			try
			{
				string cookieWithoutSetCookieString = setCookieString.Replace("Set-Cookie:", "");

				char[] csSeparators = new char[] { ';' };
				char[] ceSeparators = new char[] { '=' };

				// Split set-cookie by ';'.
				foreach (var item in cookieWithoutSetCookieString.Split(csSeparators, StringSplitOptions.RemoveEmptyEntries))
				{
					string itemTrim = item.Trim();

					if (itemTrim.Equals("HttpOnly"))
					{
						continue;
					}
					if (itemTrim.Equals("HttpOnly,"))
					{
						continue;
					}
					if (itemTrim.Equals("secure"))
					{
						continue;
					}

					// Split tokens into name/value pairs by '='.
					string[] nameValue = itemTrim.Split(ceSeparators, StringSplitOptions.None);

					if (nameValue == null || nameValue.Length != 2)
					{
						continue;
					}
					if (nameValue[0].Equals("domain"))
					{
						domain = nameValue[1];
					}
					else if (nameValue[0].Equals("path"))
					{
						path = nameValue[1];
					}
					else if (nameValue[0].Equals("secure")) // Unused at the moment.
					{
						;
					}
					else if (nameValue[0].Equals("expires"))
					{
						// On a failed parse TryParse sets expire to MinValue, which the check
						// below treats as no expiry.
						bool isValid = DateTime.TryParse(nameValue[1], out expire);
					}
					else
					{
						name = nameValue[0];
						value = nameValue[1];
					}
				}

				if (string.IsNullOrEmpty(name))
				{
					return null;
				}

				Cookie cookieToReturn = new Cookie(name, value ?? "");

				if (!string.IsNullOrEmpty(domain))
				{
					cookieToReturn.Domain = domain;
				}

				if (!string.IsNullOrEmpty(path))
				{
					cookieToReturn.Path = path;
				}

				if (!expire.Equals(DateTime.MinValue))
				{
					cookieToReturn.Expires = expire;
				}

				return cookieToReturn;
			}
			catch (Exception e)
			{
				Logger.Log("Failed to parse cookie - " + e.ToString(), Logger.Verbosity.DEFAULT);
				return null;
			}
		}

		/// <summary>
		/// The string overload throws UriFormatException for a relative or malformed URI, because
		/// new Uri accepts only absolute ones.
		/// </summary>
		public static string GetUriParameter(string uri, string paramName)
		{
			if (string.IsNullOrEmpty(uri) || string.IsNullOrEmpty(paramName))
			{
				return null;
			}

			return GetUriParameter(new Uri(uri), paramName);
		}

		/// <summary>
		/// Returns the raw, still URL-encoded value of the first parameter whose name matches
		/// case-insensitively. For example, "?a=1&amp;b=2" with "B" gives "2". Returns null when
		/// the query or the parameter is missing.
		/// </summary>
		public static string GetUriParameter(Uri uri, string paramName)
		{
			if (uri == null || string.IsNullOrEmpty(paramName))
			{
				return null;
			}

			if (!string.IsNullOrEmpty(uri.Query))
			{
				string uriQuery = uri.Query;
				if (uriQuery.StartsWith("?"))
				{
					if (uriQuery.Length == 1)
					{
						return null;
					}
					uriQuery = uriQuery.Substring(1);
				}

				foreach (string qrParam in uriQuery.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
				{
					if (qrParam.StartsWith(paramName + "=", StringComparison.CurrentCultureIgnoreCase))
					{
						return qrParam.Substring(qrParam.IndexOf('=') + 1);
					}
				}
			}

			return null;
		}

		public static string GetOnOffString(bool bValue)
		{
			if (bValue == false)
			{
				return "OFF";
			}
			else
			{
				return "ON";
			}
		}

		/// <summary>
		/// Adds up the values of every enum member. An enum that is not int-based, or a type that
		/// is not an enum, throws inside and gives 0.
		/// </summary>
		public static long ComputeEnumSum(Type enumeration)
		{
			long sum = 0;

			try
			{
				foreach (var item in Enum.GetValues(enumeration))
				{
					sum += (int)item;
				}
			}
			catch (Exception)
			{
				sum = 0;
			}

			return sum;
		}

		/// <summary>
		/// Checks value against the range from..to, with each bound inclusive or exclusive. For
		/// example, (5, 5, false, 10, true) is false because 5 equals the exclusive lower bound,
		/// and (7, 5, false, 10, false) is true.
		/// </summary>
		public static bool FitsInterval(int value, int from, bool includeFrom, int to, bool includeTo)
		{
			if (value < from || value > to)
			{
				return false;
			}

			if (includeFrom ? value < from : value <= from)
			{
				return false;
			}
			if (!includeTo && value >= to)
			{
				return false;
			}
			else if (includeTo && value > to)
			{
				return false;
			}

			return true;
		}

		public static string ListToString(List<string> list, string separator = "|")
		{
			if (list == null)
			{
				return "[LIST IS NULL]";
			}

			if (list.Count == 0)
			{
				return "[LIST IS EMPTY]";
			}

			return string.Join(separator, list);
		}

		public static bool IsNullOrEmpty<T>(ref T[] array)
		{
			return array == null || array.Length == 0;
		}

		/// <summary>
		/// Count() enumerates the whole sequence when it is not a collection.
		/// </summary>
		public static bool IsNullOrEmpty<T>(IEnumerable<T> en)
		{
			if (en != null)
			{
				return en.Count() == 0;
			}

			return true;
		}

		public static bool IsNullOrEmpty(XmlNodeList list)
		{
			if (list != null)
			{
				return list.Count == 0;
			}

			return true;
		}

		/// <summary>
		/// dict must not be null; a missing key gives defaultValue.
		/// </summary>
		public static V GetValueOrDefault<K, V>(Dictionary<K, V> dict, K key, V defaultValue = default(V))
		{
			if (dict.TryGetValue(key, out V toReturn))
			{
				return toReturn;
			}

			return defaultValue;
		}

		/// <summary>
		/// Builds the Base64 "name:password" credential for HTTP Basic auth, without the "Basic "
		/// prefix. For example, ("a", "b") gives "YTpi". Returns "" if either part is empty.
		/// </summary>
		public static string CreateBasicAuthValue(string name, string password)
		{
			CheckInitialized();

			if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password))
			{
				return "";
			}

			string toEncode = name + ":" + password;

			return Convert.ToBase64String(Encoding.UTF8.GetBytes(toEncode));
		}

		/// <summary>
		/// Returns 88 Base64 characters encoding 64 bytes. The first 32 are the UTF-8 of a
		/// 16-character prefix and a 16-digit tick value. The last 32 are the SHA-256 of those
		/// characters plus private data that is not itself in the output.
		/// </summary>
		public static string GetLTDXRT()
		{
			CheckInitialized();

			string bufRandomPart = "<LTDXRT_PREFIX_PLACEHOLDER>".Substring(0, 16);

			// An 18-digit tick count keeps its last 16 digits, and shorter counts are zero-padded
			// on the left, so this part is always 16 characters.
			string stringRandomPart = DateTime.Now.Ticks.ToString();
			if (stringRandomPart.Length > 16)
			{
				stringRandomPart = stringRandomPart.Substring(stringRandomPart.Length - 16);
			}
			else
			{
				stringRandomPart = stringRandomPart.PadLeft(16, '0');
			}

			string privateData = "<LTDXRT_SECRET_PLACEHOLDER>";

			string privateDataComplete = bufRandomPart + stringRandomPart + privateData;

			byte[] bufPrivateDataComplete = Encoding.UTF8.GetBytes(privateDataComplete);
			var hashprov = new System.Security.Cryptography.SHA256Managed();
			byte[] bufHash = hashprov.ComputeHash(bufPrivateDataComplete);

			byte[] toReturn = new byte[64];
			Array.Copy(Encoding.UTF8.GetBytes(bufRandomPart + stringRandomPart), 0, toReturn, 0, 32);
			Array.Copy(bufHash, 0, toReturn, 32, 32);

			return Convert.ToBase64String(toReturn);
		}

		/// <summary>
		/// Runs the Windows certificate import wizard for a file. A null file name becomes an empty
		/// string. Returns false and logs the last Win32 error if the wizard fails.
		/// </summary>
		public static bool RunSystemCertImporter(string file, IntPtr owner)
		{
			CheckInitialized();

			Native.CRYPTUI_WIZ_IMPORT_SRC_INFO importSrc = new Native.CRYPTUI_WIZ_IMPORT_SRC_INFO()
			{
				dwSize = Marshal.SizeOf<Native.CRYPTUI_WIZ_IMPORT_SRC_INFO>(new Native.CRYPTUI_WIZ_IMPORT_SRC_INFO()),
				dwSubjectChoice = Native.CRYPTUI_WIZ_IMPORT_SUBJECT_FILE,
				pwszFileName = StringOrEmpty(file),
				pwszPassword = "",
				dwFlags = 0,
			};

			// The system import wizard, where the user gives the file's password, imports the
			// certificate into the local machine stores, which normally needs administrator rights.
			if (!Native.CryptUIWizImport(
					Native.CRYPTUI_WIZ_IMPORT_TO_LOCALMACHINE,
					owner,
					IntPtr.Zero,
					ref importSrc,
					IntPtr.Zero))
			{
				Logger.Log("CryptUIWizImport failed: " + Marshal.GetLastWin32Error(), Logger.Verbosity.DEFAULT);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Shows the Windows certificate dialog with "add to store" disabled, opening on the
		/// General page. Returns ERROR_INVALID_PARAMETER for a null cert, the Win32 error on
		/// failure, and ERROR_SUCCESS otherwise, including when the user cancels.
		/// </summary>
		public static int RunSystemCertInfo(X509Certificate cert, IntPtr parent, string title = null)
		{
			CheckInitialized();

			if (cert == null)
			{
				// ERROR_INVALID_PARAMETER

				return Native.ERROR_INVALID_PARAMETER;
			}

			var cryptUI = new Native.CRYPTUI_VIEWCERTIFICATE_STRUCT();

			cryptUI.dwSize = Marshal.SizeOf<Native.CRYPTUI_VIEWCERTIFICATE_STRUCT>(cryptUI);
			cryptUI.pCertContext = cert.Handle;
			if (title != null)
			{
				cryptUI.szTitle = title;
			}
			cryptUI.dwFlags = Native.CRYPTUI_DISABLE_ADDTOSTORE;
			cryptUI.nStartPage = Native.CRYPTUI_VIEWCERTIFICATE_GENERALPAGE;
			if (parent != IntPtr.Zero)
			{
				cryptUI.hwndParent = parent;
			}

			bool changed = false;
			if (!Native.CryptUIDlgViewCertificate(ref cryptUI, ref changed))
			{
				int error = Marshal.GetLastWin32Error();

				// Do not log user cancel.
				if (error != Native.ERROR_CANCELLED)
				{
					Logger.Log("CryptUIDlgViewCertificate failed: " + error, Logger.Verbosity.DEFAULT);
					return error;
				}
			}

			return Native.ERROR_SUCCESS;
		}

		/// <summary>
		/// Runs the dialog on a new STA thread, because Windows UI and COM dialogs need a
		/// single-threaded apartment. The task completes with the dialog's code, or -1000 if it
		/// threw.
		/// </summary>
		public static Task<int> RunSystemCertInfoAsync(X509Certificate cert, IntPtr parent, string title)
		{
			var tcs = new TaskCompletionSource<int>();
			int result = -1;

			Func<Thread> t = () => new Thread(
				() =>
				{
					try
					{
						result = RunSystemCertInfo(cert, parent, title);
					}
					catch (Exception)
					{
						result = -1000;
					}

					tcs.SetResult(result);
				}
			);

			var thread = t();
			thread.SetApartmentState(ApartmentState.STA);

			thread.Start();

			return tcs.Task;
		}

		/// <summary>
		/// Same as the overload above, but first builds an X509Certificate from the certificate's
		/// binary form. A failure to convert also gives -1000.
		/// </summary>
		public static Task<int> RunSystemCertInfoAsync(TElX509Certificate cert, IntPtr parent, string title)
		{
			var tcs = new TaskCompletionSource<int>();
			int result = -1;

			Func<Thread> t = () => new Thread(
				() =>
				{
					try
					{
						result = RunSystemCertInfo(new X509Certificate(cert.CertificateBinary), parent, title);
					}
					catch (Exception)
					{
						result = -1000;
					}

					tcs.SetResult(result);
				}
			);

			var thread = t();
			thread.SetApartmentState(ApartmentState.STA);

			thread.Start();

			return tcs.Task;
		}

		/// <summary>
		/// Reads the whole response body as UTF-8, or returns null on null input or a read failure.
		/// </summary>
		public static string GetHttpWebResponseText(HttpWebResponse response)
		{
			CheckInitialized();

			if (response == null)
			{
				return null;
			}

			try
			{
				StringBuilder sb = new StringBuilder();

				using (Stream rdStream = response.GetResponseStream())
				{
					const int BYTES_TO_READ = 2048;
					int bytesRead;
					byte[] buffer = new byte[BYTES_TO_READ];
					// A single Decoder keeps partial multi-byte sequences between reads, so a
					// character split across two 2048-byte chunks still decodes correctly.
					Decoder decoder = Encoding.UTF8.GetDecoder();
					char[] chars = new char[Encoding.UTF8.GetMaxCharCount(BYTES_TO_READ)];

					do
					{
						bytesRead = rdStream.Read(buffer, 0, BYTES_TO_READ);
						if (bytesRead > 0)
						{
							int charsDecoded = decoder.GetChars(buffer, 0, bytesRead, chars, 0);
							sb.Append(chars, 0, charsDecoded);
						}
					}
					while (bytesRead > 0);
				}

				return sb.ToString();
			}
			catch (Exception ex)
			{
				Logger.Log("Failed to GetHttpWebResponseText - " + ex.Message, Logger.Verbosity.DEFAULT);
			}

			return null;
		}

		/// <summary>
		/// Maps null to an empty string and leaves other strings unchanged.
		/// </summary>
		public static string StringOrEmpty(string str) => str ?? string.Empty;

		#endregion
	}
}
