/*
 * Base for page view models. It keeps the navigation service given to the constructor, exposes a
 * notifying Title, and implements Prism's navigation, initialize and destroy hooks as empty
 * virtual methods for subclasses to override. NavigationService has a private setter, so only this
 * constructor assigns it.
 */
using Prism.Mvvm;
using Prism.Navigation;
using System;

namespace TalviTix.Core.ViewModels
{
	public class ViewModelBase : BindableBase, INavigationAware, IInitialize, IDestructible
    {
        private INavigationService navigationService;
        public INavigationService NavigationService
        {
            get => navigationService;
            private set
            {
                if (Equals(navigationService, value))
                    return;

                navigationService = value;
                OnPropertyChanged();
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                    return;

                // The ordinal check returns early; otherwise SetProperty stores the value and
                // raises PropertyChanged for Title.
                SetProperty(ref _title, value);
            }
        }

        public ViewModelBase(INavigationService navigationService)
        {
            NavigationService = navigationService;
        }

        string _title;

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public virtual void Initialize(INavigationParameters parameters)
        {

        }

        public virtual void Destroy()
        {

        }
    }
}
