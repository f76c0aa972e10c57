// Stand-in for the Xamarin.FFImageLoading.Forms and .Transformations packages: an image view that keeps
// its source (a URL or a bundled icon name), shown on the device stand-in's screen by source. Only the
// members the app calls.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace FFImageLoading.Work
{
    public interface ITransformation
    {
    }
}

namespace FFImageLoading.Transformations
{
    /// <summary>Repaints the image in one colour (hex without '#').</summary>
    public class TintTransformation : FFImageLoading.Work.ITransformation
    {
        public string HexColor { get; set; }
        public bool EnableSolidColor { get; set; }
    }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage));

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Aspect Aspect { get; set; }
        public TimeSpan? CacheDuration { get; set; }
        public int RetryCount { get; set; }
        public int RetryDelay { get; set; }
        public ImageSource LoadingPlaceholder { get; set; }
        public ImageSource ErrorPlaceholder { get; set; }
        public bool DownsampleToViewSize { get; set; }
        public bool DownsampleUseDipUnits { get; set; }
        public List<FFImageLoading.Work.ITransformation> Transformations { get; set; } = new List<FFImageLoading.Work.ITransformation>();
    }
}

namespace FFImageLoading.Views
{
    internal class NamespacePlaceholder
    {
    }
}
