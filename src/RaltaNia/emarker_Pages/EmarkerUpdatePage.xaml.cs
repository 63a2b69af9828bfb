using System.Windows.Controls;

namespace RaltaNia.emarker_Pages
{
    /// <summary>
    /// EmarkerUpdatePage.xaml 的交互逻辑：电子标签固件升级，由 C610UpdatePage 以 Device="emarker" 完成
    /// </summary>
    public partial class EmarkerUpdatePage : Page
    {
        public EmarkerUpdatePage()
        {
            InitializeComponent();
        }
    }
}
