using System.Windows;

namespace Ralleria.VOCALOID
{
    public partial class App : Application
    {
    }
}
