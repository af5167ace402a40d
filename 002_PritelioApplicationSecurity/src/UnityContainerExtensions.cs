/*
 * Resolves a type from a Unity container and falls back to a caller-supplied factory when
 * resolution throws ResolutionFailedException. Any other exception still propagates.
 */
using System;
using Unity;

namespace Pritelio.Application.Security
{
    public static class UnityContainerExtensions
    {
        public static T ResolveWithDefault<T>(this IUnityContainer container, Func<T> createDefault )
        {
            try
            {
                return container.Resolve<T>();
            }
            catch (ResolutionFailedException)
            {
                return createDefault();
            }
        }
    }
}
