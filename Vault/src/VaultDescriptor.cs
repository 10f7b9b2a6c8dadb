using Logging;

namespace Vault
{
    /// <summary>
    /// What a vault is created from: the workspace it belongs to and the logs it writes to.
    /// </summary>
    public class VaultDescriptor
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public LogGroup Logs { get; set; }
    }
}
