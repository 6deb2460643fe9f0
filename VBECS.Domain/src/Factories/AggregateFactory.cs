/*
 * Builds aggregate instances of any requested type by reflection. Each instance receives the
 * request context that was injected into the factory, so every aggregate it creates shares that
 * one context.
 */
using System;
using System.Reflection;
using VBECS.Domain.AppServices;
using VBECS.CQRS.Domain.Factories;
using VBECS.CQRS.Domain.Exception;

namespace VBECS.Domain.Factories
{
    internal class AggregateFactory: IAggregateFactory
    {
        private readonly IRequestContext _requestContext;

        public AggregateFactory(IRequestContext requestContext)
        {
            if (requestContext == null)
            {
                throw new ArgumentNullException("requestContext");
            }
            _requestContext = requestContext;
        }
        public T CreateAggregate<T>()
        {
            try
            {
                // The constructor is looked up with the Instance and NonPublic flags and receives
                // the single argument _requestContext, so T must declare a non-public constructor
                // that accepts that context. Exceptions thrown inside that constructor arrive
                // wrapped in TargetInvocationException and are not caught here.
                return (T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.NonPublic, null,  new object[] { _requestContext }, null);
            }
            catch (MissingMethodException)
            {
                // A missing matching constructor is reported as
                // MissingParameterLessConstructorException for T.
                throw new MissingParameterLessConstructorException(typeof(T));
            }
        }
    }
}
