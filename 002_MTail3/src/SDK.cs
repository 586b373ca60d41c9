using System;
using System.Windows;
using System.Windows.Interop;

namespace MTail3
{
    [System.CLSCompliant(false)]
    [Flags]
    public enum SLGP_FLAGS
        : uint
    {
        SHORTPATH = 0x1u,
        UNCPRIORITY = 0x2u,
        RAWPATH = 0x4u, // RAW_PATH
    }

    [System.CLSCompliant(false)]
    [Flags]
    public enum SLR_FLAGS
        : uint
    {
        NO_UI = 0x1u, // flags for IShellLink::Resolve
        ANY_MATCH = 0x2u, // flags for IShellLink::Resolve
        UPDATE = 0x4u, // flags for IShellLink::Resolve
        NOUPDATE = 0x8u, // flags for IShellLink::Resolve
        NOSEARCH = 0x10u, // flags for IShellLink::Resolve
        NOTRACK = 0x20u, // flags for IShellLink::Resolve
        NOLINKINFO = 0x40u, // flags for IShellLink::Resolve
        INVOKE_MSI = 0x80u, // flags for IShellLink::Resolve
        UI_WITH_MSG_PUMP = (NO_UI | 0x100u)
    }
}
