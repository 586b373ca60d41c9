using System;
using System.Windows;
using MTail3.Commons;

namespace MTail3
{
    /// <summary>
    /// 登録キーの確認ウィンドウ（MTail3 と MDesktop の起動時チェック）
    /// </summary>
    public partial class InitWindow : Window
    {
        /// <summary>
        /// プログラム固有の鍵文字列（登録キーの確認とメモの暗号化に使う）
        /// </summary>
        public static readonly string base64Str = "I90bQbDHwr7TcI7zbGUIHf7cZr5Kh0de";

        private const string INI_SECTION = "InitWindow";
        private const string INI_KEY = "Key";

        private bool registered = false;

        /// <summary>
        /// iniの登録キーが正しければすぐ戻る。そうでなければ登録ウィンドウを出し、
        /// 登録されずに閉じられたらプログラムを終了する。
        /// </summary>
        public static void Start()
        {
            if (IsValidKey(IniFile.GetString(INI_SECTION, INI_KEY, string.Empty)))
                return;

            var win = new InitWindow();
            win.ShowDialog();
            if (!win.registered)
            {
                Log.GetInstance().AppEnd();
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// A key passes when it decrypts with base64Str to the text "MTail3".
        /// </summary>
        private static bool IsValidKey(string key)
        {
            try
            {
                return Util.Decrypt(key, base64Str, 128) == "MTail3";
            }
            catch (Exception)
            {
                return false;
            }
        }

        public InitWindow()
        {
            InitializeComponent();
            tbKey.Focus();
        }

        private void bnRegist_Click(object sender, RoutedEventArgs e)
        {
            var key = tbKey.Text.Trim();
            if (!IsValidKey(key))
            {
                MessageBox.Show(this, MTail3.Properties.Resources.INITWINDOW_INVALIDKEY, Title);
                return;
            }
            IniFile.WriteString(INI_SECTION, INI_KEY, key);
            registered = true;
            Close();
        }
    }
}
