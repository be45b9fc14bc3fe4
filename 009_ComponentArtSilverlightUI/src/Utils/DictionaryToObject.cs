/*
 * Turns an IDictionary into an instance of a class emitted at run time, with one public read-write
 * property per key typed by the value's runtime type, or object for null. Emitted types are cached
 * under a signature of typeid plus each key and value type, so a dictionary of the same shape
 * reuses its type; GenerateEnumerable then creates the instance and copies each value in by
 * reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Reflection.Emit;
using System.Linq;

namespace ComponentArt.Silverlight.UI.Utils
{
    public static class DictionaryToObject
    {
        /// <summary>
        /// Keys must start with a letter and go on with letters, digits or underscores: "Name1" and
        /// "a_b" pass, "1st" and "first name" throw.
        /// </summary>
        private static readonly Regex PropertNameRegex = new Regex(@"^[A-Za-z]+[A-Za-z0-9_]*$",
                   RegexOptions.IgnoreCase);

        /// <summary>
        /// Signature text to emitted type, read and written only under lock (TypeCache).
        /// </summary>
        private static readonly Dictionary<string, Type> TypeCache = new Dictionary<string, Type>();

        public static object ToObject(this IDictionary list, string typeid)
        {
            IDictionary dictionary = list;
            Type objectType = null;
            string signature = typeid;
            // The signature follows enumeration order: typeid "Row" with Id=1 and Name="x" gives
            // "Row|Id:" plus Int32's assembly-qualified name, then "|Name:" plus String's; the
            // same keys in another order form a new signature and type.
            foreach (DictionaryEntry e in dictionary)
                signature += "|" + Convert.ToString(e.Key) + ":" + (e.Value == null ? typeof(object) : e.Value.GetType()).AssemblyQualifiedName;
            lock (TypeCache)
            {
                // Only lookup and store are locked, so two callers with the same unseen signature
                // can each emit a type, and the later store replaces the earlier in the cache.
                if (TypeCache.TryGetValue(signature, out objectType))
                    return GenerateEnumerable(objectType, dictionary);
            }
            // A new dynamic assembly and type named from the hash of typeid is defined only for a
            // typeid and set of keys and value types not seen before.
            TypeBuilder typeBuilder = GetTypeBuilder(typeid.GetHashCode());
            // This public parameterless constructor is what Activator.CreateInstance in
            // GenerateEnumerable calls.
            typeBuilder.DefineDefaultConstructor(
                MethodAttributes.Public | MethodAttributes.SpecialName |
                MethodAttributes.RTSpecialName);

            foreach (DictionaryEntry e in dictionary)
            {
                 if (PropertNameRegex.IsMatch(Convert.ToString(e.Key), 0))
                 {
                     CreateProperty(typeBuilder,Convert.ToString(e.Key),
                     e.Value == null ? typeof(object) : e.Value.GetType());
                 }
                 else
                {
                    throw new ArgumentException("Each key of Dictionary must be \r\n                                alphanumeric and start with character.");
                }
            }

            objectType = typeBuilder.CreateType();                   
            lock (TypeCache) { TypeCache[signature] = objectType; }
            return (GenerateEnumerable(objectType, dictionary));
        }
 
        /// <summary>
        /// Creates objectType with its parameterless constructor and sets, for each key, the
        /// property of the same name through Convert.ChangeType to that property's type; a null
        /// dictionary throws ArgumentException.
        /// </summary>
        public static object GenerateEnumerable(Type objectType,
            IDictionary firstDict)
        {
            IDictionary dict = firstDict;
            if (dict == null)
            {
                throw new ArgumentException("Dictionary entry cannot be null");
            }

            object _instance = Activator.CreateInstance(objectType);

            foreach (DictionaryEntry e in firstDict)
            {
                if (dict.Contains(e.Key)) {
                    PropertyInfo dynamicProperty = objectType.GetProperty(System.Convert.ToString(e.Key));

                    dynamicProperty.SetValue(_instance, Convert.ChangeType(dict[(e.Key)] , dynamicProperty.PropertyType, null), null);
                    }
            }

            return _instance;
        }   

        private static TypeBuilder GetTypeBuilder(int code)
        {
            // Each call defines its own run-only dynamic assembly, so repeated names from the same
            // typeid hash do not clash.
            var assemblyName = new AssemblyName("TempAssembly" + code);
            AssemblyBuilder assemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(
                    assemblyName, AssemblyBuilderAccess.Run);
            ModuleBuilder module = assemblyBuilder.DefineDynamicModule("MainModule");
            TypeBuilder typeBuilder = module.DefineType("TempType" + code,
                TypeAttributes.Public | TypeAttributes.Class |
                TypeAttributes.AutoClass | TypeAttributes.AnsiClass |
                TypeAttributes.BeforeFieldInit | TypeAttributes.AutoLayout,
                typeof(object));
            return typeBuilder;
        }

        /// <summary>
        /// Emits a private field "_" + name, a getter whose IL loads this and the field and returns
        /// it, and a setter that stores its argument in the field; SetGetMethod and SetSetMethod
        /// attach them so reflection sees a normal property.
        /// </summary>
        private static void CreateProperty(
            TypeBuilder tb,
             string propertyName,
             Type propertyType)
        {
            FieldBuilder fieldBuilder =
                tb.DefineField("_" + propertyName, propertyType, FieldAttributes.Private);

            PropertyBuilder propertyBuilder = tb.DefineProperty(propertyName,
                    PropertyAttributes.HasDefault, propertyType, null);

            MethodBuilder getPropMthdBldr = tb.DefineMethod("get_" + propertyName,
                    MethodAttributes.Public | MethodAttributes.SpecialName |
                    MethodAttributes.HideBySig,propertyType,Type.EmptyTypes);

            ILGenerator getIL = getPropMthdBldr.GetILGenerator();

            getIL.Emit(OpCodes.Ldarg_0);
            getIL.Emit(OpCodes.Ldfld, fieldBuilder);
            getIL.Emit(OpCodes.Ret);

            MethodBuilder setPropMthdBldr =  tb.DefineMethod("set_" + propertyName,
                    MethodAttributes.Public | MethodAttributes.SpecialName |
                    MethodAttributes.HideBySig, null, new Type[] { propertyType });

            ILGenerator setIL = setPropMthdBldr.GetILGenerator();

            setIL.Emit(OpCodes.Ldarg_0);
            setIL.Emit(OpCodes.Ldarg_1);
            setIL.Emit(OpCodes.Stfld, fieldBuilder);
            setIL.Emit(OpCodes.Ret);

            propertyBuilder.SetGetMethod(getPropMthdBldr);
            propertyBuilder.SetSetMethod(setPropMthdBldr);
        }   
    }
}
