/*
 * A runtime record schema: DynamicType maps property names to DynamicPropertyInfo entries, each
 * holding a name, a type and a slot index. DynamicInstance objects created from it keep their
 * values in Values, addressed by those indexes. Reading or writing through a DynamicPropertyInfo
 * is therefore a direct index into the instance's Values, with no reflection. GetProperties wraps
 * each entry in a GenericPropertyInfo, so schema fields can be accessed like any other named
 * property. A second path can emit a real CLR type with one field-backed property per entry, but
 * it runs only when usingReflectionEmit is true.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Common
{
    /// <summary>
    /// Describes a property for instances of a dynamic class. 
    /// </summary>
    public class DynamicPropertyInfo
    {
        public string Name { get; internal set; }
        public Type PropertyType { get; internal set; }      
        /// <summary>
        /// Position of this property's value in DynamicInstance.Values. AddProperty assigns it in
        /// the order properties are added, starting at 0.
        /// </summary>
        internal int PropertyIndex { get; set; }
        public object GetValue(DynamicInstance target)
        {
            // No name lookup happens here, so the target should come from the same DynamicType;
            // otherwise the index may not match its slots.
            return target.Values[PropertyIndex];
        }
        public void SetValue(DynamicInstance target, object value)
        {
            target.Values[PropertyIndex] = value;
        }
    
    }

    /// <summary>
    /// Describes the way the properties of a dynamic class are stored. 
    /// </summary>
    public class DynamicType
    {
        // If true, we will generate an instance type with named properties to handle the values.  This 
        // is useful for debugging, but incurs a big performance penalty and ought to be avoided.
        bool usingReflectionEmit = false;

        // The type of each instance created from this DynamicType
        Type instanceType;

        // Whether or not the instance type has been created yet.
        bool instanceTypeCreated = false;

        // The property infos for this type.
        Dictionary<string, DynamicPropertyInfo> schema = new Dictionary<string, DynamicPropertyInfo>();

        public DynamicType()
        {
        }

        public DynamicType(IList<string> propertyNames, IList<Type> propertyTypes)
        {
            // propertyTypes is read by the same index, so it needs at least as many entries as
            // propertyNames. A repeated name throws from AddProperty partway through, after the
            // earlier names are already added.
            for (int i = 0; i < propertyNames.Count; i++)
            {
                this.AddProperty(propertyNames[i], propertyTypes[i]);
            }
        }

        public DynamicPropertyInfo AddProperty(string propertyName, Type propertyType)
        {
            // Names must be unique and are compared with the dictionary's default case-sensitive
            // comparison, so "Sales" and "sales" are two properties.
            if (schema.ContainsKey(propertyName))
                throw new Exception("DynamicTypeCollection: field '" + propertyName + "' already defined.");
            DynamicPropertyInfo result = new DynamicPropertyInfo
            {
                Name = propertyName,
                PropertyType = propertyType,
                PropertyIndex = schema.Count
            };
            schema.Add(propertyName, result);
            return result;
        }

        public DynamicInstance CreateInstance()
        {
            return new DynamicInstance(this);
        }
        public DynamicPropertyInfo GetPropertyInfo(string propertyName)
        {
            DynamicPropertyInfo result;
            if (schema.TryGetValue(propertyName, out result))
                return result;
            // An unknown name gives null rather than an exception.
            return null;
        }
        public GenericPropertyInfo[] GetProperties()
        {
            GenericPropertyInfo[] result = new GenericPropertyInfo[schema.Count];
            int i = 0;
            foreach (DynamicPropertyInfo propertyInfo in schema.Values)
            {
                // Each wrapper is built with the DynamicPropertyInfo already attached and its
                // PropertyType set. The array follows the dictionary's enumeration order.
                result[i] = new GenericPropertyInfo(propertyInfo);
                ++i;
            }
            return result;
        }

        public int NumberOfProperties
        {
            get { return schema.Count; }
        }

        private void CreateInstanceType()
        {
            // With usingReflectionEmit false, only the flag is set and instanceType stays null.
            if (!usingReflectionEmit)
            {
                instanceTypeCreated = true;
                return;
            }
            instanceTypeCreated = true;

            string typeName = "Generated_";
            foreach (KeyValuePair<string, DynamicPropertyInfo> p in schema)
            {
                // The name joins all property names: properties "X" and "Y" give "Generated__X_Y".
                typeName += "_" + p.Key;
            }

            Assembly assembly = TypeExt.Assembly(typeof(DataHierarchy));
            Type[] types = assembly.GetTypes();
            // A type with exactly that name in the assembly containing DataHierarchy is reused
            // instead of emitting a new one.
            foreach (Type t in types)
            {
                if (t.Name == typeName)
                {
                    instanceType = t;
                    return;
                }
            }

            TypeBuilder tb = GetTypeBuilder(typeName);

            foreach (KeyValuePair<string, DynamicPropertyInfo> p in schema)
            {
                CreateProperty(tb, p.Key, p.Value.PropertyType);
            }

            instanceType = tb.CreateType();
        }

        private static TypeBuilder GetTypeBuilder(string typeSigniture)
        {
            AssemblyName an = new AssemblyName("GeneratedAssembly" + typeSigniture);
            // Each call defines a new run-only dynamic assembly with one module, so the emitted
            // type lives only in memory and cannot be saved.
            AssemblyBuilder assemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(an, AssemblyBuilderAccess.Run);
            ModuleBuilder moduleBuilder = assemblyBuilder.DefineDynamicModule("TempDataModule");

            TypeBuilder tb = moduleBuilder.DefineType("TempDataObjectType" + typeSigniture, TypeAttributes.Public | TypeAttributes.AutoClass | TypeAttributes.BeforeFieldInit, typeof(object));
            return tb;
        }
        private static void CreateProperty(TypeBuilder tb, string propertyName, Type propertyType)
        {
            // Each property gets a private backing field named with a leading underscore.
            FieldBuilder fieldBuilder = tb.DefineField("_" + propertyName, propertyType, FieldAttributes.Private);

            PropertyBuilder propertyBuilder = tb.DefineProperty(propertyName, PropertyAttributes.HasDefault, propertyType, null);
            MethodBuilder getPropMthdBldr = tb.DefineMethod("get_" + propertyName, MethodAttributes.Public |
                                                                               MethodAttributes.SpecialName |
                                                                               MethodAttributes.HideBySig, propertyType, TypeExt.EmptyTypes);

            ILGenerator getIl = getPropMthdBldr.GetILGenerator();

            // The getter loads this, reads the backing field and returns it.
            getIl.Emit(OpCodes.Ldarg_0);
            getIl.Emit(OpCodes.Ldfld, fieldBuilder);
            getIl.Emit(OpCodes.Ret);

            MethodBuilder setPropMthdBldr = tb.DefineMethod("set_" + propertyName, MethodAttributes.Public |
                                                                                  MethodAttributes.SpecialName |
                                                                                  MethodAttributes.HideBySig, null, new Type[] { propertyType });

            ILGenerator setIl = setPropMthdBldr.GetILGenerator();

            // The setter loads this and the incoming value and stores the value into the backing
            // field.
            setIl.Emit(OpCodes.Ldarg_0);
            setIl.Emit(OpCodes.Ldarg_1);
            setIl.Emit(OpCodes.Stfld, fieldBuilder);
            setIl.Emit(OpCodes.Ret);

            propertyBuilder.SetGetMethod(getPropMthdBldr);
            propertyBuilder.SetSetMethod(setPropMthdBldr);

        }

    }
}
