/*
 * Registers ImageLoader as the single shared IImageLoader that Ninject hands out.
 */
using Ninject.Modules;

namespace Selberex.Util
{
    internal class UtilModule : NinjectModule
    {
        public override void Load()
        {
            Bind<IImageLoader>().To<ImageLoader>().InSingletonScope();
        }
    }
}
