/*
 * Builds launcher buttons from the .lnk shortcuts in a folder and starts a shortcut's target when
 * its button is pressed. Load scans the folder, copies each shortcut into a ShellLinkItem, names
 * the button after the file and turns its icon into a WPF image; a shortcut that fails is logged
 * and skipped. ButtonCommand is created lazily and runs ButtonAction. ButtonAction checks that the
 * target exists, maps the show command to a window style and starts the process.
 */
using System;
using System.Diagnostics;
using Livet;
using Livet.Commands;
using Livet.Messaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;

using System.IO;
using System.ComponentModel;
using System.Collections.ObjectModel;

using MTail3.Commons;
using MTail3.Model;
using MTail3.Properties;

namespace MTail3.ViewModel
{
    public class ToolButtonViewModel : ViewModelBase
    {
        /// <summary>
        /// Full path of the .lnk file this button came from, as set by Load.
        /// </summary>
        public string FilePath { get; set; }
        /// <summary>
        /// Filled in both Load modes, unlike the name, link info and icon.
        /// </summary>
        public DateTime LastWriteTime { get; set; }
        public string ButtonName
        {
            get
            { return buttonName; }
            set
            {
                try
                {
                    // Equal values return early, so bindings are not notified for an assignment
                    // that changes nothing.
                    if (buttonName == value)
                        return;
                    buttonName = value;
                    RaisePropertyChanged("ButtonName");
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("例外発生", ex);
                    throw;
                }
            }
        }
        private string buttonName;

        public ImageSource ImageSource
        {
            get
            { return imageSource; }
            set
            {
                try
                {
                    // An unchanged value returns early without raising PropertyChanged.
                    if (imageSource == value)
                        return;
                    imageSource = value;
                    RaisePropertyChanged("ImageSource");
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("例外発生", ex);
                    throw;
                }
            }
        }
        private ImageSource imageSource;

        /// <summary>
        /// Load leaves this null when only the file path and write time are requested, and sets it
        /// otherwise.
        /// </summary>
        public ShellLinkItem LinkInfo { get; set; }

        /// <summary>
        /// Chains with a null messenger, which leaves Messenger as the base class sets it.
        /// </summary>
        public ToolButtonViewModel() : this(null)
        {
        }

        public ToolButtonViewModel(InteractionMessenger messenger = null)
        {
            try
            {
                // Only a non-null messenger replaces the inherited one.
                if (messenger != null)
                {
                    Messenger = messenger;
                }
                // Registers the empty OnDispose with CompositeDisposable as the hook that runs
                // when the view model is disposed.
                CompositeDisposable.Add(new System.Action(OnDispose));
            }
            catch (Exception ex)
            {
                Log.GetInstance().Error("例外発生", ex);
                throw;
            }
        }

        private void OnDispose()
        {
        }


        public System.Windows.Input.ICommand ButtonCommand
        {
            get
            {
                try
                {
                    // The command is created on first access and cached, so every binding receives
                    // the same instance.
                    if (m_buttonCommand == null)
                    {
                        m_buttonCommand = new ViewModelCommand(ButtonAction);
                    }
                    return m_buttonCommand;
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("例外発生", ex);
                    throw;
                }
            }
        }
        private ViewModelCommand m_buttonCommand;

        /// <summary>
        /// Unlike the other members, this method logs failures and does not rethrow, so a failed
        /// launch does not escape the command.
        /// </summary>
        private void ButtonAction()
        {
            try
            {
                // A target that is neither a file nor a folder gets the not-found message.
                if (!File.Exists(LinkInfo.TargetPath) && !Directory.Exists(LinkInfo.TargetPath))
                {
                    MessageBox.Show(MTail3.Properties.Resources.SHORTCUT_TARGET_NOTFOUND);
                    return;
                }
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = LinkInfo.TargetPath;
                psi.Arguments = LinkInfo.Arguments;
                psi.WorkingDirectory = LinkInfo.WorkingDirectory;
                // Only HIDE, MAXIMIZE and MINIMIZE get their own styles; every other show command
                // starts the window as Normal.
                switch (LinkInfo.ShowCommand)
                {
                    case SW.HIDE: psi.WindowStyle = ProcessWindowStyle.Hidden; break;
                    case SW.MAXIMIZE: psi.WindowStyle = ProcessWindowStyle.Maximized; break;
                    case SW.MINIMIZE: psi.WindowStyle = ProcessWindowStyle.Minimized; break;
                    default: psi.WindowStyle = ProcessWindowStyle.Normal; break;
                }
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                Log.GetInstance().Error("例外発生", ex);
            }
        }

        /// <summary>
        /// Returns an empty collection for a missing folder, and otherwise one view model per .lnk
        /// directly in the folder, in the order Directory.GetFiles gives. With
        /// onlyFilePathAndLastWriteTime set, only FilePath and LastWriteTime are filled, and the
        /// name, link details and icon are skipped.
        /// </summary>
        public static ObservableCollection<ToolButtonViewModel> Load(string path, bool onlyFilePathAndLastWriteTime = false)
        {
            try
            {
                var tvmList = new ObservableCollection<ToolButtonViewModel>();
                // ツールディレクトリの読込み
                if (!Directory.Exists(path))
                {
                    return tvmList;
                }
                // TopDirectoryOnly means shortcuts in subfolders are ignored.
                var list = Directory.GetFiles(path, "*.lnk", SearchOption.TopDirectoryOnly);
                foreach (var item in list)
                {
                    // Per-file try: a shortcut that cannot be opened or read is logged and left
                    // out, and the scan goes on with the next file.
                    try
                    {
                        // The shortcut is opened in both modes and disposed at the end of each
                        // iteration.
                        using (ShellLink shellLink = new ShellLink(item))
                        {
                            ToolButtonViewModel tvm = new ToolButtonViewModel();
                            tvm.LastWriteTime = new FileInfo(item).LastWriteTime;
                            tvm.FilePath = item;
                            if (!onlyFilePathAndLastWriteTime)
                            {
                                tvm.ButtonName = Path.GetFileNameWithoutExtension(item);
                                tvm.LinkInfo = new ShellLinkItem
                                {
                                    Description = shellLink.Description
                                    ,
                                    TargetPath = shellLink.TargetPath
                                    ,
                                    Arguments = shellLink.Arguments
                                    ,
                                    WorkingDirectory = shellLink.WorkingDirectory
                                    ,
                                    IconLocation = shellLink.IconLocation
                                    ,
                                    CurrentFile = shellLink.CurrentFile
                                    ,
                                    HotKey = shellLink.HotKey
                                    ,
                                    ShowCommand = shellLink.ShowCommand
                                };
                                // Takes the icon associated with the .lnk file and converts its
                                // handle to a BitmapSource; Int32Rect.Empty converts the whole
                                // icon, and the Icon is disposed right after.
                                using (System.Drawing.Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(item))
                                    tvm.ImageSource = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                            }
                            tvmList.Add(tvm);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.GetInstance().Error("例外発生(処理は継続)", ex);
                    }
                }
                return tvmList;
            }
            catch (Exception ex)
            {
                // Only failures outside the per-file loop reach here, such as listing the folder,
                // and they are rethrown after logging.
                Log.GetInstance().Error("例外発生", ex);
                throw;
            }
        }
    }
}
