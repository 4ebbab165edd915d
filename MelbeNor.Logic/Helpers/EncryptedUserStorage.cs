/*
 * Stores small named text files in a folder under the user's application-data directory, each
 * encrypted with Encryption.Protect and written as Base64 text. LoadFile reports a missing,
 * unreadable or undecryptable file as null, so callers cannot tell damage from absence.
 */
using System;
using System.IO;

namespace MelbeNor.Logic.Helpers
{
    public class EncryptedUserStorage
    {
        private static string storagePath =  Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)+"/Photopose/";

        public static bool SaveFile(string fileName, string data)
        {
            var encryptedData = Encryption.Protect(data);
            var fullPath = Path.Combine(EncryptedUserStorage.storagePath, fileName);
            var fi = new FileInfo(fullPath);
            // Creates the storage folder on first save; an existing folder is left as it is.
            fi.Directory.Create();

            using (StreamWriter outfile = new StreamWriter(fullPath))
            {
                outfile.Write(encryptedData);
            }

            return true;
        }

        public static string LoadFile(string fileName)
        {
            var fullPath = Path.Combine(EncryptedUserStorage.storagePath, fileName);
            
            if (File.Exists(fullPath))
            {
                try
                {
                    using (StreamReader inputFile = new StreamReader(fullPath))
                    {
                        return Encryption.Unprotect(inputFile.ReadToEnd());
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return null;
        }

        public static bool RemoveFile(string fileName)
        {
            var fullPath = Path.Combine(EncryptedUserStorage.storagePath, fileName);

            try
            {
                // File.Delete does not throw for a missing file, so removing a file that was never
                // saved still returns true; other I/O errors return false.
                File.Delete(fullPath);
                return true;
            }
            catch (System.IO.IOException)
            {
            }
            return false;
        }

    }
}
