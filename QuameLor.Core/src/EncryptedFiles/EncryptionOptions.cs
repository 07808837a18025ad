namespace QuameLor.Core.EncryptedFiles
{
    public class EncryptionOptions
    {
        /// <summary>
        /// When empty or null, the source path is overwritten.
        /// </summary>
        public string SaveAs; //otherwise, overwrite the original file
        public bool SetHidden; //set the hidden bit after save?
    }
}
