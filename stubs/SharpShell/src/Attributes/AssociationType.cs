// Stand-in for SharpShell.Attributes.AssociationType of the SharpShell library.
namespace SharpShell.Attributes
{
    /// <summary>
    /// What kind of shell item a server is associated with.
    /// </summary>
    public enum AssociationType
    {
        None,
        FileExtension,
        ClassOfExtension,
        Class,
        AllFiles,
        AllFilesAndFolders,
        Directory,
        DirectoryBackground,
        Drive,
        UnknownFiles
    }
}
