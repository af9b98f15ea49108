// Stand-in for CarouselView.FormsPlugin: shows the item at Position through ItemTemplate and
// raises PositionSelected when the items arrive and on every change of Position (no swiping,
// arrows or indicators here).
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public enum CarouselViewOrientation { Horizontal, Vertical }

    public class PositionSelectedEventArgs : EventArgs
    {
        public int NewValue { get; set; }
    }

    public class CarouselViewControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselViewControl), null, propertyChanged: (b, o, n) => ((CarouselViewControl)b).ShowPosition());

        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((CarouselViewControl)b).ShowPosition());

        public event EventHandler<PositionSelectedEventArgs> PositionSelected;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int Position
        {
            get => (int)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        /// <summary>
        /// ItemTemplate and the four settings below are plain properties in this stub, so bindings
        /// and styles cannot set them as they can the plugin's bindable properties; only
        /// ItemTemplate is ever read.
        /// </summary>
        public DataTemplate ItemTemplate { get; set; }
        public bool ShowArrows { get; set; }
        public bool ShowIndicators { get; set; }
        public bool IsSwipeEnabled { get; set; }
        public CarouselViewOrientation Orientation { get; set; }

        void ShowPosition()
        {
            var item = ItemsSource?.Cast<object>().ElementAtOrDefault(Position);
            if (item == null || ItemTemplate == null)
                return;
            var view = (View)ItemTemplate.CreateContent();
            view.BindingContext = item;
            Content = view;
            PositionSelected?.Invoke(this, new PositionSelectedEventArgs { NewValue = Position });
        }
    }
}
