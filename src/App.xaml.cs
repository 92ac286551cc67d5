using System.Windows;

namespace Audio_Splitter
{
    public partial class App : Application
    {
    }
}
