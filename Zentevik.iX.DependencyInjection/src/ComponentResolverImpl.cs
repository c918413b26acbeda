/*
 * Keeps one shared instance per lookup type, each wrapped in a Lazy so that its construction runs
 * at most once, even across threads. Register methods take or build an instance and store it under
 * its own type, an interface or a base type. Resolve creates concrete types on first request,
 * while ResolveClass and the interface variants only return entries that already exist. A
 * per-thread set of the types currently being resolved catches cycles when a constructor calls
 * Resolve.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace Zentevik.iX.DependencyInjection
{
    internal class ComponentResolverImpl : IDisposable
    {
        /// <summary>
        /// Dictionary.Add throws ArgumentException on a duplicate key, so each lookup type can be
        /// registered only once, and only if Resolve has not already created it.
        /// </summary>
        readonly Dictionary<Type, Lazy<object>> _container = new Dictionary<Type, Lazy<object>>();

        readonly object _lock1 = new object();

        /// <summary>
        /// Each thread has its own set, so two threads resolving the same type at the same time are
        /// not reported as a cycle.
        /// </summary>
        readonly ThreadLocal<HashSet<Type>> _currentChain = 
            new ThreadLocal<HashSet<Type>>(() => new HashSet<Type>());

        /// <summary>
        /// Only the thread-local chain is released; registered instances are not disposed.
        /// </summary>
        protected virtual void Dispose(bool isCalledByUser)
        {
            if(!isCalledByUser)
            {
                return;
            }
            
            _currentChain.Dispose();
        }

        T Create<T>() where T : new()
        {
            try
            {
                return new T();
            }
            catch(Exception e)
            {
                var invalidOperationException = new InvalidOperationException("ComponentResolverImpl: Failed to new " + 
                    typeof(T).FullName + ".", e);
                throw invalidOperationException;
            }
        }

        T Create<T, TOptions>(TOptions options)
        {
            try
            {
                var type = typeof(T);
                // Finds a public constructor taking exactly one TOptions parameter; a missing
                // constructor throws inside the try, so it is wrapped like any other failure.
                var constructor = type.GetConstructor(new[] {typeof(TOptions)});
                if (constructor == null)
                {
                    throw new InvalidOperationException(String.Format("type {0} is not constructable with {1}", type, typeof(TOptions)));
                }
                return (T) constructor.Invoke(new object[]{options});
            }
            catch(Exception e)
            {
                var invalidOperationException = new InvalidOperationException("ComponentResolverImpl: Failed to new " + 
                    typeof(T).FullName + ".", e);
                throw invalidOperationException;
            }
        }

        Lazy<TReturnType> CreateLazyFromFunction<T, TReturnType> (Func<T> function) where T : TReturnType
        {
            // In this mode a throwing factory has its exception cached, so every later Value on
            // the same Lazy rethrows it.
            return new Lazy<TReturnType>(() => function(),
                LazyThreadSafetyMode.ExecutionAndPublication);
        }

        Lazy<object> CreateLazy<T> () where T : new()
        {
            return CreateLazyFromFunction<T, object> (Create<T>);
        }

        Lazy<object> CreateLazy<T> (T obj)
        {
            // Wraps an already built object; Value just returns it.
            return CreateLazyFromFunction<T, object>(() => obj);
        }

        void Register<T, TInterface>(T newObject) where T : class, IComponentResolvable, TInterface
        {
            lock (_lock1)
            {
                // Keyed by TInterface rather than T, so lookups must use the interface or base
                // type.
                _container.Add(typeof(TInterface), CreateLazy(newObject));
            }
        }

        public T Resolve<T> () where T : class, IComponentResolvable, new()
        {
           
            var requestedType = typeof(T);
            // For example, if A's constructor resolves B and B's constructor resolves A, the chain
            // holds {A, B} when A is requested again, and the detector throws. The using block
            // removes each type even when construction throws.
            using(var _ = new ComponentResolverCycleDetector(_currentChain.Value, requestedType)) {
                Lazy<object> value;
                lock (_lock1)
                {
                    if (!_container.TryGetValue(requestedType, out value))
                    {
                        value = CreateLazy<T>();
                        _container.Add(requestedType, value);
                    
                    }
                }

                // Value is read outside the lock, so a slow constructor doesn't block lookups on
                // other threads, and a constructor can resolve further types on this thread.
                return (T) value.Value;
            }
        }

        public Lazy<T> LazyResolve<T> () where T : class, IComponentResolvable, new()
        {
            // Resolve runs only when Value is first read. A constructor that stores this Lazy
            // without reading it therefore avoids a cycle.
            var lazyResolve = CreateLazyFromFunction<T, T>(Resolve<T>);
            return lazyResolve;
        }

        public void Register<T>(T t) where T : class, IComponentResolvable
        {
            Register<T, T>(t);
        }

        public void Register<T, TInterface>() where T : class, IComponentResolvable, TInterface, new()
        {
            var newObject = Create<T>();
            Register<T, TInterface>(newObject);
        }

        public void ConstructAndRegister<TInterface, TType, TOptions>(TOptions options) where TInterface : class, IComponentResolvable where TType : class, TInterface
        {
            // The instance is cast to TInterface, so Register<TInterface> stores it under the
            // interface type.
            var newObject = (TInterface) Create<TType, TOptions>(options);
            Register<TInterface>(newObject);
        }

        public void RegisterSubclass<T, TBase>(T t) where T : class, TBase where TBase : class, IComponentResolvable
        {
            Register<T, TBase>(t);
        }

        public void RegisterSubclass<T, TBase> () where T : class, TBase, new () where TBase : class, IComponentResolvable
        {
            var newObject = Create<T>();
            Register<T, TBase>(newObject);
        }

        public T ResolveInterface<T>()
        {
            var requestedType = typeof(T);
            // Concrete types are rejected; they are looked up with ResolveClass instead.
            var isInterfaceOrAbstract = requestedType.IsInterface || requestedType.IsAbstract;
            if (!isInterfaceOrAbstract)
            {
                throw new InvalidOperationException();
            }
            return ResolveClass<T>();
        }

        public bool TryResolveInterface<T>(out T component) where T : IComponentResolvable
        {
            var requestedType = typeof(T);
            var isInterfaceOrAbstract = requestedType.IsInterface || requestedType.IsAbstract;
            if (!isInterfaceOrAbstract)
            {
                throw new InvalidOperationException();
            }
            return TryResolveClass(out component);
        }

        public T ResolveClass<T>()
        {
            T value;
            if (!TryResolveClass(out value))
            {
                throw new InvalidOperationException(typeof(T).Name + " was not found in the ComponentResolver");
            }
            return value;
        }


        public bool TryResolveClass<T>(out T value)
        {
            Lazy<object> lazyComponent;
            bool componentFound;
            lock (_lock1)
            {
                // Unlike Resolve, this never creates an instance and does no cycle check; it only
                // finds registered or previously resolved entries.
                componentFound = _container.TryGetValue(typeof(T), out lazyComponent);
            }
            if (!componentFound)
            {
                value = default(T);
                return false;
            }
            value = (T) lazyComponent.Value;
            return true;
        }

        public bool IsResolvable<T>()
        {
            lock (_lock1)
            {
                // True once an entry exists, even if its Lazy has not been created yet or would
                // throw.
                return _container.ContainsKey(typeof(T));
            }
        }

        public void Dispose()
        {
            Dispose(isCalledByUser: true);
            GC.SuppressFinalize(this);
        }
    }
}
