using System.Windows;

namespace RaltaNia
{
    public partial class App : Application
    {
    }
}
