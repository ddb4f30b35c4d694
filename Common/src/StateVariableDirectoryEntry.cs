namespace Common
{
    /// <summary>
    /// Helper for linking display names to GUid values
    /// </summary>
    public struct StateVariableDirectoryEntry
    {
        /// <summary>
        /// As a struct, an entry is copied on assignment, and a default one has both fields null.
        /// </summary>
        public string DisplayName;

        public string UUid;        
    }
}
