using System.Linq;
using System.Collections.Generic;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace Zentevik.Platform
{
    using System;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Xml;

    /// <summary>
    /// Marks an operation so its data contract serializer also knows every serializable type
    /// reachable from the declared type, plus types deriving from them, without listing them by
    /// hand.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class DerivedDataContractFormatAttribute : Attribute, IOperationBehavior
    {
        /// <summary>
        /// Only a behavior already present is swapped; if none is found the operation keeps its
        /// current serialization unchanged.
        /// </summary>
        private void ReplaceDataContractSerializerOperationBehavior(OperationDescription description)
        {
            var normalSerializer = description.Behaviors.Find<DataContractSerializerOperationBehavior>();
            if (normalSerializer != null)
            {
                description.Behaviors.Remove(normalSerializer);
                description.Behaviors.Add(new DerivedDataContractSerializerOperationBehavior(description));
            }
        }

        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
        {
            // The swap runs on both client and dispatch sides so both ends build serializers with
            // the same known-type set.
            ReplaceDataContractSerializerOperationBehavior(operationDescription);
        }

        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            ReplaceDataContractSerializerOperationBehavior(operationDescription);
        }

        public void Validate(OperationDescription operationDescription)
        {
        }
    }

    public class DerivedDataContractSerializerOperationBehavior : DataContractSerializerOperationBehavior
    {
        public DerivedDataContractSerializerOperationBehavior(OperationDescription operationDescription)
            : base(operationDescription)
        {
        }

        /// <summary>
        /// Starts from the computed set and adds any known types passed in; a null list just means
        /// none were configured.
        /// </summary>
        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            // A copy of the cached set, so the known types added here stay with this serializer.
            var knownTypesCollection = new HashSet<Type>(DerivedDataContractHelper.CalculateReferencedTypes(type));

            if (knownTypes != null)
            {
                knownTypesCollection.UnionWith(knownTypes);
            }

            return new DataContractSerializer(type, knownTypesCollection);
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            var knownTypesCollection = new HashSet<Type>(DerivedDataContractHelper.CalculateReferencedTypes(type));

            if (knownTypes != null)
            {
                knownTypesCollection.UnionWith(knownTypes);
            }

            return new DataContractSerializer(type, name, ns, knownTypesCollection);
        }
    }

    public static class DerivedDataContractHelper
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<Type, HashSet<Type>> _typeCache = new Dictionary<Type, HashSet<Type>>();

        /// <summary>
        /// Replaces each type that is or derives from a generic List by that List type, and each
        /// array by its element type, dropping duplicates.
        /// </summary>
        private static HashSet<Type> DecimateTypes(HashSet<Type> known)
        {
            var returnSet = new HashSet<Type>();
            foreach (var type in known)
            {
                var currentType = type;
                if (returnSet.Contains(currentType))
                {
                    continue;
                }

                var type2 = GetListType(currentType);
                if (type2 != null)
                {
                    currentType = type2;
                }
                returnSet.Add(currentType);
            }
            return returnSet;
        }

        /// <summary>
        /// Walks up the base types until it finds a generic List or an array; returns null when
        /// neither appears anywhere in the chain.
        /// </summary>
        private static Type GetListType(Type actual)
        {
            if (actual == null)
            {
                return null;
            }

            if (actual.IsGenericType && actual.GetGenericTypeDefinition() == typeof(List<>))
            {
                return actual;
            }
            if (actual.IsArray)
            {
                return actual.GetElementType();
            }
            return GetListType(actual.BaseType);
        }

        /// <summary>
        /// Collects types whose direct base is a known type, or that contain a nested type with
        /// that base, then recurses on the new ones so grandchildren are found too.
        /// </summary>
        private static void AddDerivedTypes(HashSet<Type> referencedTypes)
        {
            var missedTypes = new HashSet<Type>();

            // Add missed types in a separate set to not change the knownTypes-collection while iterating over it
            foreach (Type type in referencedTypes)
            {
                var assembly = type.Assembly;

                // Get all types in the assembly that contains the type
                Type[] availableTypes;
                try
                {
                    availableTypes = assembly.GetTypes();
                }
                catch (System.Reflection.ReflectionTypeLoadException tload)
                {
                    // When some types fail to load, the loadable ones are still used; the failed
                    // slots are null and skipped below.
                    availableTypes = tload.Types;
                }

                // Detect types that derived from known types
                foreach (Type eType in availableTypes)
                {
                    if (eType == null)
                    {
                        continue;
                    }

                    // Add member types
                    foreach (var nested in eType.GetNestedTypes())
                    {
                        if (nested.BaseType == type)
                        {
                            missedTypes.Add(eType);
                        }
                    }

                    // Add derived
                    if (eType.BaseType == type)
                    {
                        missedTypes.Add(eType);
                    }
                }
            }

            // Types already known are not passed on, or a type holding a nested type derived from
            // itself would be found again on every pass.
            missedTypes.ExceptWith(referencedTypes);

            if (missedTypes.Count != 0)
            {
                // Recursion stops once a pass finds nothing new; each pass only looks one
                // inheritance level deeper.
                AddDerivedTypes(missedTypes);
            }

            // Merge the two sets
            referencedTypes.UnionWith(missedTypes);
        }

        // Get all serializable types in a hierarchy
        private static void GetKnownTypes(HashSet<Type> seenTypes, HashSet<Type> knownTypes, Type t)
        {
            // Check that we haven't been here before
            // Otherwise circular references could create an infinite loop
            if (seenTypes.Contains(t))
            {
                return;
            }

            // Mark type as seen
            seenTypes.Add(t);

            // Check type parameters (ie List<Order>)
            foreach (Type type in GetGenericTypes(t))
            {
                GetKnownTypes(seenTypes, knownTypes, type);
            }

            // Serializable filter
            if (!t.IsSerializable)
            {
                return;
            }

            // Ignore .NET types
            // If the user explicitly adds such a type as a known type the DCS will add it as expected
            if (t.IsPrimitive)
            {
                return;
            }

            // Arrays of primitives are skipped like primitives themselves, so int[] is never
            // added.
            if (t.IsArray && t.GetElementType().IsPrimitive)
            {
                return;
            }

            if (t.IsNotPublic)
            {
                return;
            }

            // Any namespace starting with "System" is excluded, including nested namespaces of it.
            if (StringHelper.StartsWith(t.Namespace, "System"))
            {
                return;
            }

            // Add type
            knownTypes.Add(t);

            // Extract all the serializable members
            MemberInfo[] fields = FormatterServices.GetSerializableMembers(t);

            // Loop over every member 
            foreach (MemberInfo member in fields)
            {
                // The cast assumes every serializable member is a field; a non-field member would
                // throw here.
                var field = (FieldInfo)member;

                // Recursion!
                GetKnownTypes(seenTypes, knownTypes, field.FieldType);
            }
        }

        /// <summary>
        /// Gathers generic arguments from the type and all its base types, so a class deriving from
        /// List&lt;Order&gt; still yields Order.
        /// </summary>
        private static IEnumerable<Type> GetGenericTypes(Type t)
        {
            var genericTypes = new HashSet<Type>();

            while (t != null)
            {
                genericTypes.UnionWith(t.GetGenericArguments());
                t = t.BaseType;
            }
            return genericTypes;
        }

        // Calculate the set of types that is referenced directly or indirectly
        public static HashSet<Type> CalculateReferencedTypes(Type type)
        {

            // The lock serializes both the cache lookup and the computation, so each type is
            // computed once even under concurrent callers.
            lock (_lock)
            {
                // Check if the type has already been calculated
                HashSet<Type> knownTypesForType;
                if (_typeCache.TryGetValue(type, out knownTypesForType))
                {
                    // The same set instance is returned to every caller; callers copy it before
                    // adding to it.
                    return knownTypesForType;
                }

                knownTypesForType = new HashSet<Type>();

                // seenTypes prevents circular references from causing infinite loop
                var seenTypes = new HashSet<Type>();

                GetKnownTypes(seenTypes, knownTypesForType, type);

                // Finally, look for additional types that derives from already known types
                AddDerivedTypes(knownTypesForType);

                // Get the list of types
                knownTypesForType = DecimateTypes(knownTypesForType);

                // Store calculated type to prevent constantly recalculating the set
                _typeCache[type] = knownTypesForType;

                return knownTypesForType;
            }
        }
    }
}
