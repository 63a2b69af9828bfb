using System.Windows.Controls;

namespace RaltaNia.uwb_Pages
{
    /// <summary>
    /// UWBCheckIDPage.xaml 的交互逻辑：UWB 版本及CPU ID查询：同电调查询页，设备为 uwb
    /// </summary>
    public partial class UWBCheckIDPage : Page
    {
        public UWBCheckIDPage()
        {
            InitializeComponent();
        }
    }
}
