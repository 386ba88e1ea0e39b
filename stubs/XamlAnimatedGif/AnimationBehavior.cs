// Stands in for the XamlAnimatedGif package, which the NuGet registry here does not serve.
// Only the members that BackupApp calls: the attached property SourceUri and SetSourceUri.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace XamlAnimatedGif
{
    public static class AnimationBehavior
    {
        public static readonly DependencyProperty SourceUriProperty = DependencyProperty.RegisterAttached(
            "SourceUri", typeof(Uri), typeof(AnimationBehavior), new PropertyMetadata(null, SourceUriChanged));

        public static void SetSourceUri(DependencyObject target, Uri value)
        {
            target.SetValue(SourceUriProperty, value);
        }

        /// <summary>
        /// Plays the GIF's frames in the Image, each for its own delay, looping. A null URI stops
        /// the animation, so the Image shows its own Source again.
        /// </summary>
        private static void SourceUriChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            Image image = target as Image;
            Uri uri = (Uri)e.NewValue;
            if (image == null)
            {
                return;
            }
            image.BeginAnimation(Image.SourceProperty, null);
            if (uri == null)
            {
                return;
            }

            // A relative URI such as "/Images/loading.gif" names a resource of the application.
            GifBitmapDecoder decoder = uri.IsAbsoluteUri
                ? new GifBitmapDecoder(uri, BitmapCreateOptions.None, BitmapCacheOption.OnLoad)
                : new GifBitmapDecoder(Application.GetResourceStream(uri).Stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);

            var animation = new ObjectAnimationUsingKeyFrames { RepeatBehavior = RepeatBehavior.Forever };
            TimeSpan time = TimeSpan.Zero;
            foreach (BitmapFrame frame in decoder.Frames)
            {
                animation.KeyFrames.Add(new DiscreteObjectKeyFrame(frame, KeyTime.FromTimeSpan(time)));
                time += FrameDelay(frame);
            }
            animation.Duration = time;
            image.BeginAnimation(Image.SourceProperty, animation);
        }

        /// <summary>
        /// The GIF stores each frame's delay in hundredths of a second; none or 0 plays at 10 frames
        /// a second.
        /// </summary>
        private static TimeSpan FrameDelay(BitmapFrame frame)
        {
            object delay = (frame.Metadata as BitmapMetadata)?.GetQuery("/grctlext/Delay");
            int hundredths = delay is ushort ? (ushort)delay : 0;
            return TimeSpan.FromMilliseconds(hundredths > 0 ? hundredths * 10 : 100);
        }
    }
}
