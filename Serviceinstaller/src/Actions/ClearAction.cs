namespace Service.installer.Actions
{
    /// <summary>
    /// not used removed
    /// </summary>
    static class ClearAction
    {
        /// <summary>
        /// Empty body; the "clear" command calls Console.Clear directly.
        /// </summary>
        internal static void Clear()
        {
        }
    }
}
