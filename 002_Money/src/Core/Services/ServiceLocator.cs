using System;
using System.Collections.Generic;

namespace Money.Core.Services
{
    /// <summary>
    /// Registers one implementation per contract; each is created on its first Resolve.
    /// </summary>
    public class ServiceLocator
    {
        public static ServiceLocator Instance { get; } = new ServiceLocator();

        readonly Dictionary<Type, Lazy<object>> services = new Dictionary<Type, Lazy<object>>();

        public void Add<TContract, TImplementation>() where TImplementation : TContract, new()
        {
            services[typeof(TContract)] = new Lazy<object>(() => new TImplementation());
        }

        public T Resolve<T>()
        {
            return (T)services[typeof(T)].Value;
        }
    }
}
