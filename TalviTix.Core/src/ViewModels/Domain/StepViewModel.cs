/*
 * Bindable step holding its id, its description, flags for whether it is the final step and
 * whether it is read-only, and the nested StepDetailViewModel with its sections. Each setter skips
 * unchanged values, so PropertyChanged fires only on an actual change.
 */
namespace TalviTix.Core.ViewModels.Domain
{
    using Prism.Mvvm;

    public class StepViewModel : BindableBase
    {
        private string id;
        private string description;
        private bool finalStep;
        private StepDetailViewModel stepDetail;
        private bool isReadOnly;

        public string Id
        {
            get => this.id;
            set
            {
                if (Equals(this.id, value))
                {
                    return;
                }

                this.id = value;
                this.OnPropertyChanged(nameof(this.Id));
            }
        }

        public string Description
        {
            get => this.description;
            set
            {
                if (Equals(this.description, value))
                {
                    return;
                }

                this.description = value;
                this.OnPropertyChanged(nameof(this.Description));
            }
        }

        public bool FinalStep
        {
            get => this.finalStep;
            set
            {
                // Booleans are compared with ==, while the string and object properties use
                // object.Equals, which compares text for strings.
                if (this.finalStep == value)
                {
                    return;
                }

                this.finalStep = value;
                this.OnPropertyChanged(nameof(this.FinalStep));
            }
        }

        public StepDetailViewModel StepDetail
        {
            get => this.stepDetail;
            set
            {
                // With default reference equality, a different StepDetailViewModel instance
                // holding the same data still counts as a change and notifies.
                if (Equals(this.stepDetail, value))
                {
                    return;
                }

                this.stepDetail = value;
                // Changes to the detail's own properties raise events on the detail object, not on
                // StepDetail here.
                this.OnPropertyChanged(nameof(this.StepDetail));
            }
        }

        public bool IsReadOnly
        {
            get => this.isReadOnly;
            set
            {
                if (this.isReadOnly == value)
                {
                    return;
                }

                this.isReadOnly = value;
                this.OnPropertyChanged(nameof(this.IsReadOnly));
            }
        }
    }
}
