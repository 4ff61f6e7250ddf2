/*
 * Static helpers for walking WPF element trees, rendering a visual into a bitmap, finding the data
 * item behind an item container, and converting device pixels. GetParentObject takes one step up
 * the tree, and every walker here repeats it. It tries the content parent, the logical parent,
 * then the visual parent. The capture methods render at 96 DPI through a VisualBrush, and the
 * thumbnail scales that result down.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BelvoNor.Helpers.WPF
{
    public static class WPFHelper
    {
        /// <summary>
        /// Walk up the logical and visual trees to find the correct parent.
        /// </summary>
        public static DependencyObject GetParentObject(DependencyObject child)
        {
            // ContentElements are not Visuals, and VisualTreeHelper.GetParent throws on them. They
            // are resolved through ContentOperations or the logical parent, with no visual
            // fallback.
            if (child == null) return null;
            var contentElement = child as ContentElement;
            DependencyObject parent;

            if (contentElement != null)
            {
                parent = ContentOperations.GetParent(contentElement);
                if (parent != null) return parent;

                var fce = contentElement as FrameworkContentElement;
                return fce == null ? null : fce.Parent;
            }
            var frameworkElement = child as FrameworkElement;
            if (frameworkElement != null)
            {
                // For a FrameworkElement, a logical parent wins over the visual parent.
                DependencyObject frameworkParent = frameworkElement.Parent;
                if (frameworkParent != null)
                    return frameworkParent;
            }
            return VisualTreeHelper.GetParent(child);
        }

        /// <summary>
        /// Walk up the visual tree to find the correct parent
        /// </summary>
        public static T GetVisualParent<T>(DependencyObject dob, bool StartWithParent, DependencyObject StopAt) 
            where T : DependencyObject
        {
            DependencyObject parent = null;
            // With StartWithParent false, dob itself can be the match. The type test comes before
            // the StopAt test, so a StopAt that is a T is returned. A null StopAt walks to the
            // root.
            if (dob != null)
            {
                parent = StartWithParent ? GetParentObject(dob) : dob;
                while (parent != null)
                {
                    if (parent is T)
                        return parent as T;
                    if (parent == StopAt)
                        return default(T);
                    parent = GetParentObject(parent);
                }
            }
            return default(T);
        }

        /// <summary>
        /// Walk up the visual tree to find the root parent
        /// </summary>
        public static DependencyObject GetRootParent(DependencyObject dob)
        {
            // Returns the topmost ancestor, or dob itself if it has no parent. A null input
            // returns null.
            while (dob != null)
            {
                var parent = GetParentObject(dob);
                if (parent == null)
                    return dob;
                dob = parent;
            }
            return null;
        }

        /// <summary>
        /// Walk up the visual tree, otherwise logical to find the parent.
        /// </summary>
        public static DependencyObject GetVisualOrLogicalParent(DependencyObject dob)
        {
            if (dob == null)
                return null;
            var parent = GetParentObject(dob);
            // LogicalTreeHelper is consulted only when GetParentObject finds nothing.
            return parent ?? LogicalTreeHelper.GetParent(dob);
        }

        public static bool IsChildOf(DependencyObject child, DependencyObject parent, bool allowequal)
        {
            if (child == null || parent == null)
                return false;
            // Equal objects return allowequal. The loop then meets parent only among child's
            // ancestors.
            if (ReferenceEquals(child, parent))
                return allowequal;
            while (child != null)
            {
                if (ReferenceEquals(child, parent))
                    return true;
                child = GetParentObject(child);
            }
            return false;
        }

        public static bool IsInPopup(DependencyObject child)
        {
            while (child != null)
            {
                Type t = child.GetType();
                // The popup root type is matched by its full name, compared case-sensitively.
                if (String.Compare(t.FullName, "System.Windows.Controls.Primitives.PopupRoot",false) == 0)
                    return true;
                child = GetParentObject(child);
            }
            return false;
        }

        public static BitmapSource CaptureVisual(Visual visual)
        {
            var bounds = VisualTreeHelper.GetDescendantBounds(visual);
            // RenderTargetBitmap needs a positive pixel size, so bounds under 1 return null. The
            // casts truncate, so 150.7 becomes 150.
            if (bounds.IsEmpty || bounds.Width < 1 || bounds.Height < 1)
            {
                return null;
            }
            var rtb = new RenderTargetBitmap((int)bounds.Width, (int)bounds.Height, 96, 96, PixelFormats.Pbgra32);

            DrawingVisual dv = new DrawingVisual();
            using (var ctx = dv.RenderOpen())
            {
                VisualBrush vb = new VisualBrush(visual);
                // The brush is drawn at the origin, so content whose bounds start at an offset is
                // shifted into the bitmap.
                Rect r = new Rect(new Point(0, 0), bounds.Size);
                ctx.DrawRectangle(vb, null, r);
            }

            rtb.Render(dv);
            return rtb;
        }

        public static BitmapSource CaptureThumbnail(Visual visual, int width, int height, bool keepratio)
        {
            var source = CaptureVisual(visual);
            if(source == null)
            {
                return null;
            }

            // A capture that already fits is returned unscaled, even if it is smaller than
            // requested.
            if(source.PixelWidth <= width && source.PixelHeight <= height)
            {
                return source;
            }

            var bounds = VisualTreeHelper.GetDescendantBounds(visual);
            // Example: 800×400 into 200×200 gives scalex 0.25 and scaley 0.5. Without keepratio
            // the result is stretched to 200×200. With it, both become 0.25 and the result is
            // 200×100.
            var scalex = width / bounds.Width;
            var scaley = height / bounds.Height;

            if(!keepratio)
            {
                return new TransformedBitmap(source, new ScaleTransform(scalex, scaley));
            }

            scalex = scaley = Math.Min(scalex, scaley);
            var tbitmap = new TransformedBitmap(source, new ScaleTransform(scalex, scaley));
            // The scaled image is drawn into a new RenderTargetBitmap, so the thumbnail is a
            // rendered bitmap rather than a transform over the capture.
            var rtb = new RenderTargetBitmap(tbitmap.PixelWidth, tbitmap.PixelHeight, 96, 96, PixelFormats.Pbgra32);

            DrawingVisual dv = new DrawingVisual();
            using (var ctx = dv.RenderOpen())
            {
                ctx.DrawImage(tbitmap, new Rect(0,0,tbitmap.PixelWidth, tbitmap.PixelHeight));
            }
            rtb.Render(dv);
            
            return rtb;
        }


        public static object GetItemsControlViewModel(DependencyObject dob, out DependencyObject container)
        {
            container = null;

            // The search starts at dob itself. A TreeViewItem is itself an ItemsControl, so for
            // tree content the owner is the next TreeViewItem up, or the TreeView. The item found
            // first becomes the element looked up.
            var itemsParent = GetVisualParent<ItemsControl>(dob, false, null);
            if(itemsParent == null)
            {
                return null;
            }

            var itemElement = itemsParent as TreeViewItem;
            if(itemElement != null)
            {
                itemsParent = GetVisualParent<TreeViewItem>(itemElement, true, null);
                if(itemsParent == null)
                {
                    itemsParent = GetVisualParent<TreeView>(itemElement, true, null);
                    if(itemsParent == null)
                    {
                        return null;
                    }
                }
                dob = itemElement;
            }

            // ContainerFromElement returns null when dob is not inside one of this control's item
            // containers. container is then null as well.
            container = itemsParent.ContainerFromElement(dob);
            if(container == null)
            {
                return null;
            }

            return itemsParent.ItemContainerGenerator.ItemFromContainer(container);
        }

        public static object GetItemsControlViewModel(DependencyObject dob)
        {
            DependencyObject container;
            return GetItemsControlViewModel(dob, out container);
        }

        public static object GetDataContext(DependencyObject dob)
        {
            var fwelmt = dob as FrameworkElement;
            if(fwelmt == null)
            {
                // Only a FrameworkElement has a DataContext here. Anything else, including null,
                // returns null.
                return null;
            }
            return fwelmt.DataContext;
        }

        public static double PixelToLogicalUnit(int pixel, Orientation orientation, Visual visual)
        {
            // A null visual falls back to the main window. Without a window or presentation source
            // the result is 0.
            visual = visual == null ? Application.Current.MainWindow : visual;
            if(visual == null)
            {
                return 0.0;
            }

            var source = PresentationSource.FromVisual(visual);
            if(source == null || source.CompositionTarget == null)
            {
                return 0.0;
            }
            var trans = source.CompositionTarget.TransformToDevice;
            var factor = orientation == Orientation.Horizontal ? trans.M11 : trans.M22;

            // M11 and M22 are the device scale factors. Example: 96 pixels at factor 1 give 72,
            // and at factor 1.5 give 48. pixel * 72 is computed as an int before the division.
            return pixel * 72 / (factor * 96.0);
        }
    }
}
