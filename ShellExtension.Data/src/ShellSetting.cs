namespace ShellExtension.Data
{
    /// <summary>
    /// A row of the ShellSetting table: a named text value for the shell extensions.
    /// </summary>
    public class ShellSetting
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
