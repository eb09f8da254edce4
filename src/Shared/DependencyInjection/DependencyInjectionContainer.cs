/*
 * Per-platform service containers. GlobalServices hands out one container per platform and creates
 * it on first request. Each container maps a type to a single service instance.
 */
using System;
using System.Collections.Concurrent;

namespace Quest.Shared.DependencyInjection
{
    public sealed class DependencyInjectionContainer
    {
        readonly ConcurrentDictionary<Type, object> m_services = new ConcurrentDictionary<Type, object>();

        public void Register<T>(T service)
        {
            // Keyed by the type argument, not the runtime type: Register<IFoo>(x) is found by
            // Get<IFoo> but not by Get<Foo>. Registering a type again replaces the earlier
            // service.
            m_services[typeof(T)] = service;
        }

        public T Get<T>()
        {
            // A type never registered throws KeyNotFoundException.
            return (T)m_services[typeof(T)];
        }
    }

    public static class GlobalServices
    {
        static readonly ConcurrentDictionary<ProviderPlatforms, DependencyInjectionContainer> m_containers = new ConcurrentDictionary<ProviderPlatforms, DependencyInjectionContainer>();

        public static DependencyInjectionContainer GetContainer(ProviderPlatforms platform)
        {
            // GetOrAdd may run the factory more than once under concurrent first calls, but only
            // one container is stored, and every caller gets that one.
            return m_containers.GetOrAdd(platform, p => new DependencyInjectionContainer());
        }
    }
}
