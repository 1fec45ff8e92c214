/*
 * Builds a small modal prompt entirely in code: a wrapping text block above a right-aligned button
 * row. The window has a fixed width of 320, takes its height from its content and opens centered
 * on its owner.
 */
using System.Windows;
using System.Windows.Controls;

namespace MeldeVel.Work.TipWindow
{
    public enum MessageBoxState
    {
        YESANDNO,
        WARRING
    }

    /// <summary>
    /// A message dialog: OK and Cancel for a question, OK alone for a warning. ShowDialog is true
    /// after OK.
    /// </summary>
    public class TipAlert : Window
    {
        public TipAlert(MessageBoxState state, string text, Window owner)
        {
            Owner = owner;
            Title = "提示";
            Width = 320;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            Button ok = new Button { Content = "确定", Width = 70, IsDefault = true };
            // Setting DialogResult closes the window; Cancel needs no handler, because as an
            // IsCancel button it closes the dialog with false, as Escape does.
            ok.Click += (s, e) => DialogResult = true;
            buttons.Children.Add(ok);
            if (state == MessageBoxState.YESANDNO)
            {
                buttons.Children.Add(new Button { Content = "取消", Width = 70, IsCancel = true, Margin = new Thickness(8, 0, 0, 0) });
            }
            StackPanel panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 16) });
            panel.Children.Add(buttons);
            Content = panel;
        }
    }
}
