// Stand-in for Prism.Forms' Prism.Mvvm: BindableBase and the view-model locator.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Mvvm")]

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) => OnPropertyChanged(propertyName);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Maps views to view models (filled by RegisterForNavigation) and builds them through the
    /// factory the application sets.
    /// </summary>
    public static class ViewModelLocationProvider
    {
        static readonly Dictionary<Type, Type> map = new Dictionary<Type, Type>();
        static Func<object, Type, object> factory = (view, type) => Activator.CreateInstance(type);

        public static void Register(Type viewType, Type viewModelType) => map[viewType] = viewModelType;

        public static void SetDefaultViewModelFactory(Func<object, Type, object> viewModelFactory) => factory = viewModelFactory;

        public static object CreateViewModel(object view)
        {
            // A view with no registered view model gets null here, where Prism falls back on its
            // naming convention to find one.
            return map.TryGetValue(view.GetType(), out var type) ? factory(view, type) : null;
        }
    }

    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty =
            BindableProperty.CreateAttached("AutowireViewModel", typeof(bool?), typeof(ViewModelLocator), null,
                propertyChanged: OnAutowireViewModelChanged);

        public static bool? GetAutowireViewModel(BindableObject bindable) => (bool?)bindable.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject bindable, bool? value) => bindable.SetValue(AutowireViewModelProperty, value);

        static void OnAutowireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if ((bool?)newValue == true && bindable.BindingContext == null)
                bindable.BindingContext = ViewModelLocationProvider.CreateViewModel(bindable);
        }
    }
}
