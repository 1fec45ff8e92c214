using System.Collections.Generic;
using System.Windows;

namespace MeldeVel.ChatPop
{
    /// <summary>
    /// The windows that apps pop up, closed when the user changes.
    /// </summary>
    public class PopWindowManager
    {
        public static List<Window> AllPopWindows = new List<Window>();
    }
}
