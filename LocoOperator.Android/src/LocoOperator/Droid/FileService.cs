/*
 * Reads, validates and lists files in the device's public Downloads folder, which FolderPath
 * resolves again on every access; Read and GetFiles both work with names relative to that folder.
 */
using Android.OS;
using Contract.Interface;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(LocoOperator.Droid.FileService))]
namespace LocoOperator.Droid
{
    public class FileService : IFileService
    {
        private string FolderPath
        {
            get
            {
                var downloads = Environment.GetExternalStoragePublicDirectory(Environment.DirectoryDownloads);

                return downloads.AbsolutePath;

            }
        }

        // Read an entire file with a task
        public string Read(string pathName)
        {
            // The read runs on a pool thread but Wait blocks the caller until it ends, so the call
            // is synchronous; a missing file surfaces from Wait as an AggregateException rather
            // than a FileNotFoundException.
            var t = Task.Run<string>(() => 
            {
               
                string path = Path.Combine(FolderPath, pathName);

                string data = File.ReadAllText(path); 

                return data;
            });

            t.Wait();

            return t.Result;
        }

        // Make sure a filename meets filename restrictions
        public bool IsValidFileName(string fileName, out string message)
        {
            message = string.Empty;

            // IsNullOrWhiteSpace alone already covers null and empty, and a name made only of
            // spaces is rejected here too.
            if (string.IsNullOrEmpty(fileName) || string.IsNullOrWhiteSpace(fileName))
            {
                message = "File name cannot be empty.";
                return false;
            }

            if (char.IsDigit(fileName[0]))
            {
                message = "File name cannot begin with a digit.";
                return false;
            }

            var invalidFileNameChars = Path.GetInvalidFileNameChars();

            // Characters are checked in the order the platform returns them, so only the first
            // invalid one found is reported.
            foreach (var invalidFileNameChar in invalidFileNameChars)
            {
                if (fileName.Contains(invalidFileNameChar))
                {
                    message = $"File name cannot contain \"{invalidFileNameChar}\".";
                    return false;
                }
            }

            return true;
        }

        public IEnumerable<string> GetFiles(string ext)
        {
            // The comparison is exact and case-sensitive and ext is given without its dot: txt
            // matches notes.txt but not notes.TXT; only the folder's top level is searched and
            // bare file names are returned.
            IEnumerable<string> fileNames = Directory.GetFiles(FolderPath).Where(pn => Path.GetExtension(pn) == "." + ext).Select(pn => Path.GetFileName(pn));

            return fileNames;
        }
    }
}
