/*
 * Binds IRatingService to one shared RatingService, built with the Ninject kernel as its "kernel"
 * constructor argument.
 */
using Ninject.Modules;

namespace Selberex.Rating
{
    class RatingModule : NinjectModule
    {
        public override void Load()
        {
            Bind<IRatingService>()
                .To<RatingService>()
                .InSingletonScope()
                .WithConstructorArgument("kernel", Kernel);
        }
    }
}
