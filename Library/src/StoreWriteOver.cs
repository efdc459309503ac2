namespace Library
{
    public enum StoreWriteOver
    {
        /// <summary>
        /// the user chooses the items to restore
        /// </summary>
        Choose = -1,
        /// <summary>
        /// never overwrites existing files
        /// </summary>
        Never = 0,
        /// <summary>
        /// always overwrites existing files
        /// </summary>
        Always = 1,
        /// <summary>
        /// overwrites existing files older than the archived copy
        /// </summary>
        Update = 2,
        /// <summary>
        /// overwrites existing files newer than the archived copy
        /// </summary>
        Restore = 3,
    }
} // namespace Library
