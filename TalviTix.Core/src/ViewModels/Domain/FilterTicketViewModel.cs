/*
 * Filter choices for a ticket list, split into three ticket-type flags and four status flags, each
 * group with an "all" switch. Setting an all-switch writes the same value to every flag in its
 * group, and each flag raises its own notification if it changes. Changing a single flag never
 * updates its all-switch, so the two can disagree until the switch is set again.
 */
using Prism.Mvvm;

namespace TalviTix.Core.ViewModels.Domain
{
    public class FilterTicketViewModel : BindableBase
    {
        bool isBothChecked;
        bool isDropOffChecked;
        bool isPickUpChecked;
        bool isIncompleteChecked;
        bool isReadyChecked;
        bool isInProgressChecked;
        bool isDoneChecked;
        /// <summary>
        /// All-switch for the four status flags.
        /// </summary>
        bool isAllStatusChecked;
        /// <summary>
        /// All-switch for the three type flags.
        /// </summary>
        bool isAllTypesChecked;

        public bool IsBothChecked
        {
            get => isBothChecked;
            set
            {
                if (isBothChecked == value) return;
                isBothChecked = value;
                OnPropertyChanged(nameof(IsBothChecked));
            }
        }
        public bool IsDropOffChecked
        {
            get => isDropOffChecked;
            set
            {
                if (isDropOffChecked == value) return;
                isDropOffChecked = value;
                OnPropertyChanged(nameof(IsDropOffChecked));
            }
        }
        public bool IsPickUpChecked
        {
            get => isPickUpChecked;
            set
            {
                if (isPickUpChecked == value) return;
                isPickUpChecked = value;
                OnPropertyChanged(nameof(IsPickUpChecked));
            }
        }
        public bool IsIncompleteChecked
        {
            get => isIncompleteChecked;
            set
            {
                if (isIncompleteChecked == value) return;
                isIncompleteChecked = value;
                OnPropertyChanged(nameof(IsIncompleteChecked));
            }
        }
        public bool IsReadyChecked
        {
            get => isReadyChecked;
            set
            {
                if (isReadyChecked == value) return;
                isReadyChecked = value;
                OnPropertyChanged(nameof(IsReadyChecked));
            }
        }
        public bool IsInProgressChecked
        {
            get => isInProgressChecked;
            set
            {
                if (isInProgressChecked == value) return;
                isInProgressChecked = value;
                OnPropertyChanged(nameof(IsInProgressChecked));
            }
        }
        public bool IsDoneChecked
        {
            get => isDoneChecked;
            set
            {
                if (isDoneChecked == value) return;
                isDoneChecked = value;
                OnPropertyChanged(nameof(IsDoneChecked));
            }
        }
        /// <summary>
        /// Cascades only from the switch to the flags. After setting this to true and then
        /// IsPickUpChecked to false, the switch stays true. Setting it to true again returns at the
        /// guard, so pick-up stays unchecked until the switch is turned off and back on.
        /// </summary>
        public bool IsAllTypesChecked
        {
            get => isAllTypesChecked;
            set
            {
                if (isAllTypesChecked == value) return;
                isAllTypesChecked = value;
                OnPropertyChanged(nameof(IsAllTypesChecked));
                // Runs after the switch's own notification, so listeners see the switch change
                // before the three flags follow it.
                if(isAllTypesChecked)
                {
                    IsBothChecked = true;
                    IsDropOffChecked = true;
                    IsPickUpChecked = true;
                }
                else
                {
                    IsBothChecked = false;
                    IsDropOffChecked = false;
                    IsPickUpChecked = false;
                }
            }
        }
        /// <summary>
        /// The same one-way cascade as IsAllTypesChecked, applied to the four status flags.
        /// </summary>
        public bool IsAllStatusChecked
        {
            get => isAllStatusChecked;
            set
            {
                if (isAllStatusChecked == value) return;
                isAllStatusChecked = value;
                OnPropertyChanged(nameof(IsAllStatusChecked));
                // Runs after the switch's own notification, so the four status flags change in the
                // order shown.
                if (isAllStatusChecked)
                {
                    IsIncompleteChecked = true;
                    IsReadyChecked = true;
                    IsInProgressChecked = true;
                    IsDoneChecked = true;
                }
                else
                {
                    IsIncompleteChecked = false;
                    IsReadyChecked = false;
                    IsInProgressChecked = false;
                    IsDoneChecked = false;
                }
            }
        }
    }
}
