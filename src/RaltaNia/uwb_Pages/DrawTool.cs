using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

public class DrawTool
{
    /// <summary>
    /// 选择地图图片，复制到程序目录并设为 canvas 背景；返回图片的相对路径，取消时返回 null
    /// </summary>
    public static string loadPictures(Canvas canvas, out double w, out double h)
    {
        w = h = 0;
        OpenFileDialog OFD = new OpenFileDialog();
        OFD.Filter = "Image Files(*.png;*.jpg;*.bmp)|*.png;*.jpg;*.jpeg;*.bmp";
        if (OFD.ShowDialog() != true)
            return null;
        string path = Path.GetFileName(OFD.FileName);
        if (!string.Equals(Path.GetFullPath(path), OFD.FileName, StringComparison.OrdinalIgnoreCase))
            File.Copy(OFD.FileName, path, true);
        BitmapImage bitmap = new BitmapImage();
        bitmap.BeginInit();
        bitmap.CacheOption = BitmapCacheOption.OnLoad;
        bitmap.UriSource = new Uri(Path.GetFullPath(path));
        bitmap.EndInit();
        w = bitmap.Width;
        h = bitmap.Height;
        canvas.Background = new ImageBrush(bitmap);
        return path;
    }
}
