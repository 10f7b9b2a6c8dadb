namespace MelneVel.DornevioFile
{
    /// <summary>
    /// One step of a delta: either copy <see cref="BlockCount"/> blocks of the old file from
    /// <see cref="BlockIndex"/> on, or, when <see cref="Data"/> is set, write these new bytes.
    /// </summary>
    public class NmdDeltaInstruction
    {
        public long BlockIndex { get; set; }

        public int BlockCount { get; set; }

        public byte[] Data { get; set; }

        public bool IsCopy => Data == null;
    }
}
