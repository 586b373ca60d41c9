// Stand-in for Xceed.Wpf.AvalonDock, written for this project from its callers: the docking
// library is not served by any package registry. Only the members MTail3 uses are here: a strip
// of closable document tabs over one grid of views, with floating windows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Xceed.Wpf.AvalonDock.Controls;
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock
{
    /// <summary>
    /// Shows every item of DocumentsSource as a tab. Each item's view comes from the DataTemplate
    /// found in resources for the item's type; it is created the first time its tab is shown or
    /// floated, kept in one grid, and from then on only shown or collapsed (or moved whole into a
    /// floating window).
    /// </summary>
    public class DockingManager : Control
    {
        public static readonly DependencyProperty DocumentsSourceProperty = DependencyProperty.Register(
            "DocumentsSource", typeof(IEnumerable), typeof(DockingManager),
            new FrameworkPropertyMetadata(null, (d, e) => ((DockingManager)d).OnDocumentsSourceChanged(e.OldValue as IEnumerable, e.NewValue as IEnumerable)));

        public static readonly DependencyProperty ActiveContentProperty = DependencyProperty.Register(
            "ActiveContent", typeof(object), typeof(DockingManager),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DockingManager)d).OnActiveContentChanged()));

        public static readonly DependencyProperty DocumentHeaderTemplateProperty = DependencyProperty.Register(
            "DocumentHeaderTemplate", typeof(DataTemplate), typeof(DockingManager),
            new FrameworkPropertyMetadata(null, (d, e) => ((DockingManager)d).OnDocumentHeaderTemplateChanged()));

        private readonly DockPanel root = new DockPanel();
        private readonly WrapPanel tabStrip = new WrapPanel();
        private readonly Grid viewGrid = new Grid();
        private readonly DataTemplate defaultHeaderTemplate = CreateDefaultHeaderTemplate();

        private List<DocumentEntry> entries = new List<DocumentEntry>();

        // The docked entry whose view the grid shows. It is the active entry, unless that one floats.
        private DocumentEntry shownEntry;

        // Set while a floating window makes its own item active, so it is not activated again.
        private bool activatedByWindow;

        static DockingManager()
        {
            // No theme style exists for this type, so no template replaces the tree built in code.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DockingManager), new FrameworkPropertyMetadata(typeof(DockingManager)));
        }

        public DockingManager()
        {
            var strip = new Border
            {
                Child = tabStrip,
                Background = SystemColors.ControlBrush,
                BorderBrush = SystemColors.ActiveBorderBrush,
                BorderThickness = new Thickness(0, 0, 0, 1),
            };
            DockPanel.SetDock(strip, Dock.Top);
            root.Children.Add(strip);
            root.Children.Add(viewGrid);
            AddLogicalChild(root);
            AddVisualChild(root);
            Focusable = false;

            // The shown view, if its template could not be found before the manager was in its
            // window, gets one now.
            Loaded += (s, e) => UpdateSelection();
        }

        /// <summary>Raised when the close button of a tab is clicked.</summary>
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

        public IEnumerable DocumentsSource
        {
            get { return (IEnumerable)GetValue(DocumentsSourceProperty); }
            set { SetValue(DocumentsSourceProperty, value); }
        }

        public object ActiveContent
        {
            get { return GetValue(ActiveContentProperty); }
            set { SetValue(ActiveContentProperty, value); }
        }

        public DataTemplate DocumentHeaderTemplate
        {
            get { return (DataTemplate)GetValue(DocumentHeaderTemplateProperty); }
            set { SetValue(DocumentHeaderTemplateProperty, value); }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override IEnumerator LogicalChildren
        {
            get { yield return root; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0) throw new ArgumentOutOfRangeException("index");
            return root;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            root.Measure(constraint);
            return root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            root.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        /// <summary>The layout documents of DocumentsSource, in order, for the serializer.</summary>
        internal List<LayoutDocument> GetLayoutDocuments()
        {
            var result = new List<LayoutDocument>();
            if (DocumentsSource == null) return result;
            foreach (var item in DocumentsSource)
            {
                if (item == null) continue;
                var entry = FindEntry(item);
                var model = entry != null ? entry.Model : new LayoutDocument { Content = item };
                ReadItemInfo(model, item);
                model.IsSelected = ReferenceEquals(item, ActiveContent);
                result.Add(model);
            }

            return result;
        }

        /// <summary>Makes content active without removing a binding on ActiveContent.</summary>
        internal void ActivateContent(object content)
        {
            SetCurrentValue(ActiveContentProperty, content);
        }

        private void OnDocumentsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            var oldNotify = oldValue as INotifyCollectionChanged;
            if (oldNotify != null) oldNotify.CollectionChanged -= OnSourceCollectionChanged;
            var newNotify = newValue as INotifyCollectionChanged;
            if (newNotify != null) newNotify.CollectionChanged += OnSourceCollectionChanged;
            SyncWithSource();
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every kind of change (add, remove, replace, move, reset) is handled by comparing the
            // tabs with the collection as it is now.
            if (Dispatcher.CheckAccess()) SyncWithSource();
            else Dispatcher.BeginInvoke(new Action(SyncWithSource));
        }

        /// <summary>
        /// Brings the tabs in line with DocumentsSource: removes tabs of items that left, creates
        /// tabs for new items and orders the strip like the collection.
        /// </summary>
        private void SyncWithSource()
        {
            var items = new List<object>();
            if (DocumentsSource != null)
            {
                foreach (var item in DocumentsSource)
                {
                    if (item != null && !items.Any(x => ReferenceEquals(x, item))) items.Add(item);
                }
            }

            object active = ActiveContent;
            bool activeRemoved = false;
            foreach (var entry in entries.Where(x => !items.Any(i => ReferenceEquals(i, x.Item))).ToList())
            {
                if (ReferenceEquals(entry.Item, active)) activeRemoved = true;
                RemoveEntry(entry);
            }

            var ordered = new List<DocumentEntry>();
            DocumentEntry added = null;
            foreach (var item in items)
            {
                var entry = FindEntry(item);
                if (entry == null) entry = added = CreateEntry(item);
                ordered.Add(entry);
            }

            entries = ordered;
            tabStrip.Children.Clear();
            foreach (var entry in entries) tabStrip.Children.Add(entry.Header);

            // A removed active item hands over to the last remaining one; with nothing active, a
            // new item becomes active.
            if (activeRemoved) SetCurrentValue(ActiveContentProperty, entries.Count > 0 ? entries[entries.Count - 1].Item : null);
            else if (active == null && added != null) SetCurrentValue(ActiveContentProperty, added.Item);
            UpdateSelection();
        }

        private DocumentEntry CreateEntry(object item)
        {
            var entry = new DocumentEntry { Item = item, Model = new LayoutDocument { Content = item } };
            ReadItemInfo(entry.Model, item);
            var notify = item as INotifyPropertyChanged;
            if (notify != null) notify.PropertyChanged += OnItemPropertyChanged;

            // Tab header: the item shown with DocumentHeaderTemplate, and a close button.
            entry.HeaderPresenter = new ContentPresenter
            {
                Content = item,
                ContentTemplate = DocumentHeaderTemplate ?? defaultHeaderTemplate,
                VerticalAlignment = VerticalAlignment.Center,
            };
            var closeButton = new Button
            {
                Content = "\u00D7",
                ToolTip = "Close",
                Focusable = false,
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Padding = new Thickness(4, 0, 4, 0),
                Margin = new Thickness(4, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
            };
            closeButton.Click += (s, e) => RequestClose(entry);
            var panel = new DockPanel();
            DockPanel.SetDock(closeButton, Dock.Right);
            panel.Children.Add(closeButton);
            panel.Children.Add(entry.HeaderPresenter);
            entry.Header = new Border
            {
                Child = panel,
                Padding = new Thickness(6, 2, 2, 2),
                Margin = new Thickness(0, 2, 2, 0),
                BorderBrush = SystemColors.ActiveBorderBrush,
                BorderThickness = new Thickness(1, 1, 1, 0),
                ContextMenu = CreateHeaderMenu(entry),
            };
            entry.Header.MouseLeftButtonDown += (s, e) => OnHeaderMouseDown(entry, e);

            // View host: its DataContext is the item; the view inside is made when first shown.
            entry.Host = new Border { DataContext = item, Visibility = Visibility.Collapsed };
            viewGrid.Children.Add(entry.Host);
            return entry;
        }

        private ContextMenu CreateHeaderMenu(DocumentEntry entry)
        {
            var floatItem = new MenuItem { Header = "Float" };
            floatItem.Click += (s, e) => FloatEntry(entry);
            var dockItem = new MenuItem { Header = "Dock" };
            dockItem.Click += (s, e) => DockEntry(entry, true);
            var menu = new ContextMenu();
            menu.Items.Add(floatItem);
            menu.Items.Add(dockItem);
            menu.Opened += (s, e) =>
            {
                floatItem.IsEnabled = entry.FloatingWindow == null;
                dockItem.IsEnabled = entry.FloatingWindow != null;
            };
            return menu;
        }

        private void RemoveEntry(DocumentEntry entry)
        {
            var notify = entry.Item as INotifyPropertyChanged;
            if (notify != null) notify.PropertyChanged -= OnItemPropertyChanged;
            if (shownEntry == entry) shownEntry = null;

            var window = entry.FloatingWindow;
            if (window != null)
            {
                // Cleared first, so the window's Closing and Closed handlers leave it alone.
                entry.FloatingWindow = null;
                window.Content = null;
                window.Close();
            }
            else
            {
                viewGrid.Children.Remove(entry.Host);
            }
        }

        /// <summary>Gives the entry its view, made from the item type's DataTemplate the first time one is found.</summary>
        private void EnsureView(DocumentEntry entry)
        {
            if (entry.Host.Child != null) return;
            var template = FindViewTemplate(entry.Item);
            if (template != null) entry.Host.Child = template.LoadContent() as UIElement;
        }

        private DataTemplate FindViewTemplate(object item)
        {
            for (var type = item.GetType(); type != null; type = type.BaseType)
            {
                var template = TryFindResource(new DataTemplateKey(type)) as DataTemplate;
                if (template != null) return template;
            }

            return null;
        }

        private void OnActiveContentChanged()
        {
            UpdateSelection();
            var active = FindEntry(ActiveContent);
            if (!activatedByWindow && active != null && active.FloatingWindow != null) active.FloatingWindow.Activate();
        }

        /// <summary>
        /// Shows the view of the active docked entry and collapses the others; marks the active
        /// model as selected and styles the tab headers (floating tabs in italics).
        /// </summary>
        private void UpdateSelection()
        {
            var active = FindEntry(ActiveContent);
            if (active == null) shownEntry = null;
            else if (active.FloatingWindow == null) shownEntry = active;
            else if (shownEntry == null || shownEntry.FloatingWindow != null || !entries.Contains(shownEntry))
                shownEntry = entries.LastOrDefault(x => x.FloatingWindow == null);

            if (shownEntry != null) EnsureView(shownEntry);
            foreach (var entry in entries)
            {
                entry.Model.IsSelected = entry == active;
                if (entry.FloatingWindow == null) entry.Host.Visibility = entry == shownEntry ? Visibility.Visible : Visibility.Collapsed;
                entry.Header.Background = entry == shownEntry || entry == active ? SystemColors.WindowBrush : SystemColors.ControlBrush;
                TextElement.SetFontStyle(entry.Header, entry.FloatingWindow != null ? FontStyles.Italic : FontStyles.Normal);
            }
        }

        private void OnHeaderMouseDown(DocumentEntry entry, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2 && entry.FloatingWindow == null)
            {
                FloatEntry(entry);
            }
            else
            {
                SetCurrentValue(ActiveContentProperty, entry.Item);
                if (entry.FloatingWindow != null) entry.FloatingWindow.Activate();
            }

            e.Handled = true;
        }

        private void RequestClose(DocumentEntry entry)
        {
            if (!entries.Contains(entry)) return;
            var args = new DocumentClosingEventArgs(entry.Model);
            var handler = DocumentClosing;
            if (handler != null) handler(this, args);
            if (args.Cancel || !entry.Model.CanClose) return;

            var list = DocumentsSource as IList;
            if (list != null && !list.IsReadOnly && !list.IsFixedSize)
            {
                list.Remove(entry.Item);
                SyncWithSource();
            }
        }

        /// <summary>Moves the entry's view host, unchanged, into its own window.</summary>
        private void FloatEntry(DocumentEntry entry)
        {
            if (!entries.Contains(entry)) return;
            if (entry.FloatingWindow != null)
            {
                entry.FloatingWindow.Activate();
                return;
            }

            EnsureView(entry);
            var floating = entry.Item as IFloatingDocument;
            if (floating != null) floating.BeforeFloating();

            viewGrid.Children.Remove(entry.Host);
            entry.Host.Visibility = Visibility.Visible;
            var window = new Window
            {
                Content = entry.Host,
                Width = viewGrid.ActualWidth > 0 ? viewGrid.ActualWidth * 0.7 : 600,
                Height = viewGrid.ActualHeight > 0 ? viewGrid.ActualHeight * 0.7 : 400,
                ShowInTaskbar = false,
            };
            window.SetBinding(Window.TitleProperty, new Binding("Title") { Source = entry.Item, Mode = BindingMode.OneWay });
            var owner = Window.GetWindow(this);
            if (owner != null && new WindowInteropHelper(owner).Handle != IntPtr.Zero)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            window.Activated += (s, e) => OnFloatingWindowActivated(entry, window);
            window.Closing += (s, e) => OnFloatingWindowClosing(entry, window, e);
            window.Closed += (s, e) =>
            {
                // Closed without a cancellable Closing (owner destroyed, application shutdown).
                if (entry.FloatingWindow == window) DockEntry(entry, false);
            };

            entry.FloatingWindow = window;
            window.Show();
            UpdateSelection();
        }

        private void OnFloatingWindowActivated(DocumentEntry entry, Window window)
        {
            if (entry.FloatingWindow != window) return;
            activatedByWindow = true;
            try
            {
                SetCurrentValue(ActiveContentProperty, entry.Item);
            }
            finally
            {
                activatedByWindow = false;
            }
        }

        private void OnFloatingWindowClosing(DocumentEntry entry, Window window, CancelEventArgs e)
        {
            if (entry.FloatingWindow != window) return;

            // A closing window cannot be closed again from its own Closing, so the close is
            // cancelled and the view is docked back (and the window closed) right afterwards.
            e.Cancel = true;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (entry.FloatingWindow == window) DockEntry(entry, true);
            }));
        }

        /// <summary>Moves a floating entry's view host back into the grid and makes it active.</summary>
        private void DockEntry(DocumentEntry entry, bool closeWindow)
        {
            var window = entry.FloatingWindow;
            if (window == null) return;

            entry.FloatingWindow = null;
            window.Content = null;
            viewGrid.Children.Add(entry.Host);
            var floating = entry.Item as IFloatingDocument;
            if (floating != null) floating.AfterFloating();
            if (closeWindow) window.Close();

            SetCurrentValue(ActiveContentProperty, entry.Item);
            UpdateSelection();
        }

        private void OnDocumentHeaderTemplateChanged()
        {
            foreach (var entry in entries) entry.HeaderPresenter.ContentTemplate = DocumentHeaderTemplate ?? defaultHeaderTemplate;
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != "Title" && e.PropertyName != "ContentId") return;
            var entry = FindEntry(sender);
            if (entry != null) ReadItemInfo(entry.Model, entry.Item);
        }

        private DocumentEntry FindEntry(object item)
        {
            return item == null ? null : entries.FirstOrDefault(x => ReferenceEquals(x.Item, item));
        }

        /// <summary>Copies the item's public Title and ContentId properties into its layout document.</summary>
        private static void ReadItemInfo(LayoutDocument model, object item)
        {
            model.Title = ReadStringProperty(item, "Title");
            model.ContentId = ReadStringProperty(item, "ContentId");
        }

        private static string ReadStringProperty(object item, string name)
        {
            var property = item.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(p => p.Name == name && p.CanRead && p.GetIndexParameters().Length == 0);
            var value = property != null ? property.GetValue(item, null) : null;
            return value != null ? value.ToString() : null;
        }

        private static DataTemplate CreateDefaultHeaderTemplate()
        {
            // Used while DocumentHeaderTemplate is not set: the item's Title as text.
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding("Title"));
            var template = new DataTemplate { VisualTree = text };
            template.Seal();
            return template;
        }

        /// <summary>What the manager keeps for one item of DocumentsSource.</summary>
        private sealed class DocumentEntry
        {
            public object Item;
            public LayoutDocument Model;
            public Border Header;
            public ContentPresenter HeaderPresenter;
            public Border Host;
            public Window FloatingWindow;
        }
    }
}
