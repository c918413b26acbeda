/*
 * Reflection helpers that look up attributes of type T on any ICustomAttributeProvider. Inherited
 * attributes are searched only when GetAttribute is called with inherit set to true; the other
 * methods always pass false.
 */
namespace Zentevik.Platform
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    public static class AttributeHelper
    {
        public static bool HasAttribute<T>(ICustomAttributeProvider provider) where T : Attribute
        {
            object[] attributes = provider.GetCustomAttributes(typeof(T), false);

            // An attribute counts as present only when exactly one match is found, so two
            // instances of a repeatable attribute give false.
            bool result = attributes != null && attributes.Length == 1;

            return result;
        }

        public static bool TryGetAttribute<T>(ICustomAttributeProvider provider, out T attribute) where T : Attribute
        {
            // GetAttribute is called with its default inherit value of false, so only directly
            // declared attributes are found; attribute is null when none match.
            attribute = GetAttribute<T>(provider);

            bool result = !Object.ReferenceEquals(attribute, null);

            return result;
        }

        public static T GetAttribute<T>(ICustomAttributeProvider provider, bool inherit = false) where T : Attribute
        {
            object[] attributes = provider.GetCustomAttributes(typeof(T), inherit);

            if (attributes.Length == 0)
            {
                return default(T);
            }

            // When several attributes match, only the first one returned by the provider is used.
            return (T)attributes[0];
        }

        public static List<T> GetAllAttributes<T>(ICustomAttributeProvider provider)
        {
            object[] attributes = provider.GetCustomAttributes(typeof(T), false);

            List<T> attributesList = new List<T>();

            // The foreach casts each returned object to T, which has no Attribute constraint in
            // this method.
            foreach (T attribute in attributes)
            {
                attributesList.Add(attribute);
            }

            return attributesList;
        }
    }
}
