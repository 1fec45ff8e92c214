/*
 * Declares three empty user controls with no behavior of their own.
 */
using System.Windows.Controls;

namespace MeldeVel.Work.DragView
{
    public class ItemEditPanel : UserControl
    {
    }

    public class ItemEditPanelForDx : UserControl
    {
    }

    public class DragEditItem : UserControl
    {
    }
}
