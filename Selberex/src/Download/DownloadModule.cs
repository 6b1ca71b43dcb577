/*
 * Ninject module that registers the download status and the download service as singletons, each
 * given this module's kernel as its "kernel" constructor argument.
 */
using Ninject.Modules;

namespace Selberex.Download
{
    class DownloadModule : NinjectModule
    {
        public override void Load()
        {
            Bind<IDownloadStatus>().To<DownloadStatus>().InSingletonScope()
                .WithConstructorArgument("kernel", Kernel);
            Bind<IDownloadService>().To<DownloadService>().InSingletonScope()
                .WithConstructorArgument("kernel", Kernel);
        }
    }
}
