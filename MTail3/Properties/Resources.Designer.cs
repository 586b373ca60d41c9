namespace MTail3.Properties {
    
    
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは ResGen または Visual Studio のようなツールを使用して StronglyTypedResourceBuilder
    // クラスによって自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MTail3.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての resource lookup 操作の現在のスレッドの CurrentUICulture
        ///   プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap clear {
            get {
                object obj = ResourceManager.GetObject("clear", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap conv_bin {
            get {
                object obj = ResourceManager.GetObject("conv_bin", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap conv_dec {
            get {
                object obj = ResourceManager.GetObject("conv_dec", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap conv_hex {
            get {
                object obj = ResourceManager.GetObject("conv_hex", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string CREATE_PROFILE_DESCRIPTION {
            get {
                return ResourceManager.GetString("CREATE_PROFILE_DESCRIPTION", resourceCulture);
            }
        }
        
        public static string CREATE_PROFILE_TITLE {
            get {
                return ResourceManager.GetString("CREATE_PROFILE_TITLE", resourceCulture);
            }
        }
        
        public static string DATE_TIME_FORMAT {
            get {
                return ResourceManager.GetString("DATE_TIME_FORMAT", resourceCulture);
            }
        }
        
        public static string DELETE_PROFILE_DESCRIPTION {
            get {
                return ResourceManager.GetString("DELETE_PROFILE_DESCRIPTION", resourceCulture);
            }
        }
        
        public static string DELETE_PROFILE_TITLE {
            get {
                return ResourceManager.GetString("DELETE_PROFILE_TITLE", resourceCulture);
            }
        }
        
        public static System.Drawing.Bitmap deleteprofile {
            get {
                object obj = ResourceManager.GetObject("deleteprofile", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap editor {
            get {
                object obj = ResourceManager.GetObject("editor", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap error {
            get {
                object obj = ResourceManager.GetObject("error", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap filter {
            get {
                object obj = ResourceManager.GetObject("filter", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap highlight {
            get {
                object obj = ResourceManager.GetObject("highlight", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string IMPORT_ERROR_PROFILE_NOTFOUND {
            get {
                return ResourceManager.GetString("IMPORT_ERROR_PROFILE_NOTFOUND", resourceCulture);
            }
        }
        
        public static string IMPORT_PROFILES {
            get {
                return ResourceManager.GetString("IMPORT_PROFILES", resourceCulture);
            }
        }
        
        public static string IMPORT_SUCCESS {
            get {
                return ResourceManager.GetString("IMPORT_SUCCESS", resourceCulture);
            }
        }
        
        public static string INITWINDOW_CANCEL {
            get {
                return ResourceManager.GetString("INITWINDOW_CANCEL", resourceCulture);
            }
        }

        public static string INITWINDOW_INVALIDKEY {
            get {
                return ResourceManager.GetString("INITWINDOW_INVALIDKEY", resourceCulture);
            }
        }
        
        public static string INITWINDOW_LABEL_KEY {
            get {
                return ResourceManager.GetString("INITWINDOW_LABEL_KEY", resourceCulture);
            }
        }
        
        public static string INITWINDOW_REGIST {
            get {
                return ResourceManager.GetString("INITWINDOW_REGIST", resourceCulture);
            }
        }
        
        public static string INITWINDOW_TEXT1 {
            get {
                return ResourceManager.GetString("INITWINDOW_TEXT1", resourceCulture);
            }
        }
        
        public static string INITWINDOW_TEXT2 {
            get {
                return ResourceManager.GetString("INITWINDOW_TEXT2", resourceCulture);
            }
        }

        public static string INSERT_SECTION {
            get {
                return ResourceManager.GetString("INSERT_SECTION", resourceCulture);
            }
        }

        /// <summary>
        ///   System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap launcher {
            get {
                object obj = ResourceManager.GetObject("launcher", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string LINK_FOLDER_TEXTFILE_CONTENT {
            get {
                return ResourceManager.GetString("LINK_FOLDER_TEXTFILE_CONTENT", resourceCulture);
            }
        }
        
        public static string LINK_FOLDER_TEXTFILE_NAME {
            get {
                return ResourceManager.GetString("LINK_FOLDER_TEXTFILE_NAME", resourceCulture);
            }
        }

        public static string LOGVIEW_CLEAR {
            get {
                return ResourceManager.GetString("LOGVIEW_CLEAR", resourceCulture);
            }
        }

        public static string LOGVIEW_FILTER {
            get {
                return ResourceManager.GetString("LOGVIEW_FILTER", resourceCulture);
            }
        }

        public static string LOGVIEW_HIDDEN {
            get {
                return ResourceManager.GetString("LOGVIEW_HIDDEN", resourceCulture);
            }
        }

        public static string LOGVIEW_HIGHLIGHT {
            get {
                return ResourceManager.GetString("LOGVIEW_HIGHLIGHT", resourceCulture);
            }
        }
        
        public static string LOGVIEW_NEXT {
            get {
                return ResourceManager.GetString("LOGVIEW_NEXT", resourceCulture);
            }
        }
        
        public static string LOGVIEW_PENDING_FULL {
            get {
                return ResourceManager.GetString("LOGVIEW_PENDING_FULL", resourceCulture);
            }
        }

        public static string LOGVIEW_STOP {
            get {
                return ResourceManager.GetString("LOGVIEW_STOP", resourceCulture);
            }
        }
        
        public static string LOGVIEW_WRAP {
            get {
                return ResourceManager.GetString("LOGVIEW_WRAP", resourceCulture);
            }
        }
        
        public static string MAINVIEW_ADD_TO_LAUNCHER {
            get {
                return ResourceManager.GetString("MAINVIEW_ADD_TO_LAUNCHER", resourceCulture);
            }
        }

        public static string MAINVIEW_CREATE_NEW_PROFILE {
            get {
                return ResourceManager.GetString("MAINVIEW_CREATE_NEW_PROFILE", resourceCulture);
            }
        }
        
        public static string MAINVIEW_DELETE_PROFILE {
            get {
                return ResourceManager.GetString("MAINVIEW_DELETE_PROFILE", resourceCulture);
            }
        }
        
        public static string MAINVIEW_IMPORT_PROFILE {
            get {
                return ResourceManager.GetString("MAINVIEW_IMPORT_PROFILE", resourceCulture);
            }
        }
        
        public static string MAINVIEW_MEMO {
            get {
                return ResourceManager.GetString("MAINVIEW_MEMO", resourceCulture);
            }
        }
        
        public static string MAINVIEW_OPEN_LOGFILE {
            get {
                return ResourceManager.GetString("MAINVIEW_OPEN_LOGFILE", resourceCulture);
            }
        }

        public static string MAINVIEW_PLACE_HOLDER_TARGET_DIR {
            get {
                return ResourceManager.GetString("MAINVIEW_PLACE_HOLDER_TARGET_DIR", resourceCulture);
            }
        }

        public static string MAINVIEW_PLACE_HOLDER_TARGET_EXT {
            get {
                return ResourceManager.GetString("MAINVIEW_PLACE_HOLDER_TARGET_EXT", resourceCulture);
            }
        }

        public static string MAINVIEW_PLACE_HOLDER_TITLE_REMOVE_PATTERN {
            get {
                return ResourceManager.GetString("MAINVIEW_PLACE_HOLDER_TITLE_REMOVE_PATTERN", resourceCulture);
            }
        }
        
        public static string MAINVIEW_PROFILE_LABEL {
            get {
                return ResourceManager.GetString("MAINVIEW_PROFILE_LABEL", resourceCulture);
            }
        }

        public static string MAINVIEW_STATUSBAR {
            get {
                return ResourceManager.GetString("MAINVIEW_STATUSBAR", resourceCulture);
            }
        }
        
        public static string MAINVIEW_TARGET_DIR {
            get {
                return ResourceManager.GetString("MAINVIEW_TARGET_DIR", resourceCulture);
            }
        }
        
        public static string MAINVIEW_TARGET_EXT {
            get {
                return ResourceManager.GetString("MAINVIEW_TARGET_EXT", resourceCulture);
            }
        }
        
        public static string MAINVIEW_TARGET_OPEN {
            get {
                return ResourceManager.GetString("MAINVIEW_TARGET_OPEN", resourceCulture);
            }
        }
        
        public static string MAINVIEW_TITLE_REMOVE_PATTERN {
            get {
                return ResourceManager.GetString("MAINVIEW_TITLE_REMOVE_PATTERN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap MDesktop {
            get {
                object obj = ResourceManager.GetObject("MDesktop", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap memo {
            get {
                object obj = ResourceManager.GetObject("memo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string MEMOVIEW_FAILED_READ {
            get {
                return ResourceManager.GetString("MEMOVIEW_FAILED_READ", resourceCulture);
            }
        }
        
        public static string MEMOVIEW_FAILED_WRITE {
            get {
                return ResourceManager.GetString("MEMOVIEW_FAILED_WRITE", resourceCulture);
            }
        }
        
        public static string MEMOVIEW_UPDATED {
            get {
                return ResourceManager.GetString("MEMOVIEW_UPDATED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap menu {
            get {
                object obj = ResourceManager.GetObject("menu", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string MENU_ITEM_ADD_TO_LAUNCHER {
            get {
                return ResourceManager.GetString("MENU_ITEM_ADD_TO_LAUNCHER", resourceCulture);
            }
        }
        
        public static string MENU_ITEM_CHANGE_MEMO {
            get {
                return ResourceManager.GetString("MENU_ITEM_CHANGE_MEMO", resourceCulture);
            }
        }
        
        public static string MENU_ITEM_IMPORT_PROFILE {
            get {
                return ResourceManager.GetString("MENU_ITEM_IMPORT_PROFILE", resourceCulture);
            }
        }
        
        public static string MENU_ITEM_MDESKTOP_SETTING {
            get {
                return ResourceManager.GetString("MENU_ITEM_MDESKTOP_SETTING", resourceCulture);
            }
        }
        
        public static string MENU_ITEM_MEMO {
            get {
                return ResourceManager.GetString("MENU_ITEM_MEMO", resourceCulture);
            }
        }
        
        public static string MENU_ITEM_MOVE_CLOCK_WINDOW {
            get {
                return ResourceManager.GetString("MENU_ITEM_MOVE_CLOCK_WINDOW", resourceCulture);
            }
        }
        
        public static string MENU_ITEM_SAMPLE_HIGHLIGHT_PATTERN {
            get {
                return ResourceManager.GetString("MENU_ITEM_SAMPLE_HIGHLIGHT_PATTERN", resourceCulture);
            }
        }
        
        public static string MENU_ITEM_SHOW_CLOCK_WINDOW {
            get {
                return ResourceManager.GetString("MENU_ITEM_SHOW_CLOCK_WINDOW", resourceCulture);
            }
        }
        
        public static string MENU_ITEM_STATUSBAR {
            get {
                return ResourceManager.GetString("MENU_ITEM_STATUSBAR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   System.Drawing.Icon 型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Icon MTail {
            get {
                object obj = ResourceManager.GetObject("MTail", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap MTail3 {
            get {
                object obj = ResourceManager.GetObject("MTail3", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap MTail3Check {
            get {
                object obj = ResourceManager.GetObject("MTail3Check", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap mtail3mini {
            get {
                object obj = ResourceManager.GetObject("mtail3mini", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap MTail3Transparent {
            get {
                object obj = ResourceManager.GetObject("MTail3Transparent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string NEW_PROFILE_NAME {
            get {
                return ResourceManager.GetString("NEW_PROFILE_NAME", resourceCulture);
            }
        }
        
        public static string NEW_VERSION_MESSAGE {
            get {
                return ResourceManager.GetString("NEW_VERSION_MESSAGE", resourceCulture);
            }
        }

        public static System.Drawing.Bitmap newprofile {
            get {
                object obj = ResourceManager.GetObject("newprofile", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap next {
            get {
                object obj = ResourceManager.GetObject("next", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap open {
            get {
                object obj = ResourceManager.GetObject("open", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string OPEN_EDITOR {
            get {
                return ResourceManager.GetString("OPEN_EDITOR", resourceCulture);
            }
        }
        
        public static string OPEN_FOLDER {
            get {
                return ResourceManager.GetString("OPEN_FOLDER", resourceCulture);
            }
        }
        

        public static System.Drawing.Bitmap openfiles {
            get {
                object obj = ResourceManager.GetObject("openfiles", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap openfolder {
            get {
                object obj = ResourceManager.GetObject("openfolder", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap script {
            get {
                object obj = ResourceManager.GetObject("script", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap section {
            get {
                object obj = ResourceManager.GetObject("section", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string SHORTCUT_TARGET_NOTFOUND {
            get {
                return ResourceManager.GetString("SHORTCUT_TARGET_NOTFOUND", resourceCulture);
            }
        }

        public static System.Drawing.Bitmap stop {
            get {
                object obj = ResourceManager.GetObject("stop", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap time {
            get {
                object obj = ResourceManager.GetObject("time", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap trim {
            get {
                object obj = ResourceManager.GetObject("trim", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap wrapping {
            get {
                object obj = ResourceManager.GetObject("wrapping", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
