// Stand-in for the two Telerik controls the client uses, which can't be had: a plain ListBox, and
// a TreeView that reports a new selection as SelectionChanged with itself as the sender.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls
{
    public class RadListBox : ListBox
    {
    }

    public class RadTreeView : TreeView
    {
        public event SelectionChangedEventHandler SelectionChanged;

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            if (SelectionChanged != null)
            {
                IList removed = e.OldValue == null ? new object[0] : new[] { e.OldValue };
                IList added = e.NewValue == null ? new object[0] : new[] { e.NewValue };
                SelectionChanged(this, new SelectionChangedEventArgs(Selector.SelectionChangedEvent, removed, added));
            }
        }
    }
}
