/*
 * Builds a Xamarin.Forms section view whose input controls come from a SectionViewModel. When the
 * binding context is set, the view casts it to SectionViewModel and, on the first change only,
 * maps each child control model's type string to a control class and appends it to the XAML layout
 * named controls. Two bindable properties expose the section title and that layout.
 */
using System;
using TalviTix.Core.ViewModels.Domain;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviTix.Modules
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SectionView : ContentView
    {
        public static readonly BindableProperty SectionTitleProperty =
            BindableProperty.Create(
                propertyName: "SectionTitle",
                returnType: typeof(string),
                declaringType: typeof(SectionView),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay
            );

        /// <summary>
        /// Registered under the name "ControlsContainer" so bindings match the CLR property below,
        /// although the field itself is named ControlsProperty.
        /// </summary>
        public static readonly BindableProperty ControlsProperty =
            BindableProperty.Create(
                propertyName: "ControlsContainer",
                returnType: typeof(StackLayout),
                declaringType: typeof(SectionView),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay
            );

        /// <summary>
        /// Reassigned from BindingContext on every context change, so it always tracks the latest
        /// bound model.
        /// </summary>
        public SectionViewModel Context { get; set; }

        public bool Loaded { get; set; }

        public SectionView()
        {
            InitializeComponent();

            // Points the bindable container at the layout declared in XAML, so AddControls appends
            // into the visible tree.
            ControlsContainer = controls;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Context = (SectionViewModel)BindingContext;
            // Controls are built only from the first binding context; later contexts update
            // Context but neither clear nor rebuild the existing children.
            if (!Loaded)
            {
                AddControls();
            }
            Loaded = true;
        }

        private void AddControls()
        {
            foreach (ControlViewModel cvm in Context.Controls)
            {
                // Type strings must match exactly. Both "select|image" and "custom|radio" produce
                // a SelectImageControl, and any unlisted type falls through to default and adds
                // nothing.
                switch (cvm.Type)
                {
                    case "select|image":
                    case "custom|radio":
                        ControlsContainer.Children.Add(new SelectImageControl(cvm));
                        break;
                    case "select|dropDown":
                        ControlsContainer.Children.Add(new SelectDropDownControl(cvm));
                        break;
                    case "select|text":
                        ControlsContainer.Children.Add(new SelectTextControl(cvm));
                        break;
                    case "text|service":
                        ControlsContainer.Children.Add(new TextServiceControl(cvm));
                        break;
                    case "select|radio":
                        ControlsContainer.Children.Add(new SelectRadioControl(cvm));
                        break;
                    case "select|multiple":
                        ControlsContainer.Children.Add(new SelectMultipleControl(cvm));
                        break;
                    default:
                        break;
                }
            }
        }

        public string SectionTitle
        {
            get =>
                (string)GetValue(SectionTitleProperty);
            set
            {
                SetValue(SectionTitleProperty, value);
            }
        }

        public StackLayout ControlsContainer
        {
            get =>
                (StackLayout)GetValue(ControlsProperty);
            set
            {
                SetValue(ControlsProperty, value);
            }
        }
    }
}
