/*
 * Keeps one process-wide service provider, set by Initialize, and resolves services from it;
 * GetService throws until Initialize has run.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace PrinoVex.Helpers
{
    public static class ServiceHelper
    {
        public static IServiceProvider? Services { get; private set; }

        public static void Initialize(IServiceProvider serviceProvider)
        {
            Services = serviceProvider;
        }

        public static T GetService<T>()
        {
            if (Services == null)
            {
                throw new Exception("Services is null in ServiceHelper");
            }

            // Returns null or default when T is not registered.
            return Services.GetService<T>();
        }
    }
}
