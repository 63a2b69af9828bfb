/*
 * Lets windows styled from this resource dictionary be dragged by their title bar and closed by
 * their close button, resolving the window through each element's templated parent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;

namespace RaltaNia.Resources
{
    public partial class StylePopWindow : ResourceDictionary
    {
        private void titleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The cast holds only when the sender sits directly in a Window's control template.
            Window win = (Window)((FrameworkElement)sender).TemplatedParent;
            win.DragMove();
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Window win = (Window)((FrameworkElement)sender).TemplatedParent;
            win.Close();
        }
    }
}
