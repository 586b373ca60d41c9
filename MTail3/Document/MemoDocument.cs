/*
 * Wraps a memo view model as a dockable document with a fixed content id, title and icon. Before
 * the document floats, its text wrapping is saved and switched off; after floating, the saved mode
 * is put back.
 */
using System;
using Livet.Messaging;
using System.Windows;
using System.Windows.Media.Imaging;

namespace MTail3.Document
{
    public class MemoDocument : AvalonDockUtil.DocumentContent, Xceed.Wpf.AvalonDock.Controls.IFloatingDocument
    {
        #region GUID_MEMO

        public const string GUID_MEMO = "00000000-0000-0000-0000-000000000000";

        #endregion

        #region ViewModel

        MTail3.ViewModel.MemoViewModel m_viewModel;

        public MTail3.ViewModel.MemoViewModel ViewModel
        {
            get { return m_viewModel; }
        }

        #endregion

        /// <summary>
        /// Wrapping mode saved by BeforeFloating. It starts as NoWrap, so AfterFloating without an
        /// earlier BeforeFloating sets NoWrap.
        /// </summary>
        private TextWrapping backup_textWrapping = TextWrapping.NoWrap;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MemoDocument(InteractionMessenger messenger, MTail3.ViewModel.MainWindowViewModel mainModel)
        {
            ContentId = GUID_MEMO;

            // Viewモデル作成
            m_viewModel = new MTail3.ViewModel.MemoViewModel( messenger, mainModel );

            Title = "memo";

            IconSource = new BitmapImage(new Uri("pack://application:,,,/Resources/memo.png"));
        }

        #region IFloatingDocument メンバ

        public void BeforeFloating()
        {
            backup_textWrapping = m_viewModel.TextWrapping;
            // Wrapping stays off only while floating; AfterFloating undoes this.
            m_viewModel.TextWrapping = TextWrapping.NoWrap;
        }

        public void AfterFloating()
        {
            m_viewModel.TextWrapping = backup_textWrapping;
        }

        #endregion
    }
}
