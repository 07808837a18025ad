/*
 * Holds one decryption setting: whether a 3DES file is rewritten as AES, on by default.
 */
namespace QuameLor.Core.EncryptedFiles
{
    public class DecryptionOptions
    {
        public bool UpgradeCipherAutomatically=true;
    }
}
