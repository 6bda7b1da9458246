/*
 * Autofac module registering DbContext and DepersonService as IDepersonService, each with one
 * instance per lifetime scope, which under ASP.NET Core means one per request.
 */
using ASP.Deperson.Logic.BusinessLogic;
using ASP.Deperson.Logic.DataAccess;
using Autofac;

namespace ASP.Deperson.App.Wireup
{
    public class DepersonAppModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<DbContext>().InstancePerLifetimeScope();
            builder.RegisterType<DepersonService>().As<IDepersonService>().InstancePerLifetimeScope();
        }
    }
}
