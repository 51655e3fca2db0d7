using System.Windows;
using System.Windows.Markup;
namespace QuickenConverter
{
    public partial class App : Application
    {
    }
}
