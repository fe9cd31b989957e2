namespace TorroRen.Tasks
{
    /// <summary>
    /// Common Tasks
    /// </summary>
    public enum CommonTasks
    {
        /// <summary>
        /// Used as the ID of ConfigurationSetValueTask; reordering changes the underlying numeric
        /// values.
        /// </summary>
        ConfigurationSetValue,
        ConfigurationGetValue
    }
}
