namespace DB.Client.Entity
{
    public class Setting : DB.Models.Entity
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Path pattern ignored on every machine.
    /// </summary>
    public class SystemIgnore : DB.Models.Entity
    {
        public string Pattern { get; set; }
    }

    /// <summary>
    /// Path pattern the user chose to ignore.
    /// </summary>
    public class UserIgnore : DB.Models.Entity
    {
        public string Pattern { get; set; }
        public string WorkspaceName { get; set; }
    }
}
