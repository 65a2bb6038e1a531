// Headless stand-in for Xamarin.Mac's CoreAnimation.CALayer and its animations: plain objects that keep their
// properties; nothing is rendered and no animation runs (AddAnimation records it under its key).
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace CoreAnimation
{
    [Register("CALayer", true)]
    public partial class CALayer : NSObject
    {
        readonly List<CALayer> sublayers = new List<CALayer>();
        readonly Dictionary<string, CAAnimation> animations = new Dictionary<string, CAAnimation>();
        CGSize boundsSize;
        CGPoint position;

        public CALayer()
        {
        }

        public bool Hidden { get; set; }

        public CGColor BackgroundColor { get; set; }

        public CGColor BorderColor { get; set; }

        public nfloat BorderWidth { get; set; }

        public CGImage Contents { get; set; }

        /// <summary>The layer's centre in its superlayer.</summary>
        public CGPoint Position
        {
            get => position;
            set => position = value;
        }

        /// <summary>The rectangle the layer covers in its superlayer, centred on Position.</summary>
        public CGRect Frame
        {
            get => new CGRect(position.X - boundsSize.Width / 2, position.Y - boundsSize.Height / 2, boundsSize.Width, boundsSize.Height);
            set
            {
                boundsSize = value.Size;
                position = new CGPoint(value.X + value.Width / 2, value.Y + value.Height / 2);
            }
        }

        public CGSize PreferredFrameSize() => boundsSize;

        public void AddSublayer(CALayer layer)
        {
            if (layer != null && !sublayers.Contains(layer))
            {
                sublayers.Add(layer);
            }
        }

        /// <summary>Records the animation under key, replacing one of the same key.</summary>
        public void AddAnimation(CAAnimation animation, string key)
        {
            animations[key ?? string.Empty] = animation;
        }

        public void RemoveAllAnimations()
        {
            animations.Clear();
        }
    }

    [Register("CAAnimation", true)]
    public class CAAnimation : NSObject
    {
        public double Duration { get; set; }

        public float RepeatCount { get; set; }
    }

    [Register("CAPropertyAnimation", true)]
    public class CAPropertyAnimation : CAAnimation
    {
        public string KeyPath { get; set; }

        public bool Cumulative { get; set; }
    }

    [Register("CABasicAnimation", true)]
    public class CABasicAnimation : CAPropertyAnimation
    {
        public static CABasicAnimation FromKeyPath(string path) => new CABasicAnimation { KeyPath = path };

        public NSObject From { get; set; }

        public NSObject To { get; set; }
    }
}
