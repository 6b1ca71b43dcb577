using Ninject.Modules;

namespace Selberex.Thumbnails
{
    class ThumbnailModule : NinjectModule
    {
        public override void Load()
        {
            // A singleton, so the whole program shares the service's cache.
            Bind<IThumbnailService>().To<ThumbnailService>().InSingletonScope()
                .WithConstructorArgument("kernel", Kernel);
        }
    }
}
