using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Reflection.Emit;

namespace ComponentArt.Silverlight.UI.Data
{
    /// <summary>
    /// Class for dynamic data source creation based on ObservableCollection of Rows and DataGridColumnCollection.
    /// Provide simple way to create object with named properties.
    /// </summary>
    internal static class DataSourceCreator
    {
        /// <summary>
        /// Only names that start with at least one letter and go on with letters, digits or
        /// underscores pass; each becomes both a property name and a backing field name.
        /// </summary>
        private static readonly Regex PropertNameRegex = new Regex("^[A-Za-z]+[A-Za-z0-9_]*$", RegexOptions.Singleline);
        /// <summary>
        /// The cache is process-wide and has no lock, so concurrent first calls with the same
        /// signature can both build a type, and the second Add then throws.
        /// </summary>
        private static readonly Dictionary<string, Type> _typeBySigniture = new Dictionary<string, Type>();
        
        /// <summary>
        /// Create object list with named properties defined by columns. If exists object of the same signature
        /// as required for column object then existing type will be used, otherwise new type will be created.
        /// </summary>
        public static object ToDataSource(this ObservableCollection<ObservableCollection<object>> list, DataGridColumnCollection columns)
        {
            ObservableCollection<object> firstRow = null;
            bool isEmpty = false;
            foreach (var item in list)
            {
                // Despite its name, isEmpty is true when the list has at least one row; only the
                // first row is read, to fix the property types.
                isEmpty = true;
                firstRow = item;
                break;
            }
            if (!isEmpty) 
                return new object[] {};
            if (firstRow == null)
                throw new ArgumentException("Row entry cannot be null.");

            // Property types come only from the first row, so a later row whose value cannot be
            // converted to that type fails in Convert.ChangeType.
            string typeSigniture = GetTypeSigniture(firstRow, columns);
            Type objType = GetTypeByTypeSigniture(typeSigniture);
            if (objType == null)
            {
                TypeBuilder builder = GetTypeBuilder(typeSigniture);
                builder.DefineDefaultConstructor(MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.RTSpecialName);

                foreach (DataGridColumn column in columns)
                {
                    // The check runs only while a new type is being built; a cached signature
                    // skips it.
                    if (PropertNameRegex.IsMatch(Convert.ToString(column.ColumnName)))
                    {
                        // A null in the first row gives the property type object, which then
                        // accepts any value from later rows.
                        CreateProperty(builder, Convert.ToString(column.ColumnName), GetValueType(firstRow[column.Index]));
                    }
                    else
                    {
                        throw new ArgumentException("Each column name must be alphanumeric and start with character.");
                    }
                }
                objType = builder.CreateType();
                // Registered only after CreateType succeeds, so a bad column name leaves no
                // half-built type in the cache.
                _typeBySigniture.Add(typeSigniture, objType);
            }
            
            return GenerateDataSource(objType, list, columns);
        }

        /// <summary>
        /// Get dynamic type for object signiture.
        /// </summary>
        private static Type GetTypeByTypeSigniture(string typeSigniture)
        {
            Type type;
            if (_typeBySigniture.TryGetValue(typeSigniture, out type))
            {
                return type;
            }
            return null;
        }

        /// <summary>
        /// Fetch type of value if not null, else object.
        /// </summary>
        private static Type GetValueType(object value)
        {
            return (value != null) ? value.GetType() : typeof(object);
        }

        /// <summary>
        /// Signiture of type named by column name and value type.
        /// </summary>
        private static string GetTypeSigniture(IList firstRow, DataGridColumnCollection columns)
        {
            var sb = new StringBuilder();
            foreach (DataGridColumn column in columns)
            {
                // Example: a column Price at index 2 holding a double contributes
                // "_Price_System.Double".
                sb.AppendFormat("_{0}_{1}", column.ColumnName, GetValueType(firstRow[column.Index]));
            }
            // The whole joined text is kept, so each different layout gets its own type.
            return sb.ToString();
        }

