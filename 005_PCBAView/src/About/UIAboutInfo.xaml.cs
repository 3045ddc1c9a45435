/*
 * WPF user control code-behind that does nothing beyond loading its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace PCBA.View.About
{
    /// <summary>
    /// UIAboutInfo.xaml 的交互逻辑
    /// </summary>
    public partial class UIAboutInfo : UserControl
    {
        public UIAboutInfo()
        {
            // Without this call, the children declared in the XAML are never created.
            InitializeComponent();
        }
    }
}
