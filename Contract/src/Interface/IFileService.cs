using System.Collections.Generic;

namespace Contract.Interface
{
    /// <summary>
    /// Contract for reading a file's text by name and listing files by extension.
    /// </summary>
    public interface IFileService
    {
        string Read(string fileName);
        IEnumerable<string> GetFiles(string ext);
    }
}
