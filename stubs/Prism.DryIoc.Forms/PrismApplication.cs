// Stand-in for Prism.DryIoc.Forms: PrismApplication with a small constructor-injection container
// in place of DryIoc (singletons, transients, instances, factories and unregistered concrete
// classes, built through their public constructor with the most parameters).
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Ioc;

namespace Prism.DryIoc
{
    public abstract class PrismApplication : PrismApplicationBase
    {
        protected PrismApplication(IPlatformInitializer initializer = null) : base(initializer)
        {
        }

        protected override IContainerExtension CreateContainerExtension() => new DryIocContainerExtension();
    }

    public class DryIocContainerExtension : IContainerExtension
    {
        readonly Dictionary<Type, Func<object>> registrations = new Dictionary<Type, Func<object>>();

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            registrations[type] = () => instance;
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type from, Type to)
        {
            object instance = null;
            registrations[from] = () => instance ?? (instance = Create(to));
            return this;
        }

        public IContainerRegistry Register(Type from, Type to)
        {
            registrations[from] = () => Create(to);
            return this;
        }

        public void RegisterFactory(Type type, Func<object> factory) => registrations[type] = factory;

        /// <summary>
        /// A type with nothing registered that is abstract or an interface throws
        /// InvalidOperationException here, where DryIoc throws its own ContainerException.
        /// </summary>
        public object Resolve(Type type)
        {
            if (registrations.TryGetValue(type, out var factory))
                return factory();
            if (type.IsAbstract || type.IsInterface)
                throw new InvalidOperationException($"Nothing is registered for {type.FullName}.");
            return Create(type);
        }

        object Create(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            var arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
            return constructor.Invoke(arguments);
        }
    }
}
