// Stand-in for the maker's signer library (namespace QuameLor.Signer), which is not available:
// SignRecordsManager names the file that keeps the history of signatures, one protected line per
// signature (see QuameLor.Core.SignLog.SignRecord.Save). The file sits in the user's roaming
// application data folder and the folder is created when missing.
using System;
using System.IO;

namespace QuameLor.Signer
{
    public static class SignRecordsManager
    {
        private const string FOLDER_NAME = "SignLog";
        private const string RECORD_FILE_NAME = "SignRecords.dat";

        public static string GetRecordFile()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), FOLDER_NAME);
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, RECORD_FILE_NAME);
        }
    }
}
