/*
 * Turns the checkbox states held in the shared context's FilterTicket into lists of ticket types
 * and statuses, and stores them back on that context. It then closes the modal page, passing both
 * lists to the previous page as pipe-separated strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TalviTix.Core.Events;
using TalviTix.Core.ViewModels.Domain;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;

namespace TalviTix.Core.ViewModels
{
    public class FilterTicketsPageViewModel : ViewModelBase
    {
        ContextViewModel context;
        public ContextViewModel Context
        {
            get => context;
            set
            {
                if (Equals(context, value))
                {
                    return;
                }

                context = value;
                OnPropertyChanged();
            }
        }

        public FilterTicketsPageViewModel(INavigationService navigationService,
                                          ContextViewModel contextViewModel) : base(navigationService)
        {
            // The context is shared, so the checkbox states and the lists built here are visible
            // to other view models that hold it.
            Context = contextViewModel;
        }

        public DelegateCommand ApplyFilterCommand => new DelegateCommand(ApplyFilter);

        async void ApplyFilter()
        {
            // New lists are built on every apply, so unchecked boxes drop out instead of adding to
            // older values.
            Context.FilterTypes = new List<string>();

            // Types are added in a fixed order: drop-off, then both, then pick-up.
            if (Context.FilterTicket.IsDropOffChecked)
            {
                Context.FilterTypes.Add("droppingoff");
            }

            if (Context.FilterTicket.IsBothChecked)
            {
                Context.FilterTypes.Add("droppingoff-pickingup");
            }

            if (Context.FilterTicket.IsPickUpChecked)
            {
                Context.FilterTypes.Add("pickingup");
            }

            Context.FilterStatus = new List<string>();

            if (Context.FilterTicket.IsIncompleteChecked)
            {
                Context.FilterStatus.Add("Incomplete");
            }

            if (Context.FilterTicket.IsReadyChecked)
            {
                Context.FilterStatus.Add("Ready");
            }

            if (Context.FilterTicket.IsInProgressChecked)
            {
                Context.FilterStatus.Add("InProgress");
            }

            if (Context.FilterTicket.IsDoneChecked)
            {
                Context.FilterStatus.Add("Done");
            }

            // With drop-off and pick-up checked, FilteredTypes is "droppingoff|pickingup". With no
            // status checked, FilteredStatus is an empty string.
            var navigationParameters = new NavigationParameters
            {
                { "FilteredTypes", string.Join("|", Context.FilterTypes) },
                { "FilteredStatus", string.Join("|", Context.FilterStatus) }
            };

            await NavigationService.GoBackAsync(navigationParameters, useModalNavigation: true).ConfigureAwait(true);
        }
    }
}
