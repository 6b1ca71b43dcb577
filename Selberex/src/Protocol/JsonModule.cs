using Ninject.Modules;

namespace Selberex.Protocol
{
    /// <summary>
    /// Speaks JSON with the daemon: ProtocolConnection gets its generator and parser from here.
    /// </summary>
    class JsonModule : NinjectModule
    {
        public override void Load()
        {
            Bind<IRequestGenerator>().To<JsonRequestGenerator>();
            Bind<IRequestParser>().To<JsonRequestParser>();
        }
    }
}
