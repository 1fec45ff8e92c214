using System.Windows;

namespace MeldeVel
{
    public partial class App : Application
    {
    }
}
