/*
 * A ToolBar that gives its template's overflow toggle a zero margin and the
 * OverflowPanelBackground brush, or the toolbar's own background when that is null. It also hides
 * itself whenever its Width becomes 0.
 */
using System.Windows.Controls.Primitives;
using System.Windows.Controls;

namespace MTail3.Controls
{
    public class CustomToolBar : ToolBar
    {
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var overflowButton = this.GetTemplateChild("OverflowButton") as ToggleButton;
            if (overflowButton != null)
            {
                // The brush is read only while the template is applied, so a later
                // OverflowPanelBackground change reaches the button only after the template is
                // applied again.
                overflowButton.Background = OverflowPanelBackground ?? this.Background;

                overflowButton.Margin = new System.Windows.Thickness(0);
            }
        }

        public System.Windows.Media.Brush OverflowPanelBackground { get; set; }

        protected override void OnPropertyChanged(System.Windows.DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if(e.Property.Name == "Width" && e.OldValue != e.NewValue)
            {
                // A Width of NaN, as with Auto, is not 0, so the toolbar stays visible; Hidden
                // still takes part in layout.
                if(0 == (double)e.NewValue)
                    this.Visibility = System.Windows.Visibility.Hidden;
                else
                    this.Visibility = System.Windows.Visibility.Visible;
            }
        }
    }
}
