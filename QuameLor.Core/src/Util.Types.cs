/*
 * Declares the result codes, option constants and delegate signatures shared across the partial
 * Util class, with HANDLE aliased to IntPtr for native handles.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using HANDLE = System.IntPtr;
namespace QuameLor.Core
{
	public partial class Util
	{
		public enum OpenETokenResult
		{
			Failure,
			NotInstalled,
			NotStarted,
			OpenRequested,
		};

		public enum CompareVersionsResult
		{
			Error = -1,
			Equal = 0,
			FirstHigher = 1,
			SecondHigher = 2
		};

		public static class EllipsizeMode
		{
			public const int START = 0;
			public const int MIDDLE = 1;
			public const int END = 2;
		};

		public enum SizeUnit
		{
			kB = 1,
			MB = 2,
			GB = 3,
			TB = 4
		};

		[Flags]
		public enum EInputStringEmptiness
		{
			Null = 0x1,
			NullOrEmpty = 0x2,
			/// <summary>
			/// 0x3 is the bitwise OR of Null and NullOrEmpty, so a flag test for either bit also
			/// matches this value.
			/// </summary>
			NullOrWhiteSpace = 0x3
		};

		public delegate bool ShowMessageHandler(StatusMessageData data);

		/// <summary>
		/// The signature matches the Win32 IsWow64Process function: it takes a process handle and
		/// returns the WOW64 state through an out bool.
		/// </summary>
		private delegate bool IsWow64ProcessDelegate([In] HANDLE handle, out bool isWow64Process);

		private delegate DialogResult MessageBoxDelegate(IWin32Window parent, string msg, string title, MessageBoxButtons buttons, MessageBoxIcon icon, bool forceShow);

		private delegate DialogResult DetailedMessageBoxDelegate(IWin32Window parent, string msg, string title, string details, DetailedMessageDlg.DMButtons buttons, MessageBoxIcon icon, bool showDetails);
	}
}
