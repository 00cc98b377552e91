/*
 * Implements a custom horizontal slider. Value is clamped to Minimum..Maximum both by its property
 * setter and by the dependency property's coerce callback, and every Value change moves the grip
 * through PlaceGrip. Dragging the grip, clicking the track on either side of it, arrow keys and
 * the two step buttons all change Value, and resizing the control repositions the grip.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace TUSB_0224ADM_FFT {
    public partial class PYSlider : UserControl {
        public PYSlider() {
            InitializeComponent();
            // The grip offset depends on ActualWidth, so it is recomputed on every resize.
            SizeChanged += (o, e) => PlaceGrip();
        }

        /// <summary>
        /// Defaults to 10 and binds two-way. The coerce callback clamps values arriving through
        /// bindings or SetValue, which bypass the CLR setter.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(PYSlider), new FrameworkPropertyMetadata(10.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (target, e) => ((PYSlider)target).PlaceGrip(), (target, value) => {
            var instance = target as PYSlider;
            return Constrain((double)value, instance.Minimum, instance.Maximum);
        }));
        public double Value {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, Constrain(value, Minimum, Maximum)); }
        }
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(PYSlider), new FrameworkPropertyMetadata(1.0));
        public double Minimum {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(PYSlider), new FrameworkPropertyMetadata(100.0));
        public double Maximum {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }
        public static readonly DependencyProperty LargeChangeProperty = DependencyProperty.Register("LargeChange", typeof(double), typeof(PYSlider), new FrameworkPropertyMetadata(1.0));
        public double LargeChange {
            get { return (double)GetValue(LargeChangeProperty); }
            set { SetValue(LargeChangeProperty, value); }
        }


        private static double Constrain(double value, double min, double max) {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }

        /// <summary>
        /// Sets the grip's left margin in RootGrid to Value's place between Minimum and Maximum.
        /// </summary>
        private void PlaceGrip() {
            // For example, Value 10, range 1..100, RootGrid 300 px and grip 20 px give 9 / 99 ×
            // 280 ≈ 25.45 px.
            Grip.Margin = new Thickness((Value - Minimum) / (Maximum - Minimum) * (RootGrid.ActualWidth - Grip.ActualWidth), 0, 0, 0);
        }

        private void Grip_DragDelta(object sender, DragDeltaEventArgs e) {
            // Scales by the control's full ActualWidth: a 30 px drag on a 300 px control with
            // range 99 adds 9.9.
            this.Value += e.HorizontalChange / ActualWidth * (Maximum - Minimum);
        }

        /// <summary>
        /// Clicks on the track left of the grip step down by LargeChange, and clicks right of it
        /// step up; clicks over the grip do nothing.
        /// </summary>
        private void RepeatButton_Click(object sender, RoutedEventArgs e) {
            var pos = Mouse.GetPosition(RootGrid);
            if (pos.X < Grip.Margin.Left) {
                Value -= LargeChange;
            } else if(pos.X>Grip.Margin.Left+Grip.ActualWidth) {
                Value += LargeChange;
            }
        }

        private void RepeatButton_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Right) {
                this.Value += 1;
            } else if (e.Key == Key.Left) {
                this.Value -= 1;
            }
        }

        private void DecreaseButton_Click(object sender, RoutedEventArgs e) {
            this.Value -= 1;
        }

        private void IncreaseButton_Click(object sender, RoutedEventArgs e) {
            this.Value += 1;
        }
    }
}
