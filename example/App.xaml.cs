using System.Windows;

namespace ExampleHost
{
    public partial class App : Application
    {
    }
}
