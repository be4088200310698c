using Microsoft.Extensions.DependencyInjection;
using System;

namespace Get.Front.RemarkedPlugin.Helpers
{
    internal static class DependencyInjectionHelper
    {
        public static IServiceProvider ServiceProvider { get; set; }

        public static T GetService<T>()
        {
            return ServiceProvider.GetService<T>();
        }

        public static T GetScopedService<T>()
        {
            return ServiceProvider.CreateScope().ServiceProvider.GetService<T>();
        }
    }
}
