/*
 * Main WPF window code-behind; its constructor only loads the layout declared in the window's
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuickenConverter
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
