/*
 * Draws one rectangle in the adorner layer, filled by default with a brush that paints the adorned
 * element's own visual and outlined by a pen. All three drawing inputs are dependency properties
 * that trigger a re-render when changed, so moving the outline needs only a new Rect value. The
 * adorner asks for an identity transform, so Rect is read in the adorner layer's coordinates.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;

namespace WPF.MDI
{
    /// <summary>
    /// This is an adorner for WpfMdi.
    /// 
    /// You can use adorner to show rectangle while mouse is            
    /// moving on WpfMdiChild titlebar while dragging       
    /// WpfMdiChild.
    /// 
    /// The title bar provides a bounding rectangle visual cue, 
    /// and alters the appearance of the pointer.
    /// </summary>
    public sealed class DragAdorner : Adorner
    {
        #region Constructors

        public DragAdorner(UIElement adornedElement) : base(adornedElement)
        {
            // The brush mirrors the adorned element at its natural size, because Stretch.None
            // stops it from being scaled to fit Rect.
            VisualBrush visbrush = new VisualBrush(adornedElement);
            visbrush.Stretch = Stretch.None;
            Brush = visbrush;
        }

        #endregion // Constructors

        #region Dependency Properties
        public static readonly DependencyProperty BrushProperty =
           DependencyProperty.Register("Brush", typeof(Brush), typeof(DragAdorner),
               new FrameworkPropertyMetadata(Brushes.Transparent, FrameworkPropertyMetadataOptions.AffectsRender));

        [System.ComponentModel.Category("Common")]
        public Brush Brush
        {
            get { return (Brush)GetValue(BrushProperty); }
            set { SetValue(BrushProperty, value); }
        }

        /// <summary>
        /// The default pen is a single instance created when the property is registered, and every
        /// adorner that doesn't set its own pen shares it.
        /// </summary>
        public static readonly DependencyProperty PenProperty =
            DependencyProperty.Register("Pen", typeof(Pen), typeof(DragAdorner),
                new FrameworkPropertyMetadata(new Pen(Brushes.White, 2), FrameworkPropertyMetadataOptions.AffectsRender));
        public Pen Pen
        {
            get { return (Pen)GetValue(PenProperty); }
            set { SetValue(PenProperty, value); }
        }


        /// <summary>
        /// AffectsRender means each new value triggers OnRender, which draws at exactly this
        /// rectangle.
        /// </summary>
        public static readonly DependencyProperty RectProperty =
            DependencyProperty.Register("Rect", typeof(Rect), typeof(DragAdorner),
                new FrameworkPropertyMetadata(Rect.Empty, FrameworkPropertyMetadataOptions.AffectsRender, OnRectChanged));

        public Rect Rect
        {
            get { return (Rect)GetValue(RectProperty); }
            set { SetValue(RectProperty, value); }
        }

        private static void OnRectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var adorner = (DragAdorner)d;
            if (e.NewValue is Rect)
            {
                Rect rect = (Rect)e.NewValue;
                adorner.Rect = rect;
            }
        }
        #endregion


        #region Override Methods
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            // Ignores the transform WPF supplies for the adorned element, so Rect is not offset to
            // that element's position.
            return Transform.Identity;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Brush, Pen, Rect);
        }
        #endregion //Override Methods
    }
}
