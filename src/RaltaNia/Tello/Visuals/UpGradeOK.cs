using System.Windows;

namespace RaltaNia.Tello.Visuals
{
    /// <summary>
    /// esp32 控制板刷写成功的提示
    /// </summary>
    public partial class UpGradeOK : Window
    {
        public UpGradeOK()
        {
            InitializeComponent();
        }

        private void OnBtnClose(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
