// Stand-in for the Ninject dependency-injection container, which no registry here serves.
// It holds only what the program calls: modules, Bind<T>().To<U>(), InSingletonScope(),
// WithConstructorArgument(name, value) and Get<T>(). An unbound concrete class is built by
// constructor injection; without InSingletonScope every Get makes a new instance.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ninject.Modules;

namespace Ninject
{
    public interface IKernel
    {
        object Get(Type service);
    }

    public class StandardKernel : IKernel
    {
        private readonly Dictionary<Type, Binding> _bindings = new Dictionary<Type, Binding>();
        private readonly object _lock = new object();

        public StandardKernel(params NinjectModule[] modules)
        {
            foreach (var module in modules)
            {
                module.OnLoad(this);
            }
        }

        internal void AddBinding(Binding binding)
        {
            // A second Bind for the same service replaces the first here, whereas Ninject keeps
            // both bindings and throws on Get when more than one matches.
            _bindings[binding.Service] = binding;
        }

        public object Get(Type service)
        {
            lock (_lock)
            {
                object instance;
                if (!TryGet(service, out instance))
                {
                    // Ninject throws its own ActivationException here, not
                    // InvalidOperationException.
                    throw new InvalidOperationException("Cannot resolve " + service.FullName);
                }
                return instance;
            }
        }

        private bool TryGet(Type service, out object instance)
        {
            Binding binding;
            if (_bindings.TryGetValue(service, out binding))
            {
                if (binding.Singleton && binding.Instance != null)
                {
                    instance = binding.Instance;
                    return true;
                }
                if (!TryCreate(binding.Implementation, binding.Arguments, out instance))
                {
                    return false;
                }
                if (binding.Singleton)
                {
                    binding.Instance = instance;
                }
                return true;
            }
            if (service == typeof(IKernel))
            {
                instance = this;
                return true;
            }
            instance = null;
            if (service.IsAbstract || service.IsInterface || service.IsPrimitive || service == typeof(string))
            {
                return false;
            }
            return TryCreate(service, new Dictionary<string, object>(), out instance);
        }

        // The constructor with the most parameters that can all be filled wins.
        private bool TryCreate(Type type, IDictionary<string, object> arguments, out object instance)
        {
            // Non-public constructors are tried as well, whereas Ninject by default injects only
            // through public ones.
            var constructors = type.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length);
            foreach (var constructor in constructors)
            {
                var parameters = constructor.GetParameters();
                var values = new object[parameters.Length];
                var filled = true;
                // A dependency cycle recurses through TryGet until the stack overflows, whereas
                // Ninject detects the cycle and throws ActivationException.
                for (var i = 0; i < parameters.Length && filled; i++)
                {
                    object value;
                    if (arguments.TryGetValue(parameters[i].Name, out value))
                    {
                        values[i] = value;
                    }
                    else if (TryGet(parameters[i].ParameterType, out value))
                    {
                        values[i] = value;
                    }
                    else if (parameters[i].HasDefaultValue)
                    {
                        values[i] = parameters[i].DefaultValue;
                    }
                    else
                    {
                        filled = false;
                    }
                }
                if (filled)
                {
                    instance = constructor.Invoke(values);
                    return true;
                }
            }
            instance = null;
            return false;
        }
    }

    internal class Binding
    {
        internal Binding(Type service)
        {
            Service = service;
            Implementation = service;
            Arguments = new Dictionary<string, object>();
        }

        internal Type Service { get; private set; }
        internal Type Implementation { get; set; }
        internal bool Singleton { get; set; }
        internal object Instance { get; set; }
        internal IDictionary<string, object> Arguments { get; private set; }
    }

    public class BindingBuilder<T>
    {
        private readonly Binding _binding;

        internal BindingBuilder(Binding binding)
        {
            _binding = binding;
        }

        public BindingBuilder<T> To<TImplementation>() where TImplementation : T
        {
            _binding.Implementation = typeof(TImplementation);
            return this;
        }

        public BindingBuilder<T> InSingletonScope()
        {
            _binding.Singleton = true;
            return this;
        }

        public BindingBuilder<T> WithConstructorArgument(string name, object value)
        {
            _binding.Arguments[name] = value;
            return this;
        }
    }

    public static class ResolutionExtensions
    {
        public static T Get<T>(this IKernel kernel)
        {
            return (T)kernel.Get(typeof(T));
        }
    }
}

namespace Ninject.Modules
{
    public abstract class NinjectModule
    {
        private StandardKernel _kernel;

        public IKernel Kernel
        {
            get { return _kernel; }
        }

        public abstract void Load();

        internal void OnLoad(StandardKernel kernel)
        {
            _kernel = kernel;
            Load();
        }

        protected BindingBuilder<T> Bind<T>()
        {
            var binding = new Binding(typeof(T));
            _kernel.AddBinding(binding);
            return new BindingBuilder<T>(binding);
        }
    }
}
