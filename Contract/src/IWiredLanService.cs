using System.Collections.Generic;

namespace Contract
{
    /// <summary>
    /// Contract that lists the wired network adapters as strings.
    /// </summary>
    public interface IWiredLanService
    {
        IEnumerable<string> GetAdapters();
    }
}
