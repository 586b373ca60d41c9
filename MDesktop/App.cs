using System.Linq;
using System.Windows;
using MTail3.Commons;

namespace MDesktop
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Set only from the "-all" argument of a shortcut launch; read by MainWindow to choose
        /// between the whole virtual desktop and the primary screen.
        /// </summary>
        public static bool modeAllScreen = false;

        protected override void OnStartup(StartupEventArgs e)
        {
            // Writing a default log level when the ini file is missing creates it, so later reads
            // see a known value.
            if (!System.IO.File.Exists(IniFile.DefaultAppIniFileName))
                IniFile.WriteString("Common", "LogLevel", "Info");
            Log.SetLogger(logLevel: IniFile.GetString("Common", "LogLevel", "Info"));
            Log.GetInstance().AppStart();

            // Any launch without "-show" runs the setup dialog instead of the preview, then exits
            // the process.
            var shortcutStart = e.Args.Length >= 1 && e.Args.Contains("-show");
            if (shortcutStart)
                modeAllScreen = e.Args.Contains("-all");
            else
            {
                // show setting window
                SettingWindow win = new SettingWindow();
                // The hotkey lives on this Start Menu shortcut; the stored key is shown only while
                // the link still exists.
                var link = System.Environment.ExpandEnvironmentVariables("%APPDATA%\\Microsoft\\Windows\\Start Menu\\Programs\\MDesktop.lnk");
                if (System.IO.File.Exists(link))
                    win.ShortcutKey = IniFile.GetString("MDesktop", "ShortcutKey", string.Empty);
                win.AllScreen = IniFile.GetBool("MDesktop", "AllScreen", false);
                // Clearing MainWindow keeps the dialog from becoming the main window, whose
                // closing could end the application before the settings are saved.
                Current.MainWindow = null;
                win.ShowDialog();
                if(win.Result)
                {
                    try
                    {
                        IniFile.WriteBool("MDesktop", "AllScreen", win.AllScreen);
                        if (string.IsNullOrEmpty(win.ShortcutKey))
                        {
                            // An empty key removes the shortcut, and with it the hotkey.
                            System.IO.File.Delete(link);
                            IniFile.WriteString("MDesktop", "ShortcutKey", string.Empty);
                        }
                        else
                        {
                            IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                            IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(link);
                            shortcut.Description = System.IO.Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly().Location);
                            shortcut.Hotkey = win.ShortcutKey;
                            shortcut.TargetPath = System.Reflection.Assembly.GetEntryAssembly().Location;
                            // The shortcut relaunches this executable with "-show", adding "-all"
                            // when the multi-screen option is set.
                            shortcut.Arguments = "-show";
                            if (win.AllScreen)
                                shortcut.Arguments += " -all";
                            shortcut.Save();
                            // The key is recorded only after Save succeeds, so the ini never names
                            // a hotkey the shortcut lacks.
                            IniFile.WriteString("MDesktop", "ShortcutKey", win.ShortcutKey);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        MessageBox.Show(ex.Message, "MDesktop shortcut setting");
                    }
                }
                // Exit here so the StartupUri window is never shown for a setup run.
                System.Environment.Exit(0);
            }
            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            Log.GetInstance().AppEnd();
        }
    }
}
