using System.Windows;

namespace RaltaNia.Tello.Visuals
{
    /// <summary>
    /// 工厂测试的窗口（TelloUpdatePage 只在收尾时关闭它）
    /// </summary>
    public partial class Test : Window
    {
        public Test()
        {
            InitializeComponent();
        }
    }
}
