/*
 * Wraps an existing property descriptor so value reads, writes, resets and serialization checks
 * pass straight through, while type, display name, description and category text are first offered
 * to an ILocalizable object. Each customizing member keys its lookup on the wrapped descriptor's
 * own display name and keeps the original when the lookup gives nothing back; the object is called
 * without a null check, so it must be supplied.
 */
using System;
using System.ComponentModel;
// ReSharper disable InconsistentNaming

namespace Zentevik.Platform
{
    public class CustomPropertyDescriptor : PropertyDescriptor
    {
        private readonly PropertyDescriptor _basePropertyDescriptor;
        private readonly ILocalizable _localizedObject;

        /// <summary>
        /// The base constructor copies the wrapped descriptor's name and attributes into this one.
        /// </summary>
        public CustomPropertyDescriptor(PropertyDescriptor basePropertyDescriptor, ILocalizable localizedObject) : base(basePropertyDescriptor)
        {
            _basePropertyDescriptor = basePropertyDescriptor;
            _localizedObject = localizedObject;
        }

        public override bool CanResetValue(object component)
        {
            return _basePropertyDescriptor.CanResetValue(component);
        }

        public override Type ComponentType
        {
            get { return _basePropertyDescriptor.ComponentType; }
        }

        public override object GetValue(object component)
        {
            return _basePropertyDescriptor.GetValue(component);
        }

        public override bool IsReadOnly
        {
            get { return _basePropertyDescriptor.IsReadOnly; }
        }

        public override Type PropertyType
        {
            get
            {
                // A null type from the lookup keeps the wrapped property's declared type.
                var type = _localizedObject.CustomizedPropertyType(_basePropertyDescriptor, base.DisplayName);
                return type ?? _basePropertyDescriptor.PropertyType;
            }
        }

        public override void ResetValue(object component)
        {
            _basePropertyDescriptor.ResetValue(component);
        }

        public override void SetValue(object component, object value)
        {
            _basePropertyDescriptor.SetValue(component, value);
        }

        public override bool ShouldSerializeValue(object component)
        {
            return _basePropertyDescriptor.ShouldSerializeValue(component);
        }

        public override AttributeCollection Attributes
        {
            get
            {
                // Hands this descriptor's ILocalizable to every CustomCategoryAttribute found, so
                // their category text is localized through it when first read.
                var attributes = base.Attributes;

                foreach (var attribute in attributes)
                {
                    if (attribute is CustomCategoryAttribute x)
                    {
                        x.LocalizedObject = _localizedObject;
                    }
                }

                return base.Attributes;
            }
        }

        public override string DisplayName
        {
            get
            {
                var displayName = base.DisplayName;
                var getCustomizedName = _localizedObject.CustomizeDisplayName(displayName);

                return string.IsNullOrEmpty(getCustomizedName) ? displayName : getCustomizedName;
            }
        }

        public override string Description
        {
            get
            {
                var desc = base.Description;
                // Only null falls back to the attribute description; an empty string from the
                // lookup is returned as is.
                var getCustomizedDesc = _localizedObject.GetDescription(base.DisplayName);

                return getCustomizedDesc ?? desc;
            }
        }
    }
}
