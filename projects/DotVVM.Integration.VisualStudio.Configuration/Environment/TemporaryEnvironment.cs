/*
 * Manages per-session folders under a DotVVM folder in the system temporary directory.
 * GetTempFolder builds the session path, CreateTempFolder creates that folder when it is absent,
 * and CleanUp deletes it together with its contents. CleanUp swallows every exception, so a locked
 * folder or one that is already gone produces no error.
 */
using System;
using System.IO;

namespace DotVVM.Integration.VisualStudio.Configuration.Environment
{

    public class TemporaryEnvironment
    {
        private string TempFolder = Path.Combine(Path.GetTempPath(), "DotVVM");

        public string GetTempFolder(string sessionFolder)
        {
            return Path.Combine(TempFolder, sessionFolder);
        }

        public void CreateTempFolder(string sessionFolder)
        {
            if (!Directory.Exists(Path.Combine(TempFolder, sessionFolder)))
            {
                Directory.CreateDirectory(Path.Combine(TempFolder, sessionFolder));
            }
        }

        public void CleanUp(string sessionFolder)
        {

            try
            {
                if (Directory.Exists(GetTempFolder(sessionFolder)))
                {
                    Directory.Delete(GetTempFolder(sessionFolder), true);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
