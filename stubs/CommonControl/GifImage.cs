// Stand-in for CommonControl's GifImage: an Image that plays the animated GIF named by GifSource
// (a file path or a pack URI), frame by frame with each frame's own delay.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace CommonControl
{
    public class GifImage : Image
    {
        public static readonly DependencyProperty GifSourceProperty = DependencyProperty.Register(
            "GifSource", typeof(string), typeof(GifImage), new PropertyMetadata(null, OnGifSourceChanged));

        public string GifSource
        {
            get { return (string)GetValue(GifSourceProperty); }
            set { SetValue(GifSourceProperty, value); }
        }

        /// <summary>An empty source stops the animation and clears the image.</summary>
        private static void OnGifSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var image = (GifImage)d;
            image.BeginAnimation(SourceProperty, null);
            image.Source = null;
            string source = e.NewValue as string;
            if (string.IsNullOrWhiteSpace(source)) return;

            var decoder = new GifBitmapDecoder(new Uri(source, UriKind.RelativeOrAbsolute), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            if (decoder.Frames.Count == 0) return;
            image.Source = decoder.Frames[0];
            if (decoder.Frames.Count == 1) return;

            var animation = new ObjectAnimationUsingKeyFrames { RepeatBehavior = RepeatBehavior.Forever };
            TimeSpan time = TimeSpan.Zero;
            foreach (BitmapFrame frame in decoder.Frames)
            {
                animation.KeyFrames.Add(new DiscreteObjectKeyFrame(frame, KeyTime.FromTimeSpan(time)));
                time += FrameDelay(frame);
            }
            animation.Duration = time;
            image.BeginAnimation(SourceProperty, animation);
        }

        /// <summary>The GIF delay is stored in hundredths of a second; 0 or a missing value plays at 10 frames a second.</summary>
        private static TimeSpan FrameDelay(BitmapFrame frame)
        {
            var metadata = frame.Metadata as BitmapMetadata;
            object delay = metadata != null && metadata.ContainsQuery("/grctlext/Delay") ? metadata.GetQuery("/grctlext/Delay") : null;
            int hundredths = delay is ushort u ? u : 0;
            return TimeSpan.FromMilliseconds(hundredths > 0 ? hundredths * 10 : 100);
        }
    }
}
