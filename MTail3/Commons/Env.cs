/*
 * Works out, once per process in the static constructor, which directory the program treats as its
 * root and the executable's path and name parts, then exposes them through read-only static
 * properties. The path is rebuilt from the entry assembly's directory plus a fixed file name. When
 * that directory sits under a system or shared program folder, the root moves to a per-user local
 * application data folder.
 */
using System;
using System.Windows;
using System.Reflection;
using System.IO;

namespace MTail3.Commons
{
    /// <summary>
    /// 環境情報を持つクラスです。
    /// </summary>
    public static class Env
    {
        static Env()
        {
            _rootDir = string.Empty;
            _appFilePath = string.Empty;
            _appFileName = string.Empty;
            _appFileNameWithoutExtension = string.Empty;

            // Only the directory of the entry assembly's location is kept; the file name is then
            // replaced by the fixed executable name, so the name properties never reflect a
            // renamed executable.
            string appFilePath = Assembly.GetEntryAssembly().Location;

            // 実行可能ファイルのディレクトリを取得
            _rootDir = Path.GetDirectoryName(appFilePath);

            // ディレクトリからexeファイルを作る事でショートカットなどからのexeファイル起動でも正しい実行パスを取得する。
            appFilePath = Path.Combine(_rootDir, "MTail3.exe");

            // ルートが［ローカルのユーザ名が反映されないプログラムフォルダ］の場合は[アピケーションデータフォルダに自身の名前を付けたフォルダ]をルートとみなす
            if ((RootDir + "\\").StartsWith(Environment.ExpandEnvironmentVariables("%SystemRoot%") + "\\") ||
                (RootDir + "\\").StartsWith(Environment.ExpandEnvironmentVariables("%ProgramData%") + "\\") ||
                (RootDir + "\\").StartsWith(Environment.ExpandEnvironmentVariables("%ProgramW6432%") + "\\")  ||
                (RootDir + "\\").StartsWith(Environment.ExpandEnvironmentVariables("%ProgramFiles(x86)%") + "\\")
                )
            {
                // A backslash is appended to both sides of each test so that a folder such as
                // C:\Program FilesX does not count as inside C:\Program Files. When a test
                // matches, the root becomes %LOCALAPPDATA%\MTail3, while AppFilePath still points
                // at the install folder.
                _rootDir = Path.Combine(Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%"), Path.GetFileNameWithoutExtension(appFilePath));
            }

            _appFilePath = appFilePath;
            _appFileName = Path.GetFileName(appFilePath);
            _appFileNameWithoutExtension = Path.GetFileNameWithoutExtension(appFilePath);

        }

        static private string _rootDir;
        static private string _appFilePath;
        static private string _appFileName;
        static private string _appFileNameWithoutExtension;

        #region Public アクセス可能プロパティ群
        /// <summary>
        /// 実行可能ファイルがあるディレクトリのパスを取得します。
        /// </summary>
        /// <returns></returns>
        static public string RootDir { get { return _rootDir; } }

        /// <summary>
        /// 実行可能ファイルのフルパスを取得します。
        /// </summary>
        /// <returns></returns>
        static public string AppFilePath { get { return _appFilePath; } }

        /// <summary>
        /// 実行可能ファイルのファイル名を取得します。
        /// </summary>
        /// <returns></returns>
        static public string AppFileName { get { return _appFileName; } }

        /// <summary>
        /// 拡張子を除いた実行可能ファイルのファイル名を取得します。
        /// </summary>
        static public string AppFileNameWithoutExtension { get { return _appFileNameWithoutExtension; } }
        #endregion
    }
}
