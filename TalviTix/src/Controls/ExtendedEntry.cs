/*
 * Extends the Xamarin.Forms Entry with two bindable bools: HasBorderLines, which defaults to true,
 * and ExplicitFocus, whose change handler calls Focus when it becomes true.
 */
using Xamarin.Forms;

namespace TalviTix.Controls
{
    /// <summary>
    /// Entry with a border-line switch and a focus trigger, as ExtendedPicker has them.
    /// </summary>
    public class ExtendedEntry : Entry
    {
        public static readonly BindableProperty HasBorderLinesProperty = BindableProperty.Create(
            nameof(HasBorderLines),
            typeof(bool),
            typeof(ExtendedEntry),
            defaultValue: true
        );

        public bool HasBorderLines
        {
            get { return (bool)GetValue(HasBorderLinesProperty); }
            set { SetValue(HasBorderLinesProperty, value); }
        }

        /// <summary>
        /// Turning it true while unfocused asks for focus.
        /// </summary>
        public static readonly BindableProperty ExplicitFocusProperty = BindableProperty.Create(nameof(ExplicitFocus), typeof(bool), typeof(ExtendedEntry), false, propertyChanged: OnPropChanged);

        /// <summary>
        /// Runs only when the value changes, so a binding that stays true will not refocus; it must
        /// go false and then true again to ask for focus once more. Going false does nothing, so
        /// this never takes focus away.
        /// </summary>
        private static void OnPropChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var entry = (ExtendedEntry)bindable;
            if ((bool)newValue && !entry.IsFocused)
                entry.Focus();
        }

        public bool ExplicitFocus
        {
            get { return (bool)GetValue(ExplicitFocusProperty); }
            set { SetValue(ExplicitFocusProperty, value); }
        }
    }
}
