namespace Zentevik.iX.DependencyInjection
{
    using System;

    /// <summary>
    /// Static access point for Application scope objects. It delegates to a single resolver instance, which allows a
    /// clean api for interfacing with Application scope objects.
    /// </summary>
    public static class ComponentResolver
    {
        #region Singleton Members

        /// <summary>
        /// The resolver implementation backing this class
        /// </summary>
        private static readonly ComponentResolverImpl _impl = new ComponentResolverImpl();

        /// <summary>
        /// Gets the Application scope instance of <typeparamref name="T"/>
        /// </summary>
        /// <returns>The singleton object</returns>
        public static T Resolve<T>() where T : class, IComponentResolvable, new()
        {
            // Every public member forwards to the single _impl created when this class is first
            // touched. All callers in the process therefore share one set of registrations, and
            // this class keeps no state of its own.
            return _impl.Resolve<T>();
        }

        /// <summary>
        /// Gets the Application scope instance of <typeparamref name="T"/>, but does not initialize at start up
        /// </summary>
        /// <returns>The singleton object</returns>
        public static Lazy<T> LazyResolve<T>() where T : class, IComponentResolvable, new()
        {
            // Returns a Lazy<T> rather than T, so the caller decides when Value is read. The new()
            // constraint matches Resolve<T>, so both accept the same set of types.
            return _impl.LazyResolve<T>();
        }

        #endregion

        #region Component Registration

        /// <summary>
        /// Registers a single instance of the <paramref name="t"/> to be the Application scope of <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">The type forthe Application Scope registration</typeparam>
        /// <param name="t">The instance to be used for the registration</param>
        public static void Register<T>(T t) where T : class, IComponentResolvable
        {
            // The caller supplies the instance, so T needs no parameterless constructor here,
            // unlike the parameterless overloads.
            _impl.Register<T>(t);
        }

        /// <summary>
        /// Registers an instance of the <typeparamref name="T"/> to be the Application scope implementation of the
        /// <typeparamref name="TInterface"/>.
        /// </summary>
        /// <typeparam name="T">The Type to use for the Application scope implementation</typeparam>
        /// <typeparam name="TInterface">The interface to have the Application scope implementation</typeparam>
        public static void Register<T, TInterface>()
            where T : class, IComponentResolvable, TInterface, new()
        {
            // T must itself implement TInterface, which the compiler enforces. TInterface carries
            // no IComponentResolvable constraint; that constraint sits on T.
            _impl.Register<T, TInterface>();
        }

        /// <summary>
        /// Registers an instance of the <typeparamref name="T"/> to be the Application scope implementation of the 
        /// <typeparamref name="TBase"/>.
        /// </summary>
        /// <typeparam name="T">The Type to use for the Application scope implementation</typeparam>
        /// <typeparam name="TBase">The Type to have the Application scope implementation</typeparam>
        /// <param name="t">The instance to use</param>
        public static void RegisterSubclass<T, TBase>(T t)
            where T : class, TBase
            where TBase : class, IComponentResolvable
        {
            // Here the IComponentResolvable constraint is on TBase, the type being registered, and
            // T only needs to derive from it.
            _impl.RegisterSubclass<T, TBase>(t);
        }

        /// <summary>
        /// Registers an instance of the <typeparamref name="T"/> to be the Application scope implementation of the 
        /// <typeparamref name="TBase"/>.
        /// </summary>
        /// <typeparam name="T">The Type to use for the Application scope implementation</typeparam>
        /// <typeparam name="TBase">The Type to have the Application scope implementation</typeparam>
        public static void RegisterSubclass<T, TBase>()
            where T : class, TBase, new()
            where TBase : class, IComponentResolvable
        {
            // Same as the instance overload, but the instance is created through T's parameterless
            // constructor, which new() guarantees exists.
            _impl.RegisterSubclass<T, TBase>();
        }

        /// <summary>
        /// Registers a single instance of <typeparamref name="T"/> to be the Application scope implementation of
        /// <typeparamref name="T"/>, called with an options class.
        /// </summary>
        /// <typeparam name="T">The Type to be the Application scope implementation</typeparam>
        /// <typeparam name="TOptions">The type of the options object</typeparam>
        /// <param name="options">The options instance</param>
        public static void Register<T, TOptions>(TOptions options)
            where T : class, IComponentResolvable
        {
            // The same type is passed as both the registration key and the constructed type, so
            // this overload only registers T under itself. To register under an interface or base,
            // use the three-argument overload.
            _impl.ConstructAndRegister<T, T, TOptions>(options);
        }

        /// <summary>
        /// Registers an instance of <typeparamref name="TType"/> to be the Application scope implementation of the 
        /// <typeparamref name="TInterface"/>, called with an options class.
        /// </summary>
        /// <typeparam name="TInterface">The interface to have the Application scope implementation</typeparam>
        /// <typeparam name="TType">The type to have the Application scope implementation</typeparam>
        /// <typeparam name="TOptions">The type of the options object</typeparam>
        /// <param name="options">The options instance</param>
        public static void Register<TInterface, TType, TOptions>(TOptions options)
            where TInterface : class, IComponentResolvable
            where TType : class, TInterface
        {
            // The argument order here puts the registered interface first and the concrete type
            // second. The parameterless Register<T, TInterface> puts the concrete type first.
            // Swapping them at a call site can still compile when both types satisfy both
            // constraints.
            _impl.ConstructAndRegister<TInterface, TType, TOptions>(options);
        }

        #endregion

        #region Resolution

        /// <summary>
        /// Gets the Application scope object of the type <typeparamref name="T"/>
        /// </summary>
        /// <typeparam name="T">The type to get</typeparam>
        /// <returns>The object</returns>
        public static T ResolveInterface<T>()
        {
            // Unlike TryResolveInterface, this overload has no IComponentResolvable constraint, so
            // any T compiles here.
            return _impl.ResolveInterface<T>();
        }

        /// <summary>
        /// Attempts to get the Application scope object of the type <typeparamref name="T"/>
        /// </summary>
        /// <typeparam name="T">The type to get</typeparam>
        /// <param name="component">The object</param>
        /// <returns>True if the component is found</returns>
        public static bool TryResolveInterface<T>(out T component)
            where T : IComponentResolvable
        {
            // The out parameter is assigned by _impl whether or not the call succeeds. Check the
            // returned bool before using component.
            return _impl.TryResolveInterface(out component);
        }

        /// <summary>
        /// Gets the Application scope of a class type
        /// </summary>
        /// <typeparam name="T">The type of the class</typeparam>
        /// <returns>The object</returns>
        public static T ResolveClass<T>()
        {
            // T is unconstrained, so the compiler does not limit this to class types despite the
            // name.
            return _impl.ResolveClass<T>();
        }

        /// <summary>
        /// Attempts to get the Application scope object of a type
        /// </summary>
        /// <typeparam name="T">The type of the component</typeparam>
        /// <param name="value">The object</param>
        /// <returns>True if the object is fund</returns>
        public static bool TryResolveClass<T>(out T value)
        {
            // As with TryResolveInterface, rely on the returned bool rather than on value.
            return _impl.TryResolveClass(out value);
        }

        /// <summary>
        /// Determines if a type <typeparamref name="T"/> is resolvable
        /// </summary>
        /// <typeparam name="T">The type to check</typeparam>
        /// <returns>True if it is resolvable</returns>
        public static bool IsResolvable<T>()
        {
            // Answers for the same shared _impl that the Register and Resolve methods use.
            return _impl.IsResolvable<T>();
        }

        #endregion
    }
}
