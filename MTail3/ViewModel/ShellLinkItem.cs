/*
 * Holds the fields read from a Windows shortcut (.lnk) file, such as its target, arguments,
 * working directory, icon, hot key and show command, with no behavior of its own.
 */
using System.Windows.Forms;

namespace MTail3.ViewModel
{
    public class ShellLinkItem
    {
        public System.String Description { get; set; }

        public System.String TargetPath { get; set; }

        public System.String Arguments { get; set; }

        public System.String WorkingDirectory { get; set; }

        public IconLocation IconLocation { get; set; }

        public System.String CurrentFile { get; set; }

        public Keys HotKey { get; set; }

        public SW ShowCommand { get; set; }
    }
}
