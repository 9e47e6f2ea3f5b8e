/*
 * Lets a PropertyGrid show some of an object's properties only when other properties hold given
 * values. Only property listing is customised. Every other descriptor call is passed to
 * TypeDescriptor with noCustomTypeDesc set to true, so those answers come from the declared
 * members. Both GetProperties overloads go through GetFilteredProperties, which reads the source
 * values again on every call. The list therefore matches the object's state at the moment the grid
 * asks for it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TalreRix.GuiTool.Utils
{
    /// <summary>
    /// Base of objects shown in a PropertyGrid. A property marked with DynamicPropertyFilter is
    /// listed only while the property it names shows the text given as ShowOn; every other
    /// property is listed as the type declares it.
    /// </summary>
    class FilterablePropertyBase : ICustomTypeDescriptor
    {
        /// <summary>
        /// A property without the filter attribute is always kept. A filtered property is kept only
        /// when its source property exists, its value is not null, and the value's ToString matches
        /// ShowOn exactly. The match uses the string != operator, so it is ordinal and
        /// case-sensitive. Example: with ShowOn "Custom", a source enum set to Custom keeps the
        /// property; a value of Default, or a source name that is not found, drops it.
        /// </summary>
        private PropertyDescriptorCollection GetFilteredProperties(Attribute[] attributes)
        {
            // noCustomTypeDesc is true, so this reads the declared properties without calling
            // back into this descriptor.
            PropertyDescriptorCollection declared = TypeDescriptor.GetProperties(this, attributes, true);
            List<PropertyDescriptor> shown = new List<PropertyDescriptor>();

            foreach (PropertyDescriptor property in declared)
            {
                DynamicPropertyFilterAttribute filter =
                    (DynamicPropertyFilterAttribute)property.Attributes[typeof(DynamicPropertyFilterAttribute)];
                if (filter != null)
                {
                    // The source is looked up only among the properties in declared, which was
                    // read with the same attributes. A source that the attribute filter excluded
                    // therefore counts as missing and hides the property that depends on it.
                    PropertyDescriptor source = declared[filter.PropertyName];
                    object value = (source == null) ? null : source.GetValue(this);
                    if (value == null || value.ToString() != filter.ShowOn)
                        continue;
                }
                shown.Add(property);
            }

            return new PropertyDescriptorCollection(shown.ToArray());
        }

        #region ICustomTypeDescriptor Members

        public AttributeCollection GetAttributes()
        {
            // Passing true for noCustomTypeDesc makes TypeDescriptor skip this object's own
            // ICustomTypeDescriptor, so the call does not loop back into these methods.
            return TypeDescriptor.GetAttributes(this, true);
        }

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        public PropertyDescriptorCollection GetProperties()
        {
            return GetFilteredProperties(null);
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return GetFilteredProperties(attributes);
        }

        /// <summary>
        /// Answering this for every descriptor makes the grid read and write values directly on
        /// this object.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        #endregion
    }
}
