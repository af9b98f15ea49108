/*
 * Extends the Xamarin.Forms Picker with bindable settings for a left and right icon, the width and
 * height of each, whether border lines show, and a flag that requests focus. Each CLR property
 * wraps a static BindableProperty through GetValue and SetValue, so it can be set, styled or bound
 * from XAML. Nothing in this class reads the icon, size or border values. Only ExplicitFocus has
 * behavior here: its change callback moves focus to the picker.
 */
using Xamarin.Forms;

namespace TalviTix.Controls
{
    public class ExtendedPicker:Picker
    {
        /// <summary>
        /// Icon values are plain strings with a null default, and this class does not interpret
        /// them.
        /// </summary>
        public static readonly BindableProperty LeftIconProperty = BindableProperty.Create(
            nameof(LeftIcon),
            typeof(string),
            typeof(ExtendedPicker),
            default(string)
        );
      public static readonly BindableProperty RightIconProperty = BindableProperty.Create(
            nameof(RightIcon),
            typeof(string),
            typeof(ExtendedPicker),
            default(string)
        );
        /// <summary>
        /// All four size properties default to 25, and no range check is applied, so zero or
        /// negative values are stored as given.
        /// </summary>
        public static readonly BindableProperty LeftIconWidthProperty = BindableProperty.Create(
            nameof(LeftIconWidth),
            typeof(int),
            typeof(ExtendedPicker),
            defaultValue: 25
        );
        
        public static readonly BindableProperty LeftIconHeightProperty = BindableProperty.Create(
             nameof(LeftIconHeight),
             typeof(int),
             typeof(ExtendedPicker),
             defaultValue: 25
         );
        public static readonly BindableProperty RightIconWidthProperty = BindableProperty.Create(
            nameof(RightIconWidth),
            typeof(int),
            typeof(ExtendedPicker),
            defaultValue: 25
        );
        
        public static readonly BindableProperty RightIconHeightProperty = BindableProperty.Create(
             nameof(RightIconHeight),
             typeof(int),
             typeof(ExtendedPicker),
             defaultValue: 25
         );
        /// <summary>
        /// Border lines default to on and stay on until HasBorderLines is set to false.
        /// </summary>
        public static readonly BindableProperty HasBorderLinesProperty = BindableProperty.Create(
            nameof(HasBorderLines),
            typeof(bool),
            typeof(ExtendedPicker),
            defaultValue: true
        );

        public string LeftIcon
        {
            get { return (string)GetValue(LeftIconProperty); }
            set { SetValue(LeftIconProperty, value); }
        }
       
        public string RightIcon
        {
            get { return (string)GetValue(RightIconProperty); }
            set { SetValue(RightIconProperty, value); }
        }
        public int LeftIconWidth
        {
            get
            {
                return (int)GetValue(LeftIconWidthProperty);
            }
            set
            {
                SetValue(LeftIconWidthProperty, value);
            }
        }
        
        public int LeftIconHeight
        {
            get
            {
                return (int)GetValue(LeftIconHeightProperty);
            }
            set
            {
                SetValue(LeftIconHeightProperty, value);
            }
        }
         public int RightIconWidth
        {
            get
            {
                return (int)GetValue(RightIconWidthProperty);
            }
            set
            {
                SetValue(RightIconWidthProperty, value);
            }
        }
         public int RightIconHeight
        {
            get
            {
                return (int)GetValue(RightIconHeightProperty);
            }
            set
            {
                SetValue(RightIconHeightProperty, value);
            }
        }
        
        public bool HasBorderLines
        {
            get
            {
                return (bool)GetValue(HasBorderLinesProperty);
            }
            set
            {
                SetValue(HasBorderLinesProperty, value);
            }
        }

        
        /// <summary>
        /// Xamarin.Forms calls OnPropChanged only when the stored value changes. Setting true twice
        /// in a row therefore focuses at most once, and the value must go back to false before
        /// another request will fire.
        /// </summary>
        public static readonly BindableProperty ExplicitFocusProperty = BindableProperty.Create("ExplicitFocus", typeof(bool), typeof(ExtendedPicker), false, propertyChanged: OnPropChanged);

        private static void OnPropChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var picker = bindable as ExtendedPicker;
            // Exceptions from the cast result or from Focus are swallowed. A failed request leaves
            // ExplicitFocus true while the control stays unfocused.
            try
            {
                // Only a change to true acts, and only if the picker is not already focused. For
                // example, false to true on an unfocused picker calls Focus, while true to false
                // never removes focus.
                if (oldValue != newValue && (bool)newValue && !picker.IsFocused)
                    picker.Focus();
            }
            catch { }
        }

        
        public bool ExplicitFocus
        {
            get { return (bool)GetValue(ExplicitFocusProperty); }
            set { SetValue(ExplicitFocusProperty, value); }
        }
    }
}
