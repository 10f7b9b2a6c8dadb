using Ignores;

namespace Client.Vault.Dashboard
{
    /// <summary>
    /// A vault as the client's dashboard shows it: its workspace and its ignores.
    /// </summary>
    public interface IDashboardVault
    {
        string Name { get; }

        IIgnores Ignores { get; }
    }
}
