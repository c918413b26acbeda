// Stand-in for ReactiveUI.Fody.Helpers.ObservableAsPropertyExtensions.ToPropertyEx of the
// ReactiveUI.Fody package (not served). It makes an ObservableAsPropertyHelper with ReactiveUI's
// ToProperty and stores it in the field that the in-solution weaver added for the
// [ObservableAsProperty] property; the woven getter returns the helper's Value.
using System;
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reflection;

namespace ReactiveUI.Fody.Helpers
{
    public static class ObservableAsPropertyExtensions
    {
        // Name of the ObservableAsPropertyHelper field the weaver adds for an [ObservableAsProperty] property.
        private const string HelperFieldNameFormat = "<{0}>k__PropertyHelper";

        /// <summary>
        /// Backs the [ObservableAsProperty] property named by <paramref name="property"/> with the latest value
        /// of <paramref name="item"/>; each value raises the property's change on <paramref name="source"/>.
        /// </summary>
        public static ObservableAsPropertyHelper<TRet> ToPropertyEx<TObj, TRet>(
            this IObservable<TRet> item,
            TObj source,
            Expression<Func<TObj, TRet>> property,
            TRet initialValue = default,
            bool deferSubscription = false,
            IScheduler scheduler = null)
            where TObj : class, IReactiveObject
        {
            var propertyInfo = (property.Body as MemberExpression)?.Member as PropertyInfo;
            if (propertyInfo == null)
            {
                throw new ArgumentException("The expression must name a property of the source, e.g. x => x.Name.", nameof(property));
            }

            var field = propertyInfo.DeclaringType.GetField(
                string.Format(HelperFieldNameFormat, propertyInfo.Name),
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (field == null)
            {
                throw new InvalidOperationException(
                    propertyInfo.DeclaringType.FullName + "." + propertyInfo.Name + " is not an [ObservableAsProperty] property woven by ReactiveUI.Fody.");
            }

            // The helper is made deferred and stored before it subscribes, so a value that the source
            // gives at once is already read through the property by those its change notifies.
            var result = item.ToProperty(source, property, initialValue, true, scheduler);
            field.SetValue(source, result);
            if (!deferSubscription)
            {
                _ = result.Value;
            }

            return result;
        }
    }
}
