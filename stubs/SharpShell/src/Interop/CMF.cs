// Stand-in for SharpShell.Interop.CMF of the SharpShell library (the flags Explorer passes to
// IContextMenu.QueryContextMenu).
using System;

namespace SharpShell.Interop
{
    [Flags]
    public enum CMF : uint
    {
        CMF_NORMAL = 0x00000000,
        CMF_DEFAULTONLY = 0x00000001,
        CMF_VERBSONLY = 0x00000002,
        CMF_EXPLORE = 0x00000004
    }
}
