/*
 * Holds the client's id, logo URL and name as bindable strings. The setters are internal, so only
 * code in this assembly can assign them, while views can still read and bind to them.
 */
using Prism.Mvvm;
using System;

namespace TalviTix.Core.ViewModels.Domain
{
    public class ClientViewModel : BindableBase
    {
        private string id;
        public string Id
        {
            get => id;
            internal set
            {
                // Under ordinal equality, a null-to-null or identical assignment raises no
                // PropertyChanged, while a case-only difference does.
                if (string.Equals(id, value, StringComparison.Ordinal))
                    return;

                id = value;
                OnPropertyChanged();
            }
        }

        private string logoUrl;
        public string LogoUrl
        {
            get => logoUrl;
            internal set
            {
                if (string.Equals(logoUrl, value, StringComparison.Ordinal))
                    return;

                logoUrl = value;
                OnPropertyChanged();
            }
        }

        private string name;
        public string Name
        {
            get => name;
            internal set
            {
                if (string.Equals(name, value, StringComparison.Ordinal))
                    return;

                name = value;
                OnPropertyChanged();
            }
        }
    }
}
