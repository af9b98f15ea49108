// Stand-in for Prism.Ioc: the registry and provider that the application's RegisterTypes and
// App.Resolve use; the container itself lives in the Prism.DryIoc.Forms stand-in.
using System;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);
    }

    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance(Type type, object instance);
        IContainerRegistry RegisterSingleton(Type from, Type to);
        IContainerRegistry Register(Type from, Type to);
    }

    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
        void RegisterFactory(Type type, Func<object> factory);
    }

    public static class ContainerExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));

        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry registry) => registry.RegisterSingleton(typeof(T), typeof(T));

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom => registry.RegisterSingleton(typeof(TFrom), typeof(TTo));

        /// <summary>
        /// Registers a page for navigation under its class name, with the view model it gets.
        /// </summary>
        public static IContainerRegistry RegisterForNavigation<TView, TViewModel>(this IContainerRegistry registry) where TView : Page
        {
            ViewModelLocationProvider.Register(typeof(TView), typeof(TViewModel));
            return registry.RegisterForNavigation<TView>();
        }

        public static IContainerRegistry RegisterForNavigation<TView>(this IContainerRegistry registry) where TView : Page
        {
            Navigation.PageNavigationRegistry.Register(typeof(TView).Name, typeof(TView));
            return registry.Register(typeof(TView), typeof(TView));
        }
    }
}
