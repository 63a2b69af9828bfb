using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

public class ControlToImage
{
    /// <summary>
    /// 把控件画成位图，存为 png 文件
    /// </summary>
    public static RenderTargetBitmap ImageSave(FrameworkElement c, string file)
    {
        //经 VisualBrush 绘制，控件在父容器中的偏移（滚动）不影响结果
        Rect rect = new Rect(0, 0, c.ActualWidth, c.ActualHeight);
        DrawingVisual dv = new DrawingVisual();
        using (DrawingContext dc = dv.RenderOpen())
            dc.DrawRectangle(new VisualBrush(c), null, rect);
        RenderTargetBitmap bmp = new RenderTargetBitmap((int)rect.Width, (int)rect.Height, 96, 96, PixelFormats.Pbgra32);
        bmp.Render(dv);
        PngBitmapEncoder encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bmp));
        using (FileStream fs = File.Create(file))
            encoder.Save(fs);
        return bmp;
    }
}
