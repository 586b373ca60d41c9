using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using MTail3.Commons;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout.Serialization;

namespace AvalonDockUtil
{
    /// <summary>
    /// ドキュメント群とそのレイアウト（プロファイル）を管理する基底クラス
    /// A profile named LayoutName keeps its files in DataFolder: "&lt;name&gt;.layout" (the docking
    /// layout), "&lt;name&gt;.ini" (its settings) and the folder "&lt;name&gt;" (its launcher).
    /// </summary>
    public abstract class WorkspaceBase : Livet.ViewModel
    {
        private readonly ObservableCollection<DocumentContent> documents = new ObservableCollection<DocumentContent>();
        private DocumentContent activeDocument;
        private string layoutName;

        public static string DataFolder
        {
            // Recomputed from Env.RootDir on every read, so all profile paths follow it.
            get { return Path.Combine(Env.RootDir, "Profiles"); }
        }

        public ObservableCollection<DocumentContent> Documents
        {
            get { return documents; }
        }

        public DocumentContent ActiveDocument
        {
            get { return activeDocument; }
            set { if (activeDocument == value) return; activeDocument = value; RaisePropertyChanged("ActiveDocument"); }
        }

        public string LayoutName
        {
            get { return layoutName; }
            set { if (layoutName == value) return; layoutName = value; RaisePropertyChanged("LayoutName"); }
        }

        public string LayoutFile
        {
            // Derived from LayoutName on each read, so LayoutName must be set before saving or
            // loading.
            get { return Path.Combine(DataFolder, LayoutName + ".layout"); }
        }

        public string SettingFile
        {
            get { return Path.Combine(DataFolder, LayoutName + ".ini"); }
        }

        public string LauncherPath
        {
            get { return GetLauncherPath(LayoutName); }
        }

        public string GetLauncherPath(string profileName)
        {
            return Path.Combine(DataFolder, profileName);
        }

        /// <summary>
        /// contentId が null なら新規、そうでなければ保存されたレイアウトから復元するドキュメントを作る
        /// </summary>
        public abstract DocumentContent NewDocument(string contentId = null);

        /// <summary>
        /// 保存直前のレイアウトXMLに情報を書き足す
        /// </summary>
        protected abstract void ModifySerializedXml(XmlDocument doc);

        /// <summary>
        /// レイアウトのドキュメントが作られた後、保存したXMLから残りを復元する
        /// </summary>
        protected abstract void RestoreDocumentsFromBytes(byte[] bytes);

        /// <summary>
        /// レイアウト読み込みの前処理
        /// </summary>
        protected abstract void InitializeTools();

        public DocumentContent GetDocumentByContentId(string contentId)
        {
            // Returns the first document with the id, or null when none has it.
            return Documents.FirstOrDefault(x => x.ContentId == contentId);
        }

        /// <summary>
        /// 現在のレイアウトを LayoutFile に保存する
        /// </summary>
        public void SaveLayout(DockingManager dockingManager)
        {
            var doc = new XmlDocument();
            using (var stream = new MemoryStream())
            {
                new XmlLayoutSerializer(dockingManager).Serialize(stream);
                // Serialize leaves the stream at its end; without rewinding, Load would find no
                // XML.
                stream.Position = 0;
                doc.Load(stream);
            }
            // Runs on the loaded XmlDocument, so its additions are written to LayoutFile and later
            // reach RestoreDocumentsFromBytes.
            ModifySerializedXml(doc);
            // The Profiles folder may not exist yet on the first save; this does nothing if it
            // does.
            Directory.CreateDirectory(DataFolder);
            doc.Save(LayoutFile);
        }

        /// <summary>
        /// LayoutFile のレイアウトを読み込む（無ければ空のレイアウトで設定だけ復元する）
        /// </summary>
        public void LoadLayout(DockingManager dockingManager)
        {
            InitializeTools();

            byte[] bytes;
            if (File.Exists(LayoutFile))
            {
                bytes = File.ReadAllBytes(LayoutFile);
            }
            else
            {
                // With no saved file the current layout is serialized instead, so the steps below
                // still get valid XML.
                using (var stream = new MemoryStream())
                {
                    new XmlLayoutSerializer(dockingManager).Serialize(stream);
                    bytes = stream.ToArray();
                }
            }

            var serializer = new XmlLayoutSerializer(dockingManager);
            serializer.LayoutSerializationCallback += (s, e) =>
            {
                // Runs once per document in the layout being read; setting e.Content binds the new
                // document to its layout slot.
                var document = NewDocument(e.Model.ContentId);
                document.ContentId = e.Model.ContentId;
                document.Title = e.Model.Title;
                Documents.Add(document);
                e.Content = document;
            };
            using (var stream = new MemoryStream(bytes))
            {
                serializer.Deserialize(stream);
            }

            // Runs last, after the callback has filled Documents for every saved document.
            RestoreDocumentsFromBytes(bytes);
        }

        /// <summary>
        /// ファイルを開くダイアログ。キャンセルなら null
        /// </summary>
        public string[] OpenDialog(string title, bool multiselect)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Title = title, Multiselect = multiselect };
            // ShowDialog returns a nullable bool; false and null both count as cancel.
            return dialog.ShowDialog() == true ? dialog.FileNames : null;
        }

        /// <summary>
        /// はい/いいえの確認ダイアログ
        /// </summary>
        public bool ConfirmDialog(string message, string title)
        {
            return MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }
    }
}