        /// <summary>
        /// Create list of objects of dynamic class
        /// </summary>
        private static object GenerateDataSource(Type objectType, ObservableCollection<ObservableCollection<object>> list, DataGridColumnCollection columns)
        {
            var resultType = typeof(List<>).MakeGenericType(new[] { objectType });
            var result = Activator.CreateInstance(resultType);
            foreach (ObservableCollection<object> row in list)
            {
                if (row == null)
                    throw new ArgumentException("Row entry cannot be null.");
                var newObject = Activator.CreateInstance(objectType);
                foreach (DataGridColumn column in columns)
                {
                    // A row shorter than the column index leaves that property at its default
                    // instead of throwing.
                    if (row.Count > column.Index)
                    {
                        var property = objectType.GetProperty(Convert.ToString(column.ColumnName));
                        // Each value is converted to the type inferred from the first row; a null
                        // stays null for reference types and gives the default for value types.
                        property.SetValue(newObject,
                                          row[column.Index] == null ? null : Convert.ChangeType(
                                              row[column.Index], property.PropertyType, null), null);
                    }
                }
                // The list type is known only at run time, so Add is called through reflection.
                resultType.GetMethod("Add").Invoke(result, new[] { newObject });
            }
            return result;
        }
        
        /// <summary>
        /// Create TypeBuilder for dynamic class. 
        /// </summary>
        private static TypeBuilder GetTypeBuilder(string typeSigniture)
        {
            // A counter of cached layouts is part of the assembly and type names so each layout
            // gets a distinct dynamic assembly; these are never unloaded.
            string nameSuffix = _typeBySigniture.Count.ToString();
            var an = new AssemblyName("TempDataObjectAssembly" + nameSuffix);
            AssemblyBuilder assemblyBuilder =
                AppDomain.CurrentDomain.DefineDynamicAssembly(an, AssemblyBuilderAccess.Run);

            ModuleBuilder moduleBuilder =
                assemblyBuilder.DefineDynamicModule("TempDataModule");
            TypeBuilder tb = moduleBuilder.DefineType("TempDataObjectType" + nameSuffix,
                                TypeAttributes.Public |
                                TypeAttributes.Class |
                                TypeAttributes.AutoClass |
                                TypeAttributes.AnsiClass |
                                TypeAttributes.BeforeFieldInit |
                                TypeAttributes.AutoLayout,
                                typeof(Object));
            return tb;
        }

        /// <summary>
        /// Create property in class defined by TypeBuilder.
        /// </summary>
        private static void CreateProperty(TypeBuilder tb, string propertyName, Type propertyType)
        {
            // Every property is backed by a private field named with a leading underscore, so two
            // columns with the same name make CreateType fail.
            FieldBuilder fieldBuilder = tb.DefineField("_" + propertyName, propertyType, FieldAttributes.Private);

            PropertyBuilder propertyBuilder = tb.DefineProperty(propertyName, PropertyAttributes.HasDefault, propertyType, null);
            MethodBuilder getPropMthdBldr =
                tb.DefineMethod("get_" + propertyName,
                                MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig,
                                propertyType, Type.EmptyTypes);

            ILGenerator getIL = getPropMthdBldr.GetILGenerator();
            // The getter loads this, reads the field and returns it.
            getIL.Emit(OpCodes.Ldarg_0);
            getIL.Emit(OpCodes.Ldfld, fieldBuilder);
            getIL.Emit(OpCodes.Ret);

            MethodBuilder setPropMthdBldr =
                tb.DefineMethod("set_" + propertyName,
                                  MethodAttributes.Public |
                                  MethodAttributes.SpecialName |
                                  MethodAttributes.HideBySig,
                                  null, new[] { propertyType });

            ILGenerator setIL = setPropMthdBldr.GetILGenerator();
            // The setter loads this and the value, then stores the value into the field.
            setIL.Emit(OpCodes.Ldarg_0);
            setIL.Emit(OpCodes.Ldarg_1);
            setIL.Emit(OpCodes.Stfld, fieldBuilder);
            setIL.Emit(OpCodes.Ret);

            // Without these links the accessors exist but reflection and data binding do not see a
            // readable and writable property.
            propertyBuilder.SetGetMethod(getPropMthdBldr);
            propertyBuilder.SetSetMethod(setPropMthdBldr);
        }
    }
}
