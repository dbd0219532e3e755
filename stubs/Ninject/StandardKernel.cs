// Stand-in for Ninject: a small dependency-injection kernel with the bindings, constructor and
// [Inject] property injection, [Optional], ConstructorArgument and IInitializable that the game uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ninject.Parameters;
using Ninject.Syntax;

namespace Ninject
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Field)]
    public class InjectAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property)]
    public class OptionalAttribute : Attribute { }

    /// <summary>Called by the kernel once an instance is created or injected.</summary>
    public interface IInitializable
    {
        void Initialize();
    }

    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message) { }
    }

    public interface IKernel : IDisposable
    {
        IBindingToSyntax<T> Bind<T>();
        IBindingToSyntax<T1> Bind<T1, T2>();
        void Unbind<T>();
        T Get<T>(params IParameter[] parameters);
        object Get(Type service, params IParameter[] parameters);
        void Inject(object instance, params IParameter[] parameters);
    }

    public class StandardKernel : IKernel
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private readonly Dictionary<Type, Binding> bindings = new Dictionary<Type, Binding>();

        internal class Binding
        {
            public Type Implementation;
            public Func<object> Factory;
            public bool Singleton;
            public object Instance;
            public bool HasInstance;
        }

        public IBindingToSyntax<T> Bind<T>() => Bind<T>(typeof(T));

        public IBindingToSyntax<T1> Bind<T1, T2>() => Bind<T1>(typeof(T1), typeof(T2));

        private IBindingToSyntax<T> Bind<T>(params Type[] services)
        {
            var binding = new Binding { Implementation = typeof(T) };
            // Each Bind here replaces any earlier binding of the same service, so a service has at
            // most one binding; Ninject keeps every binding, so its Get throws when more than one
            // matches and an array request gets them all.
            foreach (var service in services) bindings[service] = binding;
            return new BindingBuilder<T>(binding);
        }

        public void Unbind<T>() => bindings.Remove(typeof(T));

        public T Get<T>(params IParameter[] parameters) => (T)Get(typeof(T), parameters);

        public object Get(Type service, params IParameter[] parameters)
        {
            if (!TryResolve(service, parameters, out var instance))
                throw new ActivationException("Error activating " + service.Name + ": no binding is available and the type is not self-bindable.");
            return instance;
        }

        public void Inject(object instance, params IParameter[] parameters)
        {
            for (var type = instance.GetType(); type != null; type = type.BaseType)
            {
                // Non-public properties are injected here too, while Ninject leaves them out
                // unless its InjectNonPublic setting is on.
                foreach (var property in type.GetProperties(Members))
                {
                    if (!property.IsDefined(typeof(InjectAttribute), true) || property.SetMethod == null) continue;
                    // The parameters given to Inject are ignored here, while Ninject applies any
                    // PropertyValue parameters it is given.
                    if (TryResolve(property.PropertyType, new IParameter[0], out var value))
                        property.SetValue(instance, value);
                    else if (!property.IsDefined(typeof(OptionalAttribute), true))
                        throw new ActivationException("Error activating " + property.PropertyType.Name + " for " + type.Name + "." + property.Name);
                }
            }
            (instance as IInitializable)?.Initialize();
        }

        private bool TryResolve(Type service, IParameter[] parameters, out object instance)
        {
            instance = null;
            if (service == typeof(IKernel) || service == typeof(StandardKernel))
            {
                instance = this;
                return true;
            }
            if (bindings.TryGetValue(service, out var binding)) return Activate(binding, parameters, out instance);
            if (service.IsArray)
            {
                var element = service.GetElementType();
                // The array holds one element when its element type has a binding and is empty
                // otherwise, unlike Ninject, which fills it with one instance for each binding.
                var array = Array.CreateInstance(element, bindings.ContainsKey(element) ? 1 : 0);
                if (array.Length == 1) array.SetValue(Get(element), 0);
                instance = array;
                return true;
            }
            if (service.IsAbstract || service.IsInterface || service.IsPrimitive || service == typeof(string) || service.IsValueType) return false;
            return Create(service, parameters, out instance);
        }

        private bool Activate(Binding binding, IParameter[] parameters, out object instance)
        {
            if (binding.HasInstance)
            {
                instance = binding.Instance;
                return true;
            }
            if (binding.Factory != null)
            {
                instance = binding.Factory();
                Inject(instance);
            }
            else if (!Create(binding.Implementation, parameters, out instance)) return false;
            if (binding.Singleton)
            {
                binding.Instance = instance;
                binding.HasInstance = true;
            }
            return true;
        }

        /// <summary>
        /// Uses the [Inject] constructor, else the one with the most parameters that can all be
        /// resolved; then injects the properties and initializes.
        /// </summary>
        private bool Create(Type type, IParameter[] parameters, out object instance)
        {
            instance = null;
            var constructors = type.GetConstructors().OrderByDescending(c => c.IsDefined(typeof(InjectAttribute), false)).ThenByDescending(c => c.GetParameters().Length);
            foreach (var constructor in constructors)
            {
                var ps = constructor.GetParameters();
                var args = new object[ps.Length];
                bool ok = true;
                for (int i = 0; i < ps.Length && ok; i++)
                {
                    var given = parameters.OfType<ConstructorArgument>().FirstOrDefault(a => a.Name == ps[i].Name);
                    if (given != null) args[i] = given.Value;
                    else if (TryResolve(ps[i].ParameterType, new IParameter[0], out var value)) args[i] = value;
                    else if (ps[i].IsDefined(typeof(OptionalAttribute), false) || ps[i].HasDefaultValue) args[i] = ps[i].HasDefaultValue ? ps[i].DefaultValue : null;
                    else ok = false;
                }
                if (!ok) continue;
                instance = constructor.Invoke(args);
                Inject(instance);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Disposing only drops the bindings here; Ninject also disposes the disposable instances
        /// it keeps in its scopes.
        /// </summary>
        public void Dispose() => bindings.Clear();
    }
}

namespace Ninject.Parameters
{
    public interface IParameter
    {
        string Name { get; }
    }

    public class ConstructorArgument : IParameter
    {
        public ConstructorArgument(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }
}

namespace Ninject.Syntax
{
    public interface IBindingToSyntax<T>
    {
        IBindingInSyntax<T> To<TImplementation>() where TImplementation : T;
        IBindingInSyntax<T> ToSelf();
        IBindingInSyntax<T> ToConstant<TImplementation>(TImplementation value) where TImplementation : T;
        IBindingInSyntax<T> ToMethod(Func<T> method);
    }

    public interface IBindingInSyntax<T>
    {
        void InSingletonScope();
        void InTransientScope();
    }

    internal class BindingBuilder<T> : IBindingToSyntax<T>, IBindingInSyntax<T>
    {
        private readonly StandardKernel.Binding binding;

        public BindingBuilder(StandardKernel.Binding binding) { this.binding = binding; }

        public IBindingInSyntax<T> To<TImplementation>() where TImplementation : T
        {
            binding.Implementation = typeof(TImplementation);
            return this;
        }

        public IBindingInSyntax<T> ToSelf() => this;

        /// <summary>A constant is injected the first time it is asked for, as Ninject activates it.</summary>
        public IBindingInSyntax<T> ToConstant<TImplementation>(TImplementation value) where TImplementation : T
        {
            binding.Factory = () => value;
            binding.Singleton = true;
            return this;
        }

        public IBindingInSyntax<T> ToMethod(Func<T> method)
        {
            binding.Factory = () => method();
            return this;
        }

        public void InSingletonScope() => binding.Singleton = true;

        public void InTransientScope() => binding.Singleton = false;
    }
}
