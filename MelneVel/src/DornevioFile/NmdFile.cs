namespace MelneVel.DornevioFile
{
    /// <summary>
    /// A file taking part in a delta transfer: its path and its size in bytes.
    /// </summary>
    public class NmdFile
    {
        public string Path { get; set; }

        public long Size { get; set; }

        public NmdFile() { }

        public NmdFile(string path)
        {
            Path = path;
            Size = new System.IO.FileInfo(path).Length;
        }
    }
}
