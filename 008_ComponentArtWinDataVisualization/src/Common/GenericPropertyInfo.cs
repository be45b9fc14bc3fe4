/*
 * Reads and writes one named value on arbitrary data objects, deciding how on the first non-null
 * object and caching that decision in delegates. Getting and setting are resolved separately. Each
 * delegate starts at a resolver that inspects the object, picks a worker (CLR property,
 * DynamicType record, DataRowView column, DynamicObject member for writes, expression evaluation
 * for reads), stores it and runs it. Both resolvers write the shared fields pi,
 * dynamicPropertyInfo, columnName and PropertyType. Because the choice is made once, later objects
 * are treated like the first. ParameterGenericPropertyInfo keeps the same surface but returns a
 * fixed value.
 */
using System;
using System.Reflection;
using System.Dynamic;
using System.Data;
using ComponentArt.Win.DataVisualization.CalcEngine;
using System.Windows.Media;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Common
{
    /// <summary>
    /// Defines a generic property, such as one that is part of a DataRow, 
    /// a Dynamic Object (.NET 4.0 only), or any other object where properties can
    /// be accessed through a string.
    /// </summary>
    public class GenericPropertyInfo
    {

        // Performance is critical here if you have large data sets, so we do something a little tricky - the
        // first time we encounter an object of a given type, we create and cache strategies for getting & setting
        // values of a property of that type.
        protected delegate object GetValueStrategy(object data);
        protected delegate void SetValueStrategy(object data, object value);

        protected string propertyName;
        /// <summary>
        /// Starts as ResolveStrategyAndGetValue and is replaced by the chosen worker on first
        /// resolution. CanRead compares it by delegate equality against the resolver and
        /// GetNullValue to learn which state it is in.
        /// </summary>
        protected GetValueStrategy getValueStrategy;
        protected SetValueStrategy setValueStrategy;

        // Variables used by certain strategies

        // 1. Strategy - getValueByPropertyInfo:
        // If the property is a regular .NET property, we store the propertyInfo for it the first time we
        // encounter the .NET type.
        private System.Reflection.PropertyInfo pi;

        // 2. Strategy - getValueFromDynamicType
        // If it's from our DynamicType, we store the DynamicPropertyInfo the first time we see the type and cache it.
        private DynamicPropertyInfo dynamicPropertyInfo;

        // 3. Strategy - getValueFromDynamicObject
        // If it's a .NET Dynamic Object, a binder is used to read the member
        private GetMemberBinder1 getMemberBinder;

        // 4. Strategy - getValueFromCalc
        // We create an evaluator and store it for later
        private ExpressionEvaluator evaluator;

        // 5. Strategy - setValueToDynamicObject
        private SetMemberBinder1 setMemberBinder;

        // 6. getValueFromDataRowView
        private string columnName;


        public GenericPropertyInfo(string propertyName)
        {
            this.propertyName = propertyName;
            getValueStrategy = ResolveStrategyAndGetValue;
            setValueStrategy = ResolveStrategyAndSetValue;
        }

        /// <summary>
        /// The schema entry and type are known up front, but the strategies still resolve on first
        /// use. For a DynamicInstance, resolution fetches the entry again from the instance unless
        /// a CLR property of the same name exists.
        /// </summary>
        public GenericPropertyInfo(DynamicPropertyInfo gpi)
        {
            this.propertyName = gpi.Name;
            this.dynamicPropertyInfo = gpi;
            this.PropertyType = gpi.PropertyType;
            getValueStrategy = ResolveStrategyAndGetValue;
            setValueStrategy = ResolveStrategyAndSetValue;
        }

        /// <summary>
        /// Returns true if the data element has that particular property defined.
        /// </summary>
        /// <param name="data">The data element to check for the property.</param>
        public virtual bool CanRead(object data)
        {
            if (data == null)
                return false;
            // Resolving for a check also reads the value once. Any exception, including the one
            // thrown for an unknown plain name, is swallowed, so this only reports true or false.
            try
            {
                if (getValueStrategy == ResolveStrategyAndGetValue)
                {
                    ResolveStrategyAndGetValue(data);
                }
            }
            catch { }
            // False for null data, or when resolution settled on GetNullValue, as for "Price" on
            // an object with no such property, column or schema entry. An expression such as
            // "Price*2" resolves to the evaluator and reports true, even if evaluating it later
            // gives null.
            return getValueStrategy != GetNullValue;

        }
        /// <summary>
        /// Gets the property name.
        /// </summary>
        public string PropertyName
        {
            get
            {
                return this.propertyName;
            }
        }

        /// <summary>
        /// Gets the property type.
        /// </summary>
        public Type PropertyType { get; protected set; }

        /// <summary>
        /// Returns true if the data element has that particular property defined, and it is writeable.
        /// </summary>
        /// <param name="data">The data element to check for the property.</param>
        public virtual bool CanSetValue(object data)
        {
            if (data == null)
                return false;
            // Unlike CanRead, exceptions from resolving are not caught here, and no value is
            // written; only the strategy is chosen.
            if (setValueStrategy == ResolveStrategyAndSetValue)
            {
                ResolveSetValueStrategy(data);
            }
            // False only when no writer matched; a CLR property of that name counts as a match
            // whatever its accessors.
            return setValueStrategy != DontSetValue;
        }

        /// <summary>
        /// Sets the property value for the particular data element.
        /// </summary>
        /// <param name="data">The data element.</param>
        /// <param name="value">The new value.</param>
        public virtual void SetValue(object data, object value)
        {
            // On first use this runs ResolveStrategyAndSetValue. That resolver ignores null data
            // and leaves the strategy unresolved until a non-null object arrives.
            setValueStrategy(data, value);
        }
        /// <summary>
        /// Returns true if the data element has that particular property defined.
        /// </summary>
        /// <param name="data">The data element to check for the property.</param>
        public virtual bool CanGetValue(object data)
        {
            return CanRead(data);
        }

        /// <summary>
        /// Gets the property value.
        /// </summary>
        /// <param name="data">The data element.</param>
        public virtual object GetValue(object data)
        {
            // Null data on the first call returns null without resolving; after resolution, the
            // cached worker receives the data directly.
            return getValueStrategy(data);
        }

        internal double GetDouble(object data)
        {
            return Convert.ToDouble(GetValue(data));
        }
        internal string GetString(object data)
        {
            // A null value becomes an empty string.
            return Convert.ToString(GetValue(data));
        }

        internal Marker GetMarker(object data)
        {
            Object value = GetValue(data);
            // A null value gives no marker; any other value becomes a Marker built from its text.
            if (value == null)
                return null;
            if (value is Marker)
                return value as Marker;
            else
                return new Marker(value.ToString());
        }

        internal Color GetColor(object data)
        {
            Object value = GetValue(data);
            if (value == null)
                return default(Color);
            if (value is Color)
                return (Color)value;
            else
            {
                // Other values go through their text, trimmed and lower-cased: " Red " becomes
                // "red" before ColorExt.FromString reads it.
                string colorString = GetValue(data).ToString().Trim().ToLower();
                return ColorExt.FromString(colorString);
            }

        }

        #region GetValue Strategies and works

        // The point of all these GetValue strategies are to avoid slow performance when large numbers
        // of values are fetched for property names - the reflection fetch is escapsulated in an area
        // that is executed once per property name

        private object ResolveStrategyAndGetValue(object data)
        {
            if (data == null)
            {
                return null;
            }
            ResolveGetValueStrategy(data);
            return getValueStrategy(data);

        }



        private void ResolveGetValueStrategy(object data)
        {
            // Cleared first so that each check below runs only while nothing has matched yet. The
            // order sets priority: CLR property, then DynamicType schema, then DataRowView column,
            // then expression.
            getValueStrategy = null;
            if (!string.IsNullOrEmpty(propertyName))
            {
                // Looks up a public property on the runtime type by exact name.
                pi = data.GetType().GetProperty(propertyName);
                if (pi != null)
                {
                    getValueStrategy = GetValueByPropertyInfo;
                    PropertyType = pi.PropertyType;
                }
                if (getValueStrategy == null && data is DynamicInstance)
                {
                    dynamicPropertyInfo = ((DynamicInstance)data).GetPropertyInfo(propertyName);
                    if (dynamicPropertyInfo != null)
                    {
                        getValueStrategy = GetValueFromDynamicTypeItem;
                        PropertyType = dynamicPropertyInfo.PropertyType;
                    }
                }

                if (getValueStrategy == null && data is DataRowView)
                {
                    columnName = propertyName;
                    // A bracketed name loses its first and last characters, so "[Unit Price]"
                    // reads column "Unit Price". Any name on a DataRowView is accepted here, and
                    // PropertyType is left as it was.
                    if (columnName.StartsWith("[")) columnName = columnName.Substring(1, columnName.Length - 2);
                    getValueStrategy = GetValueFromDataRowView;
                }

                if (getValueStrategy == null)
                {
                    // Anything that is not a plain identifier, such as "Price*Qty", is handed to
                    // ExpressionEvaluator as an expression.
                    if (!IsName(propertyName))
                    {

                        evaluator = new ExpressionEvaluator();
                        try
                        {
                            // If assigning the code throws, the strategy stays null and falls to
                            // GetNullValue below, so a rejected expression reads as null instead
                            // of failing.
                            evaluator.Code = propertyName;
                            getValueStrategy = GetVauleUsingCalc;
                            PropertyType = typeof(object);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        // Set before throwing so the outcome is cached: the first read throws, and
                        // every later read through this instance returns null without retrying.
                        getValueStrategy = GetNullValue;
                        throw new Exception("Cannot evaluate property '" + propertyName + "' of object type '" + data.GetType().FullName + "'.");
                    }
                }
            }
            if (getValueStrategy == null)
            {
                // Also reached when propertyName is null or empty.
                getValueStrategy = GetNullValue;
            }

        }

        bool IsName(string input)
        {
            // Letters and underscores are allowed anywhere, digits only after the first character.
            // "Sales2" and "_x" pass; "2x", "Unit Price" and "a.b" fail; empty input fails.
            if (string.IsNullOrEmpty(input)) return false;
            for (int i = 0; i < input.Length; i++)
            {
                if (!char.IsLetter(input[i]) && input[i] != '_')
                {
                    if (i > 0 && char.IsDigit(input[i])) continue;
                    return false;
                }
            }
            return true;
        }

        private object GetNullValue(object data)
        {
            return null;
        }

        private object GetValueByPropertyInfo(object data)
        {
            if (data == null)
                return null;
            // When the object's runtime type is not the type that declares the cached property,
            // the property is looked up again on the runtime type. One instance can therefore
            // serve several classes that share a property name.
            if (pi.DeclaringType != data.GetType())
            {
                pi = data.GetType().GetProperty(propertyName);
            }
            return pi.GetValue(data, null);
        }


        /// <summary>
        /// Gets a value from a detailed metadata instance like the one "CreateDateTimeInstace" generates
        /// </summary>
        private object GetValueFromDynamicTypeItem(object data)
        {
            DynamicInstance dti = data as DynamicInstance;
            if (dti == null)
                return null;
            // Reads by slot index through the DynamicPropertyInfo cached at resolution.
            return dynamicPropertyInfo.GetValue(dti);
        }

        /// <summary>
        /// Gets a value from a class that derives from DynamicObject (.NET 4.0 dynamic objects)
        /// </summary>
        private object GetValueFromDynamicObject(object data)
        {
            if (data == null)
                return null;
            DynamicObject dobj = data as DynamicObject;
            object result1;
            // The binder carries the member name to the DynamicObject's TryGetMember override; a
            // false return gives null.
            if (dobj.TryGetMember(getMemberBinder, out result1))
                return result1;
            return null;
        }

        private object GetValueFromDataRowView(object data)
        {
            // Indexes the row by column name; the DataRowView indexer throws for an unknown column
            // rather than returning null.
            return (data as DataRowView)[columnName];
        }

        /// <summary>
        /// Returns a calculated value if the string is determined to be an expression.
        /// </summary>
        private object GetVauleUsingCalc(object data)
        {
            try
            {
                // The evaluation context wraps the current data object; any evaluation error is
                // swallowed and gives null.
                return evaluator.Evaluate(new ExpressionEvaluationContext(data));
            }

            catch
            {
            }
            return null;
        }
        #endregion

        #region Set Value Strategies and Workers

        private void ResolveStrategyAndSetValue(object data, object value)
        {
            if (data == null)
            {
                return;
            }
            // After this call, the chosen writer runs directly on later calls without resolving
            // again.
            ResolveSetValueStrategy(data);
            setValueStrategy(data, value);
        }

        private void ResolveSetValueStrategy(object data)
        {
            if (data == null)
            {
                return;
            }

            setValueStrategy = null;
            if (!string.IsNullOrEmpty(propertyName))
            {
                pi = data.GetType().GetProperty(propertyName);
                if (pi != null)
                {
                    setValueStrategy = SetValueByPropertyInfo;
                    PropertyType = pi.PropertyType;
                }
                if (setValueStrategy == null && data is DynamicInstance)
                {
                    dynamicPropertyInfo = ((DynamicInstance)data).GetPropertyInfo(propertyName);
                    if (dynamicPropertyInfo != null)
                    {
                        setValueStrategy = SetValueToDynamicTypeItem;
                        PropertyType = dynamicPropertyInfo.PropertyType;
                    }
                }

                // DynamicObject is handled only for writes. It comes after CLR properties, so a
                // real property on a DynamicObject subclass wins, and the binder's name match is
                // case-sensitive.
                if (setValueStrategy == null && data is DynamicObject)
                {
                    setMemberBinder = new SetMemberBinder1(propertyName, false);
                    setValueStrategy = SetValueToDynamicObject;
                    PropertyType = typeof(object);
                }

                if (setValueStrategy == null && data is DataRowView)
                {
                    columnName = propertyName;
                    // Uses the same bracket stripping as the read side; both resolutions share
                    // columnName.
                    if (columnName.StartsWith("[")) columnName = columnName.Substring(1, columnName.Length - 2);
                    setValueStrategy = SetValueToDataRowView;
                }
            }
            if (setValueStrategy == null)
            {
                // Writes to objects with no matching member are then dropped without notice.
                setValueStrategy = DontSetValue;
            }

        }

        void DontSetValue(object data, object value)
        {
        }

        private void SetValueByPropertyInfo(object data, object value)
        {
            if (data == null)
                return;
            // Uses the same runtime-type check as GetValueByPropertyInfo.
            if (pi.DeclaringType != data.GetType())
            {
                pi = data.GetType().GetProperty(propertyName);
            }
            pi.SetValue(data, value, null);
        }


        /// <summary>
        /// Sets a value in a a detailed metadata instance like the one "CreateDateTimeInstace" generates
        /// </summary>
        private void SetValueToDynamicTypeItem(object data, object value)
        {
            DynamicInstance dti = data as DynamicInstance;
            if (dti == null)
                return;
            dynamicPropertyInfo.SetValue(dti, value);
        }

        /// <summary>
        /// Sets a value on a class that derives from DynamicObject (.NET 4.0 dynamic objects)
        /// </summary>
        private void SetValueToDynamicObject(object data, object value)
        {
            if (data == null)
                return;
            DynamicObject dobj = data as DynamicObject;
            // The boolean result of TrySetMember is ignored, so a refused write is not reported.
            dobj.TrySetMember(setMemberBinder, value);
        }

        private void SetValueToDataRowView(object data, object value)
        {
            (data as DataRowView)[columnName] = value;
        }

        #endregion
        /// <summary>
        /// These classes are private because they aren't needed anywhere except in the context of the "DynamicObject" 
        /// strategy.  We essentially stub all the functionality.
        /// </summary>
        private class GetMemberBinder1 : GetMemberBinder
        {
            public GetMemberBinder1(string memberName, bool ignoreCase) : base(memberName, ignoreCase) { }
            public override DynamicMetaObject FallbackGetMember(System.Dynamic.DynamicMetaObject target,
                                                            System.Dynamic.DynamicMetaObject errorSuggestion)
            {
                // A DynamicObject answers through its TryGetMember override, which needs only the
                // binder's name; this fallback is not reached there and simply throws
                // NotSupportedException.
                throw new NotSupportedException();
            }
        }

        private class SetMemberBinder1 : SetMemberBinder
        {
            public SetMemberBinder1(string memberName, bool ignoreCase) : base(memberName, ignoreCase) { }
            public override DynamicMetaObject FallbackSetMember(System.Dynamic.DynamicMetaObject target, System.Dynamic.DynamicMetaObject value, System.Dynamic.DynamicMetaObject errorSuggestion)
            {
                throw new NotSupportedException();
            }
        }

    }

    /// <summary>
    /// A single property value derived from a value hard-coded in an info object.
    /// </summary>
    public class ParameterGenericPropertyInfo : GenericPropertyInfo
    {
        /// <summary>
        /// The fixed value returned for every data object; SetValue replaces it.
        /// </summary>
        private object value;
        public ParameterGenericPropertyInfo(string propertyName, object value)
            : base(propertyName)
        {
            this.value = value;
            // PropertyType comes from the value's runtime type, so the value passed in must not be
            // null.
            this.PropertyType = value.GetType();
            getValueStrategy = ResolveStrategyAndGetValue;
            // With these private workers assigned, the base CanSetValue sees neither its own
            // resolver nor DontSetValue, so it returns true for any non-null data.
            setValueStrategy = ResolveStrategyAndSetValue;

        }
        public override bool CanRead(object data)
        {
            // True even for null data, unlike the base class, so CanGetValue is always true too.
            return true;
        }
        public override object GetValue(object data)
        {
            return value;
        }
        public override void SetValue(object data, object value)
        {
            this.value = value;
        }
        private object ResolveStrategyAndGetValue(object data)
        {
            return value;
        }


        private void ResolveStrategyAndSetValue(object data, object value)
        {
            this.value = value;
        }

    }


}
