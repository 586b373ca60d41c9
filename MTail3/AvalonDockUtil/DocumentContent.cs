using System;
using System.Windows.Media;

namespace AvalonDockUtil
{
    /// <summary>
    /// ドッキングマネージャーのタブ１つ分のドキュメント
    /// ContentId identifies the tab in the saved layout; a new document gets a new one.
    /// </summary>
    public abstract class DocumentContent : Livet.ViewModel
    {
        private string title;
        private string toolTip;
        /// <summary>
        /// Each new instance gets a fresh GUID until ContentId is assigned.
        /// </summary>
        private string contentId = Guid.NewGuid().ToString();
        private ImageSource iconSource;

        public string Title
        {
            get { return title; }
            // Setters return early on equal values, so PropertyChanged fires only on a real
            // change; strings compare by value, IconSource by reference.
            set { if (title == value) return; title = value; RaisePropertyChanged("Title"); }
        }

        public string ToolTip
        {
            get { return toolTip; }
            set { if (toolTip == value) return; toolTip = value; RaisePropertyChanged("ToolTip"); }
        }

        public string ContentId
        {
            get { return contentId; }
            set { if (contentId == value) return; contentId = value; RaisePropertyChanged("ContentId"); }
        }

        public ImageSource IconSource
        {
            get { return iconSource; }
            set { if (iconSource == value) return; iconSource = value; RaisePropertyChanged("IconSource"); }
        }
    }
}
