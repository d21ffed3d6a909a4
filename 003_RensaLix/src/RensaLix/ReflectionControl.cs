/*
 * Decorator that draws its child in the top half and a faint upside-down copy below it. It reports
 * twice the child's height and arranges the child in the top half. OnRender paints the bottom half
 * with a VisualBrush of the child, flipped by a ScaleTransform, faded by a gradient mask and drawn
 * at 15% opacity.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace RensaLix
{
	internal class ReflectionControl : Decorator
	{
        VisualBrush reflection;
        LinearGradientBrush opacityMask;
        public ReflectionControl()
        {
            this.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;

            // Opaque through the top half of the drawn area, fading to fully transparent by 80% of
            // the way down.
            opacityMask = new LinearGradientBrush();
            opacityMask.StartPoint = new Point(0, 0);
            opacityMask.EndPoint = new Point(0, 1);
            opacityMask.GradientStops.Add(new GradientStop(Colors.Black, 0.0));
            opacityMask.GradientStops.Add(new GradientStop(Colors.Black, 0.5));
            opacityMask.GradientStops.Add(new GradientStop(Colors.Transparent, 0.8));
            opacityMask.GradientStops.Add(new GradientStop(Colors.Transparent, 1.0));

            this.reflection = new VisualBrush();
            this.reflection.AlignmentY = AlignmentY.Bottom;
            this.reflection.Stretch = Stretch.None;

            this.reflection.TileMode = TileMode.None;

            // A vertical scale of -1 mirrors the brush; its centre is set on each render to match
            // the current size.
            this.reflection.Transform = new ScaleTransform(1.0, -1.0);
            this.reflection.AutoLayoutContent = false;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            if (this.Child == null) return new Size(0, 0);
            this.Child.Measure(constraint);
            // A child wanting 100×40 makes the control ask for 100×80, leaving room for the
            // reflection.
            return new Size(this.Child.DesiredSize.Width, this.Child.DesiredSize.Height * 2);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (this.Child == null) return new Size(0, 0);
            // The child gets only the top half; the bottom half is left for the reflection.
            this.Child.Arrange(new Rect(0, 0, arrangeBounds.Width, arrangeBounds.Height / 2));
            return arrangeBounds;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            double height = this.ActualHeight / 2;

            drawingContext.PushOpacityMask(this.opacityMask);
            drawingContext.PushOpacity(0.15);

            this.reflection.Visual = this.Child;
            ((ScaleTransform)reflection.Transform).CenterY = this.ActualHeight * 3.0 / 4.0;
            ((ScaleTransform)reflection.Transform).CenterX = this.ActualWidth / 2.0;

            drawingContext.DrawRectangle(reflection, null, new Rect(0, height, this.ActualWidth, height));

            // The two Pops undo the opacity and then the mask, in reverse push order.
            drawingContext.Pop();
            drawingContext.Pop();
        }
    }
}
