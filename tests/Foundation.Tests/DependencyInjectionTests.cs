/*
 * Checks the static ComponentResolver: a registered instance and an instance created on demand
 * each resolve to one shared object, an interface resolves to the type registered for it, a second
 * registration of the same type throws ArgumentException, and a cycle of constructor dependencies
 * throws InvalidOperationException.
 */
using System;
using Xunit;
using Zentevik.iX.DependencyInjection;

namespace Foundation.Tests
{
    public class DependencyInjectionTests
    {
        public interface IGreeter : IComponentResolvable
        {
        }

        public class Greeter : IGreeter
        {
        }

        public class RegisteredComponent : IComponentResolvable
        {
        }

        public class CreatedOnDemand : IComponentResolvable
        {
        }

        public class CycleA : IComponentResolvable
        {
            public CycleA()
            {
                // Each constructor resolves the other type, so building either one re-enters the
                // resolver for a type already under construction.
                ComponentResolver.Resolve<CycleB>();
            }
        }

        public class CycleB : IComponentResolvable
        {
            public CycleB()
            {
                ComponentResolver.Resolve<CycleA>();
            }
        }

        [Fact]
        public void RegisteredAndCreatedComponentsResolveToOneInstance()
        {
            var registered = new RegisteredComponent();
            ComponentResolver.Register(registered);
            ComponentResolver.Register<Greeter, IGreeter>();

            Assert.Same(registered, ComponentResolver.Resolve<RegisteredComponent>());
            Assert.Same(ComponentResolver.Resolve<CreatedOnDemand>(), ComponentResolver.Resolve<CreatedOnDemand>());
            Assert.IsType<Greeter>(ComponentResolver.ResolveInterface<IGreeter>());
            // A second instance of an already registered type must be refused.
            Assert.Throws<ArgumentException>(() => ComponentResolver.Register(new RegisteredComponent()));
        }

        [Fact]
        public void CircularDependencyIsReported()
        {
            var ex = Assert.Throws<InvalidOperationException>(() => ComponentResolver.Resolve<CycleA>());

            var message = ex.ToString();
            // The check uses ToString so the text may sit in the message or in an inner exception.
            Assert.Contains("circular dependency", message);
            Assert.Contains(nameof(CycleA), message);
        }
    }
}
