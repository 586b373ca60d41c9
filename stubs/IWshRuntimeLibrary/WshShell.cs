// Stand-in for the IWshRuntimeLibrary COM interop assembly (Windows Script Host), written for this
// project from its callers: a Linux build cannot import the COM library. It hands on to Windows'
// own "WScript.Shell" object, late-bound.
using System;
using System.Reflection;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// A shortcut (.lnk) file; Save writes it.
    /// </summary>
    public interface IWshShortcut
    {
        string Description { get; set; }
        string Hotkey { get; set; }
        string TargetPath { get; set; }
        string Arguments { get; set; }
        void Save();
    }

    public class WshShell
    {
        private readonly object shell;

        public WshShell()
        {
            shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true));
        }

        /// <summary>
        /// Opens the shortcut at pathLink, or a new one that Save creates there.
        /// </summary>
        public object CreateShortcut(string pathLink)
        {
            return new Shortcut(Invoke(shell, "CreateShortcut", BindingFlags.InvokeMethod, pathLink));
        }

        private static object Invoke(object target, string name, BindingFlags flags, params object[] args)
        {
            return target.GetType().InvokeMember(name, flags, null, target, args);
        }

        private class Shortcut : IWshShortcut
        {
            private readonly object link;

            public Shortcut(object link)
            {
                this.link = link;
            }

            public string Description { get { return Get("Description"); } set { Set("Description", value); } }
            public string Hotkey { get { return Get("Hotkey"); } set { Set("Hotkey", value); } }
            public string TargetPath { get { return Get("TargetPath"); } set { Set("TargetPath", value); } }
            public string Arguments { get { return Get("Arguments"); } set { Set("Arguments", value); } }

            public void Save()
            {
                Invoke(link, "Save", BindingFlags.InvokeMethod);
            }

            private string Get(string name)
            {
                return (string)Invoke(link, name, BindingFlags.GetProperty);
            }

            private void Set(string name, string value)
            {
                Invoke(link, name, BindingFlags.SetProperty, value);
            }
        }
    }
}
