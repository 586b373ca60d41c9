using System.Windows;
using MTail3.Commons;

namespace MTail3
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Held for the whole run, so a second MTail3 finds it taken and ends after waiting up to
        /// one second.
        /// </summary>
        private CommonMutex mutex = new CommonMutex();

        protected override void OnStartup(StartupEventArgs e)
        {
            // Writing a default log level when the ini file is missing creates it, so later reads
            // see a known value.
            if (!System.IO.File.Exists(IniFile.DefaultAppIniFileName))
                IniFile.WriteString("Common", "LogLevel", "Info");
            Log.SetLogger(logLevel: IniFile.GetString("Common", "LogLevel", "Info"));
            Log.GetInstance().AppStart();

            if (!mutex.Start(false))
            {
                // 多重起動: exit here so the StartupUri window is never shown.
                Log.GetInstance().AppEnd();
                System.Environment.Exit(0);
            }
            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (mutex != null)
                mutex.End();
            base.OnExit(e);
            Log.GetInstance().AppEnd();
        }
    }
}
