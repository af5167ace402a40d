/*
 * Holds one process-wide Unity container, created once in the static constructor, with
 * INetworkConnection mapped to NetworkConnection.
 */
using Unity;
namespace Pritelio.Application.Security
{
    public static class SecurityDependencyInjector
    {
        private static readonly UnityContainer container;

        static SecurityDependencyInjector()
        {
            container = new UnityContainer();
            container.RegisterType<INetworkConnection, NetworkConnection>();
        }

        public static IUnityContainer Container
        {
            get { return container; }
        }
    }

}
