// Stand-in for MVVM Light's SimpleIoc (GalaSoft.MvvmLight.Ioc): makes one instance per registered type and per key.
using System;
using System.Collections.Generic;

namespace GalaSoft.MvvmLight.Ioc
{
    public class SimpleIoc : IServiceProvider
    {
        private static SimpleIoc defaultInstance;
        private readonly Dictionary<Type, Type> implementations = new Dictionary<Type, Type>();
        private readonly Dictionary<(Type, string), object> instances = new Dictionary<(Type, string), object>();

        public static SimpleIoc Default => defaultInstance ?? (defaultInstance = new SimpleIoc());

        public void Register<TClass>() where TClass : class
        {
            Register<TClass, TClass>();
        }

        public void Register<TInterface, TClass>() where TInterface : class where TClass : class, TInterface
        {
            lock (implementations)
            {
                implementations[typeof(TInterface)] = typeof(TClass);
            }
        }

        public TService GetInstance<TService>()
        {
            return (TService)GetService(typeof(TService));
        }

        public TService GetInstance<TService>(string key)
        {
            return (TService)GetInstance(typeof(TService), key);
        }

        public object GetService(Type serviceType)
        {
            return GetInstance(serviceType, null);
        }

        private object GetInstance(Type serviceType, string key)
        {
            lock (implementations)
            {
                if (instances.TryGetValue((serviceType, key), out var instance))
                {
                    return instance;
                }

                if (!implementations.TryGetValue(serviceType, out var implementation))
                {
                    throw new InvalidOperationException($"Type not found in cache: {serviceType.FullName}.");
                }

                // Only a public parameterless constructor works here, unlike MVVM Light's
                // SimpleIoc, which fills constructor parameters with instances of registered
                // types.
                instance = Activator.CreateInstance(implementation);
                instances[(serviceType, key)] = instance;
                return instance;
            }
        }
    }
}
