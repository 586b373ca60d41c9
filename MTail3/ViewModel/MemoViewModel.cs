/*
 * Keeps an AvalonEdit memo pane in sync with a memo file on disk. Start launches a background loop
 * that polls the file every 500 ms and pushes newer content into the editor on the UI thread. Each
 * edit schedules a one-second delayed save that writes an encrypted copy and a plain backup. The
 * save and the poll share lastTime under the same two locks, so a save does not come back as a
 * reload. bTextChanging marks editor updates made by the poll, so they do not trigger a save, and
 * a failed read switches the editor to read-only.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Livet;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using MTail3.Commons;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Interop;
using MTail3.Properties;
using Livet.Commands;
using System.Windows.Input;
using System.Windows.Shell;
using ICSharpCode.AvalonEdit;

namespace MTail3.ViewModel
{
	public class MemoViewModel : ViewModelBase
	{
		/// <summary>
		/// Prefixes the message with the file name held in the filepath field, which only gets a
		/// value once FilePath has been read.
		/// </summary>
		public void Debug( string format, params object[] args )
		{
			Log.GetInstance().Debug( "MemoViewModel[" + Path.GetFileName( filepath ) + "]" + String.Format( format, args ) );
		}

        public string FilePath
        {
            get
            {
                // The path is re-read from the ini file on every access and cached in filepath, so
                // a changed setting applies on the next save or poll pass.
                filepath = IniFile.GetString("Common", "MemoFilePath", Path.Combine(Env.RootDir, "memo.txt"));
                return filepath;
            }
        }

        public static string BackupFilePath
        {
            get
            {
                // Receives the unencrypted text on every save, and failures writing it are
                // ignored.
                return Path.Combine(Env.RootDir, "memo_backup.txt");
            }
        }
        string filepath;

        BackgroundWorker memoWatchWorker;

        /// <summary>
        /// Saved files start with this marker followed by the encrypted text. On load, text without
        /// the marker is taken as plain text.
        /// </summary>
        string memoIsEncriptKey = "%mtail3encript%";

        private TextWrapping textWrapping = TextWrapping.Wrap;
        public TextWrapping TextWrapping
        {
            get
            {
                return this.textWrapping;
            }
            set
            {
                try
                {
                    // Raises PropertyChanged only for an actual change.
                    if (this.textWrapping == value)
                        return;
                    this.textWrapping = value;
                    this.RaisePropertyChanged("TextWrapping");
                }
                catch (Exception e)
                {
                    Log.GetInstance().Error("例外発生", e);
                    throw;
                }
            }
        }



        private double fontSize = 11;
        public double FontSize
        {
            get
            {
                return this.fontSize;
            }
            set
            {
                try
                {
                    // Exact comparison, so setting the same size again raises no notification.
                    if (this.fontSize == value) return;

                    this.fontSize = value;
                    this.RaisePropertyChanged("FontSize");
                }
                catch (Exception e)
                {
                    Log.GetInstance().Error("例外発生", e);
                    throw;
                }
            }
        }

        public MemoViewModel()
            : this(null, null)
        {

        }

        private MainWindowViewModel mainModel = null;
        public MainWindowViewModel MainModel
        {
            get
            {
                return this.mainModel;
            }
            set
            {
                try
                {
                    this.mainModel = value;
                    this.RaisePropertyChanged("MainModel");
                }
                catch (Exception e)
                {
                    Log.GetInstance().Error("例外発生", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Registering OnDispose with CompositeDisposable means disposing this view model cancels
        /// the watch loop. The messenger is replaced only when one is passed.
        /// </summary>
        public MemoViewModel(Livet.Messaging.InteractionMessenger messenger = null, MainWindowViewModel mainModel = null)
        {
            try
            {
                this.MainModel = mainModel;

                if (messenger != null)
                {
                    this.Messenger = messenger;
                }
                this.CompositeDisposable.Add(new System.Action(OnDispose));
            }
            catch (Exception e)
            {
                Log.GetInstance().Error("例外発生", e);
                throw;
            }
        }

		/// <summary>
		/// Set by the UI-thread updates that come from the poll, so MemoView_TextChanged skips them
		/// and a reload does not trigger a save.
		/// </summary>
		bool bTextChanging = false;
		object objLockLastTime = new object();

		/// <summary>
		/// MemoView must be assigned before this call, since both the handler and the worker use
		/// it. A second call does nothing while the worker field is set.
		/// </summary>
		public void Start()
		{
			try
			{
				if (memoWatchWorker == null)
				{
					memoWatchWorker = new BackgroundWorker();
					memoWatchWorker.WorkerSupportsCancellation = true;
					memoWatchWorker.DoWork += new DoWorkEventHandler(memoWatchWorker_DoWork);
					memoWatchWorker.RunWorkerAsync();

					this.MemoView.TextChanged += new EventHandler(MemoView_TextChanged);
				}
			}
			catch (Exception e)
			{
				Log.GetInstance().Error("例外発生", e);
				throw;
			}
		}

		/// <summary>
		/// Only requests cancellation. The loop exits at its next CancellationPending check, which
		/// can be after a full pass including the UI invoke.
		/// </summary>
		public void End()
		{
			try
			{
				if (memoWatchWorker != null)
					memoWatchWorker.CancelAsync();
			}
			catch (Exception e)
			{
				Log.GetInstance().Error("例外発生", e);
				throw;
			}
		}

        Timer saveMemoTimer = null;
        object objSaveMemoLock = new object();

		/// <summary>
		/// Debounces saves: each change disposes the pending timer and starts a new one-shot timer
		/// of 1000 ms with no repeat. For example, keys typed 300 ms apart produce one write about
		/// a second after the last key. The text is captured and encrypted at change time, on the
		/// UI thread.
		/// </summary>
		void MemoView_TextChanged(object sender, EventArgs e)
		{
			if (bTextChanging) return;

            // A read-only editor means the last read failed, so no save runs until a later read
            // succeeds.
            if (MemoView.IsReadOnly) return;

			lock (objLockLastTime)	// updateのあいだロックする
			{
                try
                {
                    string textOrg = MemoView.Text;
                    string text = memoIsEncriptKey + Util.Encrypt(textOrg, InitWindow.base64Str, 128);

                    // 他のスレッドが先行して入っていたら削除
                    if (saveMemoTimer != null)
                        saveMemoTimer.Dispose();
                    // 約1秒後(懸念:他の窓で時間がかかる処理を実施している場合にその処理が終わったあとすぐ)に別スレッドで書き込み
                    saveMemoTimer = new Timer(
                        (Object c) =>
                        {
                            try
                            {
                                // Same lock order as the poll loop, objLockLastTime before
                                // objSaveMemoLock.
                                lock (objLockLastTime) lock (objSaveMemoLock)
                                {
                                    try
                                    {
                                        File.WriteAllText(BackupFilePath, textOrg, Encoding.Unicode);
                                    }
                                    catch (Exception)
                                    {
                                    }

                                    File.WriteAllText(FilePath, text, Encoding.Unicode);
                                    FileInfo info = new FileInfo(FilePath);
                                    // Recording the new write time makes the poll see the file as
                                    // not newer, so it skips reloading what was just saved.
                                    lastTime = info.LastWriteTime;
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.GetInstance().Error("例外発生", ex);
                                // Runs on a timer thread, so the message box is marshalled to the
                                // UI dispatcher.
                                Application.Current.Dispatcher.BeginInvoke(new System.Action(() => MessageBox.Show(Resources.MEMOVIEW_FAILED_WRITE, "MTail3")));
                            }

                        },
                    null, 1000, Timeout.Infinite);
                }
                catch (Exception)
                {
                    MessageBox.Show(Resources.MEMOVIEW_FAILED_WRITE, "MTail3");
                }
			}
		}

		DateTime lastTime = DateTime.MinValue;

		private void OnDispose()
		{
			try
			{
				if (memoWatchWorker != null)
					memoWatchWorker.CancelAsync();
			}
			catch (Exception e)
			{
				Log.GetInstance().Error("例外発生", e);
				throw;
			}
		}

		/// <summary>
		/// Each pass either loads newer file content or only confirms access, then reports the
		/// outcome on the UI thread, then sleeps 500 ms.
		/// </summary>
		void memoWatchWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				// Each pass takes objLockLastTime and then objSaveMemoLock, the same order the
				// delayed save uses, so a save and a reload never interleave on lastTime.
				while (!memoWatchWorker.CancellationPending)
				{
					bool bSuccess = false;
					bool bUpdateText = false;
					string updateText = string.Empty;

					// 最初は読み込みたい
					bool firstRead = (lastTime == DateTime.MinValue);

					try
					{
						lock (objLockLastTime)
						{
                            lock (objSaveMemoLock)
                            {
                                // File.OpenWrite creates the file if it is missing and throws if
                                // it cannot be opened for writing. That exception ends the pass
                                // with bSuccess false.
                                using (var fs = File.OpenWrite(FilePath))
                                {
                                }
                            }

							// メモ帳を書き換え
							FileInfo info = new FileInfo(FilePath);
							// On the first pass any existing file is newer than MinValue, so it is
							// always loaded.
							if (info.LastWriteTime > lastTime)
							{
								if (firstRead || true)
								{
                                    string text = File.ReadAllText(FilePath, Encoding.Unicode);

                                    if (text.StartsWith(memoIsEncriptKey))
                                    {
                                        text = text.Remove(0, memoIsEncriptKey.Length);

                                        text = Util.Decrypt(text, InitWindow.base64Str, 128);
                                    }

									bUpdateText = true;
									updateText = text;
									// UIスレッドで(ロック中なので待たない: 入力中のUIスレッドがこのロックを待つ)
									Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
									{
										try
										{
											bTextChanging = true;
											MemoView.Text = text;
										}
										finally
										{
											bTextChanging = false;
										}

										// Setting SizeLimit to 0 and back trims the undo stack, so
										// the initial load cannot be undone back to an empty
										// editor.
										if (lastTime == DateTime.MinValue)
										{
											var undoStackSizeLimit = MemoView.Document.UndoStack.SizeLimit;
											MemoView.Document.UndoStack.SizeLimit = 0;
											MemoView.Document.UndoStack.SizeLimit = undoStackSizeLimit;
										}
									}));
								}
								// Updated even when no text is taken, so the same write time is
								// not processed twice.
								lastTime = info.LastWriteTime;
							}
							bSuccess = true;
						}
					}
					catch (Exception e2)
					{
						Log.GetInstance().Debug("ファイル監視中に例外発生(処理は継続)", e2);
					}

					// UIスレッドで
					Application.Current.Dispatcher.Invoke(new System.Action(() =>
					{
						if (bUpdateText)
						{
							bTextChanging = true;

							try
							{
								MemoView.Text = updateText;

								if (firstRead)
								{
									var undoStackSizeLimit = MemoView.Document.UndoStack.SizeLimit;
									MemoView.Document.UndoStack.SizeLimit = 0;
									MemoView.Document.UndoStack.SizeLimit = undoStackSizeLimit;
								}
							}
							catch (Exception e3)
							{
								Log.GetInstance().Debug("ファイル監視からの読み込み結果を画面反映中に例外発生(処理は継続)", e3);
								bSuccess = false;
							}
							finally
							{
								bTextChanging = false;
							}
						}

						// A success clears read-only, so editing and saving resume once the file
						// becomes readable again.
						if (bSuccess)
						{
							if (MemoView.IsReadOnly)
							{
								MemoView.IsReadOnly = false;
							}
						}
						else
						{
							// The check on IsReadOnly limits the message to the first failure in a
							// run of failures.
							if (!MemoView.IsReadOnly)
							{
								MessageBox.Show(Resources.MEMOVIEW_FAILED_READ, "MTail3");
								// ReadOnlyにして以降はメッセージ出さない
								MemoView.IsReadOnly = true;
							}
						}
					}));

					// Skipping the sleep after cancellation lets End or disposal stop the loop
					// without a further 500 ms wait.
					if (!memoWatchWorker.CancellationPending)
						System.Threading.Thread.Sleep(500);
				}
			}
			catch (Exception ex)
			{
				Log.GetInstance().Error("例外発生", ex);
				throw;
			}
		}

		public TextEditor MemoView { get; set; }

        Livet.Commands.ViewModelCommand m_openEditorCommand;
        /// <summary>
        /// Created once on first access. Opens the memo file with the shell's default program, but
        /// only if the file exists.
        /// </summary>
        public ICommand OpenEditorCommand
        {
            get
            {
                try
                {
                    if (m_openEditorCommand == null)
                    {
                        m_openEditorCommand = new ViewModelCommand(() =>
                        {
                            if (System.IO.File.Exists(FilePath))
                            {
                                Process.Start(FilePath);
                            }
                        }
                        );
                    }
                }
                catch (Exception e)
                {
                    Log.GetInstance().Error("例外発生", e);
                    throw;
                }
                return m_openEditorCommand;
            }
        }

        Livet.Commands.ViewModelCommand m_insertSectionCommand;
		public ICommand InsertSectionCommand
		{
			get
			{
				try
				{
					if ( m_insertSectionCommand == null )
					{
						m_insertSectionCommand = new ViewModelCommand( () =>
						{
							// The separator block replaces any selected text at the caret.
							MemoView.SelectedText = "\r\n/////////////////////////////////////////////////////////////////////////\r\nNEW SECTION\r\n";
							MemoView.SelectionLength = 0;
							MemoView.SelectionStart = MemoView.SelectionStart + MemoView.SelectionLength;
						} );
					}
				}
				catch ( Exception e )
				{
					Log.GetInstance().Error( "例外発生", e );
					throw;
				}
				return m_insertSectionCommand;
			}
		}

    }
}
