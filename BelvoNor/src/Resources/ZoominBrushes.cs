/*
 * Exposes named brushes from the running application's resources. Each getter looks up its key
 * anew on every read through LoadResourceBrush, so a resource replaced at runtime is picked up on
 * the next access. The lookup falls back to a transparent brush when there is no current
 * application, the key is missing or the resource is not a Brush, so callers never receive null.
 * GetBoxSolidBrush maps a ZoominBox value to the matching solid brush.
 */
using System.Windows;
using System.Windows.Media;
using Vallenex.Core.Common.Model;

namespace BelvoNor.Resources
{
    public static class ZoominBrushes
    {
        public static Brush AppPrimary
        {
            get { return LoadResourceBrush("PrimaryBrush"); }
        }
        public static Brush AppWhite
        {
            get { return LoadResourceBrush("WhiteBrush"); }
        }

        public static Brush BlockerBackground
        {
            get { return LoadResourceBrush("BlockerBackgroundBrush"); }
        }

        public static Brush PriorityBoxSolid
        {
            get { return LoadResourceBrush("PriorityBoxSolidBrush"); }
        }
        public static Brush PriorityBoxCornerBackground
        {
            get { return LoadResourceBrush("PriorityBoxCornerBackgroundBrush"); }
        }
        public static Brush PriorityBoxCornerOutline
        {
            get { return LoadResourceBrush("PriorityBoxCornerOutlineBrush"); }
        }
        public static Brush PriorityBoxCornerHighlight
        {
            get { return LoadResourceBrush("PriorityBoxCornerHighlightBrush"); }
        }

        public static Brush ThinkBoxSolid
        {
            get { return LoadResourceBrush("ThinkBoxSolidBrush"); }
        }
        public static Brush ThinkBoxCornerBackground
        {
            get { return LoadResourceBrush("ThinkBoxCornerBackgroundBrush"); }
        }
        public static Brush ThinkBoxCornerOutline
        {
            get { return LoadResourceBrush("ThinkBoxCornerOutlineBrush"); }
        }
        public static Brush ThinkBoxCornerHighlight
        {
            get { return LoadResourceBrush("ThinkBoxCornerHighlightBrush"); }
        }

        public static Brush DoneBoxSolid
        {
            get { return LoadResourceBrush("DoneBoxSolidBrush"); }
        }
        public static Brush OtherBoxSolid
        {
            get { return LoadResourceBrush("OtherBoxSolidBrush"); }
        }
        /// <summary>
        /// Any ZoominBox value outside the four listed cases gets a transparent brush rather than
        /// an exception.
        /// </summary>
        public static Brush GetBoxSolidBrush(ZoominBox box)
        {
            switch(box)
            {
                case ZoominBox.Priority:
                    return PriorityBoxSolid;
                case ZoominBox.Think:
                    return ThinkBoxSolid;
                case ZoominBox.Done:
                    return DoneBoxSolid;
                case ZoominBox.Other:
                    return OtherBoxSolid;
                default:
                    return Brushes.Transparent;
            }
        }

        private static Brush LoadResourceBrush(string key)
        {
            // Application.Current is null when no WPF application is running, for example in some
            // designer or test hosts.
            var app = Application.Current;
            if(null == app)
                return Brushes.Transparent;
            // TryFindResource returns null instead of throwing for a missing key, and the as cast
            // also yields null for a resource that is not a Brush. Both cases fall through to
            // Transparent.
            var brush = app.TryFindResource(key) as Brush;
            if (null == brush)
                return Brushes.Transparent;
            return brush;
        }
    }
}
