// Stand-in for Prism's container abstraction (Prism.Ioc) with a small working container behind it.
// It is also a CommonServiceLocator provider, so ServiceLocator.Current and the modules see the
// same registrations.
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Prism.Ioc
{
    /// <summary>
    /// Prism's IContainerRegistry also declares named registrations and IsRegistered; this stub
    /// declares only these three unnamed ones.
    /// </summary>
    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance(Type type, object instance);
        IContainerRegistry RegisterSingleton(Type from, Type to);
        IContainerRegistry Register(Type from, Type to);
    }

    /// <summary>
    /// Prism's IContainerProvider also has a Resolve that takes a registration name; this stub
    /// resolves by type only.
    /// </summary>
    public interface IContainerProvider
    {
        object Resolve(Type type);
    }

    /// <summary>
    /// Prism's IContainerExtension also declares FinalizeExtension; this stub adds nothing to the
    /// two interfaces it joins.
    /// </summary>
    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
    }

    public static class ContainerExtensions
    {
        public static IContainerRegistry RegisterInstance<TInterface>(this IContainerRegistry registry, TInterface instance)
            => registry.RegisterInstance(typeof(TInterface), instance);

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
            => registry.RegisterSingleton(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
            => registry.Register(typeof(TFrom), typeof(TTo));

        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));
    }

    /// <summary>
    /// Maps a service type to an instance, a singleton type or a transient type. An unregistered
    /// concrete class is built on each request; constructor arguments are resolved from the
    /// container, using the public constructor with the most parameters.
    /// </summary>
    public class Container : ServiceLocatorImplBase, IContainerExtension
    {
        class Registration
        {
            public Type To;
            public bool Singleton;
            public object Instance;
        }

        readonly Dictionary<Type, Registration> _registrations = new Dictionary<Type, Registration>();
        readonly object _lock = new object();

        public Container()
        {
            RegisterInstance(typeof(IContainerProvider), this);
            RegisterInstance(typeof(IContainerRegistry), this);
            RegisterInstance(typeof(IContainerExtension), this);
            RegisterInstance(typeof(IServiceLocator), this);
        }

        public IContainerRegistry RegisterInstance(Type type, object instance)
            => Add(type, new Registration { To = instance.GetType(), Singleton = true, Instance = instance });

        public IContainerRegistry RegisterSingleton(Type from, Type to) => Add(from, new Registration { To = to, Singleton = true });

        public IContainerRegistry Register(Type from, Type to) => Add(from, new Registration { To = to });

        public bool IsRegistered(Type type)
        {
            lock (_lock) return _registrations.ContainsKey(type);
        }

        IContainerRegistry Add(Type from, Registration registration)
        {
            lock (_lock) _registrations[from] = registration;
            return this;
        }

        public object Resolve(Type type) => Resolve(type, new Stack<Type>());

        object Resolve(Type type, Stack<Type> building)
        {
            Registration registration;
            lock (_lock)
            {
                _registrations.TryGetValue(type, out registration);
                if (registration != null && registration.Instance != null) return registration.Instance;
            }
            Type to = registration?.To ?? type;
            if (to.IsInterface || to.IsAbstract)
                throw new ActivationException($"No registration for {type.FullName}");
            if (building.Contains(to))
                throw new ActivationException($"Circular dependency while building {to.FullName}");

            building.Push(to);
            object instance;
            try
            {
                instance = Build(to, building);
            }
            finally
            {
                building.Pop();
            }

            if (registration != null && registration.Singleton)
            {
                lock (_lock)
                {
                    // Another thread may have built the singleton meanwhile; the first one stays.
                    if (registration.Instance == null) registration.Instance = instance;
                    return registration.Instance;
                }
            }
            return instance;
        }

        object Build(Type type, Stack<Type> building)
        {
            ConstructorInfo ctor = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                ?? type.GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (ctor == null)
                throw new ActivationException($"{type.FullName} has no usable constructor");
            object[] args = ctor.GetParameters().Select(p => Resolve(p.ParameterType, building)).ToArray();
            try
            {
                return ctor.Invoke(args);
            }
            catch (TargetInvocationException ex)
            {
                throw new ActivationException($"Building {type.FullName} failed", ex.InnerException);
            }
        }

        protected override object DoGetInstance(Type serviceType, string key) => Resolve(serviceType);

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            if (IsRegistered(serviceType)) yield return Resolve(serviceType);
        }
    }
}
