using System.Windows;

namespace WelvoRo
{
    public partial class App : Application
    {
    }
}
