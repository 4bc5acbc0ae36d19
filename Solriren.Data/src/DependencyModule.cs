/*
 * Autofac module that picks the MongoDB context from CloudSyncEnabled and then registers this
 * assembly's remaining types. With sync enabled it uses MongoDbContext plus a single
 * MongoCloudSyncSubscriber; otherwise it uses CloudMongoDbContext. When IsCloudApp is false,
 * CloudSyncBatchService and CloudSyncBatchRepository are added as singletons. When it is true,
 * those two types are not registered.
 */
using Autofac;
using Solriren.Data.Cloud;
using Solriren.Data.Database;
using Solriren.Data.Database.Repository;
using Solriren.Domain.Gateway.Cloud;
using Solriren.Shared.Attributes;
using System.Reflection;

namespace Solriren.Data
{
    [UnitTestCoverageExcludeAttribute("Deferred")]
    public class DependencyModule : Autofac.Module
    {
        public bool IsCloudApp { get; set; }
        public bool CloudSyncEnabled { get; set; }
        protected override void Load(ContainerBuilder builder)
        {
            List<Type> localSingletons = new()
            {
                typeof(CloudSyncBatchService),
                typeof(CloudSyncBatchRepository)
            };

            if (CloudSyncEnabled)
            {
                builder.RegisterType<MongoCloudSyncSubscriber>().AsImplementedInterfaces().SingleInstance();
                // Registered without SingleInstance, so Autofac creates a new context, and with it
                // a new MongoClient, for each dependency it resolves.
                builder.RegisterType<MongoDbContext>().AsImplementedInterfaces();
            }
            else
            {
                builder.RegisterType<CloudMongoDbContext>().AsImplementedInterfaces();
            }


            if (!IsCloudApp)
            {
                localSingletons.ForEach(a => builder.RegisterType(a).AsSelf().AsImplementedInterfaces().SingleInstance());
                // The context and subscriber types are excluded so the scan cannot add a later
                // registration, which Autofac would prefer over the choice made above.
                builder.RegisterAssemblyTypes(Assembly.GetExecutingAssembly())
                    .Where(x => localSingletons.Contains(x) == false)
                    .Except<MongoDbContext>()
                    .Except<CloudMongoDbContext>()
                    .Except<MongoCloudSyncSubscriber>()
                    .AsSelf()
                    .AsImplementedInterfaces();
            }
            else
            {
                builder.RegisterAssemblyTypes(Assembly.GetExecutingAssembly())
                    .Where(x => localSingletons.Contains(x) == false)
                    .Except<MongoDbContext>()
                    .Except<CloudMongoDbContext>()
                    .Except<MongoCloudSyncSubscriber>()
                    .AsSelf()
                    .AsImplementedInterfaces();
            }
        }
    }
}
