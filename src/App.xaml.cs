using System.Windows;

namespace MultiBackgrounds
{
    public partial class App : Application
    {
    }
}
