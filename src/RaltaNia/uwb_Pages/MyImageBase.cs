using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

/// <summary>
/// 地图上的标记：图片（按 yaw 旋转）与标签，按实际坐标（y 轴向上）放在 Canvas 上
/// </summary>
public class MyImageBase
{
    private Image m_img = new Image();
    private Label m_lable = new Label();
    private Canvas m_canvas;
    private int m_id, m_kind;   //kind 1 模组（标签显示坐标与角度），2 基站（标签显示ID与坐标）
    private double m_x, m_y, m_z, m_yaw;
    private bool m_yawVisible = true;

    public MyImageBase(int id, double w, double h, int type, Uri img, double x, double y, double z, double yaw, double fontSize, int kind)
    {
        m_id = id;
        m_kind = kind;
        m_lable.FontSize = fontSize;
        //type 为层次：模组标记在基站与轨迹之上
        Panel.SetZIndex(m_img, type);
        Panel.SetZIndex(m_lable, type);
        SetImageSource(img);
        SetImageWH(w, h);
        Move(x, y, z, yaw);
    }

    public void Add(Canvas c)
    {
        m_canvas = c;
        c.Children.Add(m_img);
        c.Children.Add(m_lable);
        Move(m_x, m_y, m_z, m_yaw);
    }

    public void Remove(Canvas c)
    {
        c.Children.Remove(m_img);
        c.Children.Remove(m_lable);
    }

    public void Move(double x, double y, double z, double yaw)
    {
        m_x = x; m_y = y; m_z = z; m_yaw = yaw;
        m_lable.Content = m_kind == 2 ? string.Format("{0}({1},{2},{3})", m_id, x, y, z) : string.Format("({0},{1}) {2}°", x, y, yaw);
        m_img.RenderTransform = new RotateTransform(m_yawVisible ? yaw : 0, m_img.Width / 2, m_img.Height / 2);
        if (m_canvas == null)
            return;
        //canvas 的 y 轴向下
        double top = m_canvas.Height - y - m_img.Height / 2;
        Canvas.SetLeft(m_img, x - m_img.Width / 2);
        Canvas.SetTop(m_img, top);
        Canvas.SetLeft(m_lable, x + m_img.Width / 2);
        Canvas.SetTop(m_lable, top);
    }

    public void SetImageSource(Uri u)
    {
        m_img.Source = new BitmapImage(u);
    }

    public void SetImageWH(double w, double h)
    {
        m_img.Width = w;
        m_img.Height = h;
        Move(m_x, m_y, m_z, m_yaw);
    }

    public void SetLableVisible(bool v)
    {
        m_lable.Visibility = v ? Visibility.Visible : Visibility.Hidden;
    }

    public void SetYawVisible(int v)
    {
        m_yawVisible = v != 0;
        Move(m_x, m_y, m_z, m_yaw);
    }
}
