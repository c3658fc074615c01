/*
 * Registers the library's services with Unity: the channel factory resolves to a new instance each
 * time, and the users model to one shared instance.
 */
using Unity;

namespace IxriNo.Common
{
    public static class Bootstrapper
    {
        public static void Bootstrap(IUnityContainer container)
        {
            container.RegisterType<Applications.IApplicationChannelFactory, Applications.ApplicationChannelFactory>();
            container.RegisterSingleton<Users.IUsersModel, Users.UsersModel>();
        }
    }
}
