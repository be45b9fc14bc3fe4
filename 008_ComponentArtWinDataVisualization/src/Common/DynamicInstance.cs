/*
 * An object whose members are defined at run time by a DynamicType schema. Values live in one
 * array sized to the schema's property count. Every access looks the name up in the schema and
 * uses its PropertyIndex. Unknown names fail dynamic member access but return null from the string
 * indexer.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Collections;

namespace ComponentArt.Win.DataVisualization.Common
{
    public class DynamicInstance : DynamicObject
    {
        DynamicType schema;
        object[] values;

        public DynamicInstance(DynamicType schema)
        {
            this.schema = schema;
            this.values = new object[schema.NumberOfProperties];
        }

        public DynamicType DynamicType { get { return schema; } }

        /// <summary>
        /// Exposes the backing array itself, so writes through it change this instance.
        /// </summary>
        internal object[] Values { get { return values; } }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            DynamicPropertyInfo pInfo = schema.GetPropertyInfo(binder.Name);
            if (pInfo == null)
            {
                result = null;
                // Returning false makes the runtime binder raise an error for the dynamic member
                // access.
                return false;
            }
            result = values[pInfo.PropertyIndex];
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            DynamicPropertyInfo pInfo = schema.GetPropertyInfo(binder.Name);
            // Only names defined in the schema can be set; new members cannot be added.
            if (pInfo == null) return false;
            values[pInfo.PropertyIndex] = value;
            return true;
        }

        public DynamicPropertyInfo GetPropertyInfo(string propertyName)
        {
            return schema.GetPropertyInfo(propertyName);
        }

        public object this[string propertyName]
        {
            get
            {
                DynamicPropertyInfo pInfo = schema.GetPropertyInfo(propertyName);
                // Null also results when the property exists but holds null, so the two cases look
                // alike.
                if (pInfo == null) return null;
                return values[pInfo.PropertyIndex];
            }
        }

        public override IEnumerable<string> GetDynamicMemberNames()
        {
            foreach(GenericPropertyInfo pInfo in schema.GetProperties())
                yield return pInfo.PropertyName;
        }
    }
}
