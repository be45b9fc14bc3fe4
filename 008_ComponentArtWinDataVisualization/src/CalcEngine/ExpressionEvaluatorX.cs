/*
 * Wraps the runtime targets of a formula as value nodes that the evaluator asks for a result
 * through Evaluate: a null literal, a type named in the expression, a bare name, a property or
 * indexer access, and a method or custom operator call. Property nodes resolve their reflection
 * member once, in the constructor. They later read that member, or write it through SetValue with
 * type conversion. Method nodes build their full name from the call syntax and get candidate
 * methods from the evaluation context. They then call the first overload whose parameters accept
 * the arguments, converting values with the invariant culture where needed.
 */
using System;
using System.Reflection;
using System.Collections.ObjectModel;
using System.ComponentModel;
using ComponentArt.Win.DataVisualization.Utils;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.CalcEngine
{
    /// <summary>
    /// Base of all value nodes; by default a node evaluates to itself, so a node without its own
    /// result, such as ExpressionValueName, can still be handed on as an operand.
    /// </summary>
    internal abstract class ExpressionValue
    {
        internal virtual object Evaluate() { return this; }
    }

    internal class ExpressionValueNull : ExpressionValue
    {
        /// <summary>
        /// Shared single instance whose Evaluate yields a real null.
        /// </summary>
        internal static ExpressionValueNull Instance = new ExpressionValueNull();

        public override string ToString() { return "ExpressionValueNull"; }

        internal override object Evaluate() { return null; }
    }

    internal class ExpressionValueType : ExpressionValue
    {
        internal Type Type { get; private set; }

        internal ExpressionValueType(Type type) { Type = type; }
        /// <summary>
        /// Tries the name as given, then with a "System." prefix, so a short name such as "Math"
        /// resolves to System.Math; Type stays null if neither lookup finds it.
        /// </summary>
        internal ExpressionValueType(string name) 
        { 
            Type = Type.GetType(name);
            if (Type == null)
            {
                Type = Type.GetType("System." + name, false);
            }
        }
        /// <summary>
        /// Evaluates to the Type object itself; ExpressionValueMethod treats a Type target as a
        /// static call.
        /// </summary>
        internal override object Evaluate() { return Type; }
        public override string ToString() { return "{ExpressionValueType '" + Type.Name + "'}"; }
    }

    internal class ExpressionValueName : ExpressionValue
    {
        internal string NameSpace { get; private set; }
        internal ExpressionValueName(string name) { NameSpace = name; }
        public override string ToString() { return "Object"; }
    }

    internal class ExpressionValueProperty : ExpressionValue
    {
        internal ExpressionValueProperty(object target, string propertyName) : this(target, propertyName, null) { }

        private string propertyName;
        private GenericPropertyInfo genericPropertyInfo;
        private PropertyInfo propertyInfo;
        /// <summary>
        /// Accessor methods matched by name for indexed access; several overloads may share a name,
        /// and Invoke picks among them by their arguments.
        /// </summary>
        private Collection<MethodInfo> getters = new Collection<MethodInfo>();
        private Collection<MethodInfo> setters = new Collection<MethodInfo>();

        /// <summary>
        /// Resolves the member once: with no indices it is a named property, or a by-name lookup
        /// for DynamicInstance targets; with indices it collects every getter and setter method of
        /// the matching name.
        /// </summary>
        internal ExpressionValueProperty(object target, string propertyName, object[] indices)
        {
            this.propertyName = propertyName;
            this.Indices = indices;

            Type type;

            // A type node means static access, so Target is null and members come from that type;
            // otherwise members come from the runtime type of the instance.
            if (target is ExpressionValueType)
            {
                this.Target = null;
                type = (target as ExpressionValueType).Type;
            }
            else
            {
                this.Target = target;
                type = target.GetType();
            }

            if (indices == null)
            {
                if (target is DynamicInstance)
                {
                    // Properties of a DynamicInstance are looked up by name through
                    // GenericPropertyInfo instead of through type reflection.
                    this.genericPropertyInfo = new GenericPropertyInfo(propertyName);
                }
                else
                {
                    try
                    {
                        // GetProperty returns null for an unknown name, which leaves IsValid
                        // false; it throws AmbiguousMatchException when the type has several
                        // properties of that name, and that case is reported together with the
                        // type name.
                        this.propertyInfo = type.GetProperty(propertyName);
                    }
                    catch (System.Reflection.AmbiguousMatchException)
                    {
                        throw new Exception("Property '" + propertyName + "' not unique in type '" + type.Name + "'.");
                    }
                }
            }
            else
            {
                MethodInfo[] members = type.GetMethods();
                string getName, setName;

                // Arrays are indexed through Array.GetValue and SetValue, other types through
                // their indexer accessors; e.g. propertyName "Item" selects get_Item and set_Item.
                if (type.IsArray)
                {
                    getName = "GetValue";
                    setName = "SetValue";
                }
                else
                {
                    getName = "get_" + propertyName;
                    setName = "set_" + propertyName;
                }

                for (int i = 0; i < members.Length; i++)
                {
                    if (members[i].Name == getName)
                    {
                        this.getters.Add(members[i]);
                        continue;
                    }
                    if (members[i].Name == setName)
                    {
                        this.setters.Add(members[i]);
                    }
                }
            }
        }

        /// <summary>
        /// True when any way to read or write was found; an indexer with only setters still counts.
        /// </summary>
        internal bool IsValid { get { return this.propertyInfo != null || this.genericPropertyInfo != null || this.getters.Count > 0 || this.setters.Count > 0; } }

        internal object Target { get; private set; }
        internal object[] Indices { get; set; }

        internal override object Evaluate()
        {
            // Members are checked in the order they were resolved; indexed reads need an instance,
            // so an indexed access on a static target yields null.
            if (this.genericPropertyInfo != null) return this.genericPropertyInfo.GetValue(this.Target);
            if (this.propertyInfo != null) return this.propertyInfo.GetValue(this.Target, null);
            if (this.Target != null) return this.Invoke(this.getters, this.Indices);
            return null;
        }

        /// <summary>
        /// Tries each overload in turn and invokes the first whose parameter count equals the
        /// argument count and whose arguments all fit; e.g. a double index 2.0 for an int parameter
        /// is converted to 2 with the invariant culture. Throws when no overload fits.
        /// </summary>
        private object Invoke(Collection<MethodInfo> methods, object[] arguments)
        {
            foreach (MethodInfo member in methods)
            {
                ParameterInfo[] par = member.GetParameters();

                int arg = (arguments == null ? 0 : arguments.Length);
                int pars = (par == null ? 0 : par.Length);


                if (arg == pars)
                {
                    bool compatible = true;
                    object[] invokedParameters = new object[pars];

                    try
                    {
                        if (arguments != null)
                        {
                            for (int i = 0; i < arguments.Length; i++)
                            {
                                // A null argument fits only a reference-type parameter.
                                if (arguments[i] == null)
                                {
                                    if (par[i].ParameterType.IsValueType)
                                        compatible = false;
                                    else
                                        invokedParameters[i] = null;
                                }
                                else
                                {
                                    // A subclass instance is passed as is; anything else, an exact
                                    // type match included, goes through Convert.ChangeType, and a
                                    // failed conversion marks this overload incompatible.
                                    if (arguments[i].GetType().IsSubclassOf(par[i].ParameterType))
                                    {
                                        invokedParameters[i] = arguments[i];
                                    }
                                    else
                                    {
                                        invokedParameters[i] = Convert.ChangeType(arguments[i], par[i].ParameterType, System.Globalization.CultureInfo.InvariantCulture);
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                        compatible = false;
                    }

                    if (compatible)
                    {
                        // Invokes with the converted copy, so the caller's argument array is left
                        // untouched.
                        return member.Invoke(this.Target, invokedParameters);
                    }
                }
            }

            throw new Exception("Parameter(s) type(s) invalid in " + this.ToString());
        }

        /// <summary>
        /// Writes only through an instance; assignments to a static target are ignored.
        /// </summary>
        internal void SetValue(object val)
        {
            if (this.Target != null)
            {
                if (this.genericPropertyInfo != null)
                {
                    this.genericPropertyInfo.SetValue(this.Target, val);
                    return;
                }

                if (this.propertyInfo != null)
                {
                    // Keeps a value that is already of the property type, else tries
                    // CustomConversion, else falls back to Convert.ChangeType with the current
                    // culture.
                    if (!this.propertyInfo.PropertyType.IsInstanceOfType(val) && !this.CustomConversion(ref val, this.propertyInfo))
                    {
                        val = Convert.ChangeType(val, this.propertyInfo.PropertyType, System.Globalization.CultureInfo.CurrentCulture);
                    }
                    this.propertyInfo.SetValue(this.Target, val, null);
                }
                else // Indexers.
                {
                    int nIndices = (this.Indices == null ? 0 : this.Indices.Length);
                    // One extra slot carries the assigned value, and its position depends on the
                    // target: arr[1,2] = v gives {v, 1, 2}, while list[3] = v gives {3, v}.
                    object[] indices = new object[nIndices + 1];

                    if (this.Target.GetType().IsArray)
                    {
                        // SetValue(val, arg_0, arg_1, ...).
                        indices[0] = val;
                        for (int i = 0; i < nIndices; i++)
                        {
                            indices[i + 1] = this.Indices[i];
                        }
                    }
                    else
                    {
                        // set_Item(arg_0, arg_1, ..., val).
                        for(int i = 0; i < nIndices; i++)
                        {
                            indices[i] = this.Indices[i];
                        }
                        indices[nIndices] = val;
                    }
                    // Overload choice and argument conversion follow the same rules as indexed
                    // reads.
                    this.Invoke(this.setters, indices);
                }
            }
        }

        /// <summary>
        /// Returns true only when val was replaced by a converted value; false lets SetValue fall
        /// back to Convert.ChangeType.
        /// </summary>
        private bool CustomConversion(ref object val, PropertyInfo propertyInfo)
        {
            Type propType = propertyInfo.PropertyType;

            // A Color assigned to a property of type Brush, or of a type derived from Brush,
            // becomes a new SolidColorBrush.
            if (val is System.Windows.Media.Color)
            {
                if (propType == typeof(System.Windows.Media.Brush) || propType.IsSubclassOf(typeof(System.Windows.Media.Brush)))
                {
                    val = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)val);
                    return true;
                }
            }

            if (val is string)
            {
                // A converter declared on the property takes precedence over one declared on the
                // property's type, and only the first attribute found is used.
                object[] converters = propertyInfo.GetCustomAttributes(typeof(System.ComponentModel.TypeConverterAttribute), true);
                if (converters == null || converters.Length == 0)
                {
                    converters = propType.GetCustomAttributes(typeof(System.ComponentModel.TypeConverterAttribute), true);
                }
                if (converters != null && converters.Length > 0)
                {
                    System.ComponentModel.TypeConverterAttribute converterAttribute = converters[0] as System.ComponentModel.TypeConverterAttribute;
                    // The converter is created from its type name through a public parameterless
                    // constructor, and ConvertFrom then parses the string.
                    System.ComponentModel.TypeConverter typeConverter = System.Type.GetType(converterAttribute.ConverterTypeName).GetConstructor(System.Type.EmptyTypes).Invoke(null) as System.ComponentModel.TypeConverter;
                    val = typeConverter.ConvertFrom((string)val);
                    return true;
                }
                return false;
            }
            return false;

        }

        private string Signature(MethodInfo mi)
        {
            string p = mi.Name + "(";
            ParameterInfo[] pi = mi.GetParameters();
            for (int i = 0; i < pi.Length; i++)
            {
                if (i > 0)
                {
                    p += ",";
                }

                p += pi[i].ParameterType.Name + " " + pi[i].Name;
            }
            return p + ")";
        }

        public override string ToString() { return "{Property " + propertyName + "}"; }
    }

    internal class ExpressionValueMethod : ExpressionValue
    {
        private object target;
        private string methodName;
        /// <summary>
        /// Set by the context when the name resolves to a custom operator; it decides both how
        /// arguments are collected and how the call is made.
        /// </summary>
        private bool isOperator;
        /// <summary>
        /// Argument nodes in call order, not yet evaluated.
        /// </summary>
        private Collection<ASNode> argList;

        /// <summary>
        /// The context may replace target through ref; a Type target marks a static call, so the
        /// stored target is null.
        /// </summary>
        internal ExpressionValueMethod(object target, string firstPartOfMethodName, ASNode arguments, ExpressionEvaluationContext context)
        {
            this.CreateMethodName(firstPartOfMethodName, arguments);
            this.Functions = context.GetMethods(ref target, this.methodName, out this.isOperator);

            this.target = target is Type ? null : target;
            this.CreateListOfArguments(arguments);
        }

        internal bool IsValid { get { return this.Functions != null && this.Functions.Count > 0; } }
        /// <summary>
        /// Appends the name parts at odd child indices 1, 3, 5 of args to the first part, stopping
        /// at the first child that is not an ASNodeName; e.g. "Foo" with a name "Bar" at index 1
        /// gives "FooBar".
        /// </summary>
        private void CreateMethodName(string firstPartOfname, ASNode args)
        {
            int i = 1;
            this.methodName = firstPartOfname;
            for (; ; )
            {
                ASNodeName name = args[i] as ASNodeName;
                if (name == null)
                {
                    break;
                }
                this.methodName += name.Name;
                i += 2;
            }
        }
        /// <summary>
        /// Reads argument groups at even child indices 0, 2, 4 until a null child; an operator
        /// keeps each group node whole, while a normal call flattens each group's children into
        /// separate arguments.
        /// </summary>
        private void CreateListOfArguments(ASNode args)
        {
            int i = 0;
            this.argList = new Collection<ASNode>();
            for (; ; )
            {
                ASNode arg = args[i];
                if (arg == null)
                {
                    break;
                }

                if (this.isOperator)
                {
                    this.argList.Add(arg);
                }
                else
                {
                    for (int j = 0; j < arg.Children.Count; j++)
                    {
                        this.argList.Add(arg[j]);
                    }
                }
                i += 2;
            }
        }

        internal Collection<MethodInfo> Functions { get; private set; }

        internal object Evaluate(ExpressionEvaluator evaluator)
        {
            if (this.isOperator)
            {
                return this.EvaluateCustom(evaluator);
            }
            return this.EvaluateStandard(evaluator);
        }

        /// <summary>
        /// Every argument node is evaluated and its RValue read before any overload is chosen, so
        /// all arguments are computed left to right first.
        /// </summary>
        internal object EvaluateStandard(ExpressionEvaluator evaluator)
        {
            object res = null;
            object[] parameters = null;

            if (this.argList.Count > 0)
            {
                parameters = new object[this.argList.Count];

                for (int i = 0; i < parameters.Length; i++)
                {
                    evaluator.Evaluate(this.argList[i]);
                    parameters[i] = this.argList[i].RValue;
                }
            }
            // parameters may be replaced by a converted copy that matches the chosen overload.
            MethodBase member = this.GetCompatibleVariantAndConvertParameters(this.Functions, parameters, out parameters);

            if (member == null)
            {
                throw new Exception("Cannot find function '" + this.ToString(parameters) + "'.");
            }

            try
            {
                // Any exception from the call, one thrown inside the method included, is reported
                // under the call's text.
                res = member.Invoke(this.target, parameters);
            }
            catch
            {
                throw new Exception("Error evaluating function '" + this.ToString(parameters) + "'.");
            }
            return res;
        }

        /// <summary>
        /// Custom operators receive the evaluator, the target and the unevaluated argument nodes,
        /// so each operator decides what to evaluate and when; the first compatible method is
        /// invoked statically, and null is returned when none fits.
        /// </summary>
        internal object EvaluateCustom(ExpressionEvaluator evaluator)
        {
            object res = null;
            object[] parameters = new object[2 /* Evaluator and instance */+ (this.argList == null ? 0 : this.argList.Count)];

            parameters[0] = evaluator;
            parameters[1] = this.target;

            for (int i = 2; i < parameters.Length; i++)
            {
                parameters[i] = this.argList[i - 2];
            }

            for (int j = 0; j < this.Functions.Count; j++)
            {
                if (Compatible(this.Functions[j], parameters))
                {
                    MethodBase member = this.Functions[j];

                    try
                    {
                        res = member.Invoke(null, parameters);
                    }
                    catch (Exception ex)
                    {
                        // Reflection wraps exceptions thrown by the operator, so a non-empty inner
                        // message is surfaced directly as an ArgumentException.
                        if (ex.InnerException != null && ex.InnerException.Message != string.Empty)
                        {
                            throw new ArgumentException(ex.InnerException.Message, ex);
                        }
                        else
                        {
                            throw new Exception("Error evaluating custom function '" + this.ToString(parameters) + "'.");
                        }
                    }
                    break;
                }
            }
            return res;
        }

        private object InvokeMethod(MethodBase method, object customOperatorInstance, object[] parameters, ExpressionEvaluator evaluator)
        {
            if (method.IsStatic)
            {
                object[] invokeParameters = new object[parameters.Length + 1];
                invokeParameters[0] = evaluator;

                for (int i = 0; i < parameters.Length; i++)
                {
                    invokeParameters[i + 1] = parameters[i];
                }

                return method.Invoke(null, invokeParameters);
            }
            else
                return method.Invoke(customOperatorInstance, parameters);
        }

        // Returns a variant that can be invoked; 
        // outParams receives the converted parameters if needed.
        private MethodInfo GetCompatibleVariantAndConvertParameters(Collection<MethodInfo> members, object[] parameters, out object[] outParams)
        {
            // With no arguments, the first candidate without parameters is taken, or none.
            if (parameters == null)
            {
                outParams = null;
                foreach (MethodInfo member in members)
                {
                    if (member.GetParameters().Length == 0)
                    {
                        return member;
                    }
                }
                return null;
            }

            // Check for exact match.
            foreach (MethodInfo member in members)
            {
                // First pass: accept an overload whose parameter types equal the argument types,
                // and reuse the arguments as they are.
                ParameterInfo[] par = member.GetParameters();

                if (par.Length == parameters.Length)
                {
                    bool compati = true;
                    for (int j = 0; j < parameters.Length; j++)
                    {
                        Type t = par[j].ParameterType;
                        compati = parameters[j] == null ? t.IsClass
                                 : (parameters[j].GetType() == t
                                 || parameters[j].GetType().IsInstanceOfType(t));

                        if (!compati)
                        {
                            break;
                        }
                    }

                    if (compati)
                    {
                        outParams = parameters; // Just use same arrays
                        return member;
                    }
                }
            }

            // Check for compatible one.
            outParams = new object[parameters.Length];

            // The second pass works on a copy, because Compatible overwrites the array with
            // converted values when it accepts an overload.
            for (int i = 0; i < parameters.Length; i++)
            {
                outParams[i] = parameters[i];
            }

            for (int i = 0; i < members.Count; i++)
            {
                if (Compatible(members[i], outParams))
                {
                    return members[i];
                }
            }
            return null;
        }
        
        /// <summary>
        /// Accepts a method when the counts match and each argument is of the parameter type,
        /// implements the interface parameter or derives from the class parameter; other arguments
        /// are converted with the invariant culture. Null fits only class-typed parameters, so it
        /// is rejected for both value-type and interface parameters.
        /// </summary>
        private bool Compatible(MemberInfo mi, object[] parameters)
        {
            MethodBase method = mi as MethodBase;

            if (method == null)
            {
                return false;
            }

            ParameterInfo[] par = method.GetParameters();

            // A method without parameters, called without arguments, is accepted at once.
            if (par == null || (par.Length == 0 && parameters == null))
            {
                return true;
            }
            object[] parCopy = new object[parameters.Length];

            if (par.Length != parameters.Length)
            {
                return false;
            }

            for (int i = 0; i < parameters.Length; i++)
            {
                parCopy[i] = parameters[i];
                Type t = par[i].ParameterType;

                if (parameters[i] != null)
                {
                    Type ti = parameters[i].GetType();

                    if ((t.IsInterface && ti.GetInterface(t.FullName, false) != null) || ti == t || ti.IsSubclassOf(t))
                    {
                        // OK
                    }
                    else
                    {
                        try
                        {
                            parCopy[i] = Convert.ChangeType(parameters[i], t, System.Globalization.CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            // An argument that fits the parameter without conversion, such as a
                            // list for a generic interface, is still accepted.
                            if (!t.IsInstanceOfType(parameters[i]))
                            {
                                return false;
                            }
                        }
                    }
                }
                else
                {
                    if (!t.IsClass)
                    {
                        return false;
                    }
                }
            }

            // Converted values are written back only after every argument has passed, so a
            // rejected overload leaves the caller's array unchanged.
            for (int i = 0; i < parameters.Length; i++)
            {
                parameters[i] = parCopy[i];
            }

            return true;
        }

        private void PopulateFunctionList(Type type)
        {
            MethodInfo[] members = type.GetMethods();

            for (int i = 0; i < members.Length; i++)
            {
                if (members[i].Name == this.methodName)
                {
                    this.Functions.Add(members[i]);
                }
            }
        }

        /// <summary>
        /// Builds the call text used in error messages, such as "(target)Name(1,2)".
        /// </summary>
        private string ToString(object[] parameters)
        {
            string paramString = "";

            if (this.target is Type)
            {
                paramString = (this.target as Type).Name;
            }
            else if (this.target != null)
            {
                paramString = "(" + target + ")";
            }

            paramString += this.methodName;
            paramString += "(";

            if (parameters != null && parameters.Length > 0)
            {
                paramString += parameters[0];
                for (int i = 1; i < parameters.Length; i++)
                {
                    paramString += "," + parameters[i];
                }
            }

            return paramString + ")";
        }
        public override string ToString() { return "{Method " + this.methodName + "}"; }
    }
}
