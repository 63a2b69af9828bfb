using System.Windows.Controls;

namespace RaltaNia.emarker_Pages
{
    /// <summary>
    /// EmarkerCheckIDPage.xaml 的交互逻辑：电子标签版本及CPU ID查询：同电调查询页，设备为 emarker
    /// </summary>
    public partial class EmarkerCheckIDPage : Page
    {
        public EmarkerCheckIDPage()
        {
            InitializeComponent();
        }
    }
}
