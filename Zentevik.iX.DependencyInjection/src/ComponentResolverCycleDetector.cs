/*
 * Detects circular dependencies during resolution. Constructing it throws if the type is already
 * in the shared set, and otherwise adds the type. Disposing it removes the type again, so a using
 * block marks a type as in progress only while that type's resolve runs.
 */
using System;
using System.Collections.Generic;

namespace Zentevik.iX.DependencyInjection
{
    internal class ComponentResolverCycleDetector : IDisposable 
    {
        bool _isDisposed;
        readonly HashSet<Type> _chain;
        readonly Type _type;
        
        protected void Dispose(bool isCalledByUser) {

            if(_isDisposed)
            {
                return;
            }
            _isDisposed = true;
            
            if(isCalledByUser)
            {
                _chain.Remove(_type);
            }            
        }

        public ComponentResolverCycleDetector(HashSet<Type> chain, Type type)
        {
            _chain = chain;
            if(_chain.Contains(type))
            {
                var currentChain = string.Join(", ", _chain);
                throw new InvalidOperationException(
                    $"A circular dependency was detected with these types: {currentChain}. " + 
                    "Fix the issue, or temporarily use LazyResolve.");
            }
            _type = type;
            // The type is added only after the check passes, so a throwing constructor leaves the
            // set unchanged.
            _chain.Add(type);
            
        }
        public void Dispose()
        {
            Dispose(isCalledByUser: true);
            GC.SuppressFinalize(this);
        }
    }
}
