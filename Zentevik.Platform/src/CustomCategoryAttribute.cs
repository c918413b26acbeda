/*
 * Lets a property's category name be localized through an ILocalizable object that
 * CustomPropertyDescriptor attaches at runtime, falling back to the standard CategoryAttribute
 * lookup.
 */
using System;
using System.ComponentModel;

namespace Zentevik.Platform
{
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class CustomCategoryAttribute : CategoryAttribute
    {
        private ILocalizable _localizedObject;

        /// <summary>
        /// CategoryAttribute calls this once, on the first read of Category, and caches the answer,
        /// so LocalizedObject must be set before then; null or empty text defers to the base
        /// lookup.
        /// </summary>
        protected override string GetLocalizedString(string value)

        {
            var localizedName = string.Empty;
            if (_localizedObject != null)
            {
                localizedName = _localizedObject.GetDisplayCategoryName(value);
            }

            return string.IsNullOrEmpty(localizedName) ? base.GetLocalizedString(value) : localizedName;
        }

        public CustomCategoryAttribute()
        {
        }

        public CustomCategoryAttribute(string category) : base(category)
        {
        }

        public string Category
        {
            get { return base.Category; }
        }

        public ILocalizable LocalizedObject
        {
            get { return _localizedObject; }
            set { _localizedObject = value; }
        }
    }
}
