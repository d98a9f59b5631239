/*
 * Stand-in for the WpfAnimatedGif package (ImageBehavior), which the NuGet feed here does not serve.
 * It shows the first frame of the image without animating it.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace WpfAnimatedGif
{
    public static class ImageBehavior
    {
        /// <summary>
        /// Shows the image's first frame in the Image control; null clears it.
        /// </summary>
        public static void SetAnimatedSource(Image image, ImageSource? value)
        {
            image.Source = value;
        }
    }
}
