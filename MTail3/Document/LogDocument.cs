using System;
using AvalonDockUtil;
using System.Windows;
using MTail3.Document;
using MTail3.ViewModel;
using Livet.Messaging;
using System.IO;
using MTail3.Commons;
using System.ComponentModel;
using ICSharpCode.AvalonEdit.Document;

namespace MTail3.Document
{
	public class LogDocument : DocumentContent
	{
		private LogViewModel m_viewModel;

		public LogViewModel ViewModel
		{
			get
			{
				return m_viewModel;
			}
		}

		public LogDocument(InteractionMessenger messenger, MainWindowViewModel mainModel)
		{
			this.m_viewModel = new LogViewModel(messenger, mainModel);
			// Title and tooltip are recomputed only when FilePath or TitleRemovePattern changes;
			// every other property change returns here.
			this.m_viewModel.PropertyChanged += (o, e) =>
					{
						try
						{
							if (e.PropertyName != "FilePath" && e.PropertyName != "TitleRemovePattern")
							{
								return;
							}
							string title = Path.GetFileName(this.m_viewModel.FilePath);
							// Any exception from a pattern stops the remaining removals, but the
							// title still takes whatever was stripped before it.
							try
							{
								if (!string.IsNullOrEmpty(this.m_viewModel.TitleRemovePattern))
								{
									// TitleRemovePattern holds several regexes separated by '/',
									// applied in order to the file name. Empty pieces are skipped,
									// so "a//b" removes a, then b.
									string[] patterns = this.m_viewModel.TitleRemovePattern.Split('/');
									foreach (string pattern in patterns)
									{
										if (!string.IsNullOrEmpty(pattern))
										{
											title = System.Text.RegularExpressions.Regex.Replace(title, pattern, string.Empty);
										}
									}
								}
							}
							catch (Exception)
							{
							}
							Title = title;
							ToolTip = this.m_viewModel.FilePath;
						}
						catch (Exception e2)
						{
							Log.GetInstance().Error("例外発生", e2);
							throw;
						}
					};

		}
	}
}
