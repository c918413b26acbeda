namespace Zentevik.Platform
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Runtime.Serialization.Formatters.Binary;

    public static class CopyHelper
    {
        private static readonly BinaryFormatter _formatter = new BinaryFormatter();

        /// <summary>
        /// Round-trips through BinaryFormatter, so every type in the object graph must be
        /// serializable. A null input returns default(T).
        /// </summary>
        public static T DeepCopy<T>(T originalObject)
        {
            if (object.ReferenceEquals(originalObject, null))
            {
                return default(T);
            }

            T result = default(T);

            using (var stream = new MemoryStream())
            {
                _formatter.Serialize(stream, originalObject);
                stream.Position = 0;
                result = (T)_formatter.Deserialize(stream);
            }

            return result;
        }

        /// <summary>
        /// Copy the properties of the source object to the target object.
        /// This method only takes care of the writeable, readable, same-typed properties.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <param name="doDeepCopy">do a deep copy of the property if true, simple copy otherwise.</param>
        public static void CopyProperties(object source, object target, bool doDeepCopy)
        {
            // Properties are matched by name and exact type, and only targets with a public setter
            // are written; the rest are skipped silently. A null source or target does nothing.
            if (source == null || target == null)
            {
                return;
            }

            Type sourceType = source.GetType();
            Type targetType = target.GetType();

            PropertyInfo[] sourceProperties = sourceType.GetProperties();
            foreach (PropertyInfo sourceProp in sourceProperties)
            {
                // Indexers and source properties without a getter are skipped; the rest are read
                // before the target is checked.
                if (!sourceProp.CanRead || sourceProp.GetIndexParameters().Length > 0)
                {
                    continue;
                }

                object sourceValue = sourceProp.GetValue(source);

                PropertyInfo targetProp = targetType.GetProperty(sourceProp.Name);
                if (!object.ReferenceEquals(targetProp, null) &&
                    targetProp.PropertyType == sourceProp.PropertyType &&
                    !object.ReferenceEquals(targetProp.GetSetMethod(false), null))
                {
                    if (targetProp.CanWrite)
                    {
                        if (doDeepCopy)
                        {
                            // Each value is deep-copied on its own, so a reference shared by two
                            // source properties becomes two separate copies in the target.
                            targetProp.SetValue(target, CopyHelper.DeepCopy(sourceValue));
                        }
                        else
                        {
                            targetProp.SetValue(target, sourceValue);
                        }
                    }
                }
            }
        }
    }
}
