/*
 * Holds the variables and name-resolution rules a script runs against: the dictionary stores
 * global variables and declared functions, while self supplies the current data item or table row.
 * The evaluator asks GetObjectByName for each bare name and GetMethods for each call. Both search
 * self, the dictionary entries and a set of registered visible types, then fall back to Parent, so
 * child contexts made for scopes see everything above them. Declared variables are stored as
 * ExpressionValueProperty wrappers around GenericVariable so they can be both read and assigned.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Collections.ObjectModel;
using System.Linq;
using ComponentArt.Win.DataVisualization.Utils;
using ComponentArt.Win.DataVisualization.Common;
using System.Data;

namespace ComponentArt.Win.DataVisualization.CalcEngine
{
	public class ExpressionEvaluationContext : Dictionary<string, object>
	{
		object self;
		Collection<Type> customOperators = new Collection<Type>();
		/// <summary>
		/// Types whose static members and short names are exposed as globals, searched in
		/// registration order.
		/// </summary>
		Collection<Type> visibleTypes = new Collection<Type>();
		Dictionary<string, ASNode> functions = new Dictionary<string, ASNode>();

		public ExpressionEvaluationContext(object self)
		{
			this.self = self;
			// self is also a dictionary entry, which makes the name reserved: DeclareVariable
			// rejects it.
			Add("self", self);
			RegisterCustomOperator(typeof(CustomOperators));
			RegisterVisibleType(Type.GetType("System.Math"));
			RegisterVisibleType(Type.GetType("System.DateTime"));
			RegisterVisibleType(Type.GetType("System.Convert"));
			RegisterVisibleType(Type.GetType("System.String"));
			RegisterVisibleType(typeof(DateTimeExtensions));
			RegisterVisibleType(typeof(TimeUnit));
			// By name, so the context also works where the WPF media assembly is absent (Mono).
			RegisterVisibleType(Type.GetType("System.Windows.Media.Colors, " + MediaAssembly));			// make media colors open for global use, like "White"
			RegisterVisibleType(Type.GetType("System.Windows.Media.Color, " + MediaAssembly));
			RegisterVisibleType(typeof(ExpressionEvaluationContext));			// so far only Date and DateTime, but those are used relatively often
		}

		public Dictionary<string, ASNode> Functions
		{
			get { return this.functions; }
		}

		const string MediaAssembly = "PresentationCore, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35";

		public void RegisterVisibleType(Type type)
		{
			if (type != null && !visibleTypes.Contains(type))
				visibleTypes.Add(type);
		}

		/// <summary>
		/// Reachable from scripts as Date(...) because this class is itself registered as a visible
		/// type.
		/// </summary>
		public static DateTime Date(int year, int month, int day)
		{
			return new DateTime(year, month, day);
		}

		public static DateTime DateTime(int year, int month, int day, int hour, int minute, int miliseconds)
		{
			return new DateTime(year, month, day, hour, minute, miliseconds);
		}
		public ExpressionEvaluationContext Parent { get; set; }

		/// <summary>
		/// The child registers the default operators and visible types afresh and falls back to
		/// this context for anything it cannot resolve itself.
		/// </summary>
		public ExpressionEvaluationContext CreateChildContext(object newSelf)
		{
			ExpressionEvaluationContext newContext = new ExpressionEvaluationContext(newSelf);
			newContext.Parent = this;
			return newContext;
		}

		public object Self 
		{
			get { return self; }
			// Updates the dictionary entry too, so both ways of reaching self stay in step.
			set 
			{
				self = value;
				this["self"] = value;
			}
		}

		/// <summary>
		/// Resolution order: the literals true, false and null; self or this; a member of self; a
		/// dictionary entry; a static property, static field or short type name of a visible type;
		/// then the parent chain. Returns null when nothing matches, which EvaluateLeaf then tries
		/// as a type or namespace name.
		/// </summary>
		public virtual object GetObjectByName(string name)
		{
			object retValue;
			string lowerName = name.ToLower();

			if (lowerName == "true")
				return true;

			if (lowerName == "false")
				return false;

			if (lowerName == "null")
				return ExpressionValueNull.Instance;

			if (lowerName == "self" || lowerName == "this")
				return this.Self;

			// The name could be a property of self.
			if (this.Self != null)
			{
				// For a DynamicInstance only names declared on its dynamic type are tried; any
				// other self is probed for a reflected property, then an IPropertyProvider value,
				// then a DataRowView column.
				if (!(Self is DynamicInstance) || ((Self as DynamicInstance).DynamicType.GetPropertyInfo(name) != null))
				{
					ExpressionValueProperty prop = new ExpressionValueProperty(this.Self, name);
					if (prop.IsValid)
						return prop;
					else if (this.self != null && this.self is IPropertyProvider)
					{
						object value = (this.self as IPropertyProvider).GetProperty(name);
						if (value != null)
							return value;
					}
					if (this.self is DataRowView)
					{
						DataRowView row = this.self as DataRowView;
						// An unknown column throws; the exception is swallowed so lookup falls
						// through to the global variables.
						try
						{
							return row[name];
						}
						catch { }
					}
				}
			}

			// try the global variables
			if(this.TryGetValue(name, out retValue))
				return retValue;

			// Then try all the visible types.
			foreach (Type type in this.visibleTypes)
			{
				PropertyInfo prop = type.GetProperty(name, BindingFlags.Static | BindingFlags.Public);
				// Returned as a deferred property on the type rather than its current value, so it
				// is read when used.
				if (prop != null)
				return new ExpressionValueProperty(new ExpressionValueType(type), name);
			}

			// Then try static variables
			foreach (Type type in this.visibleTypes)
			{
				FieldInfo field = type.GetField(name);
				if(field != null && field.IsStatic)
					return field.GetValue(null);
			}

			foreach (Type type in this.visibleTypes)
			{
				if (type.Name == name)
					return new ExpressionValueType(type);
			}

			if (this.Parent != null)
				return this.Parent.GetObjectByName(name);

			return null;
		}

		/// <summary>
		/// Search order: methods of target (a Type target means that type's own methods), custom
		/// operators, methods of self, static methods of visible types, then the parent. When the
		/// match comes from self, target is replaced by self so the caller invokes it there.
		/// Returns null, not an empty collection, when the whole chain fails.
		/// </summary>
		public Collection<MethodInfo> GetMethods(ref object target, string methodName, out bool isOperator)
		{
			isOperator = false;
			Collection<MethodInfo> ret = new Collection<MethodInfo>();
			Type type = target == null ? null : (target is Type
												 ? (target as Type)
												 : target.GetType());
			// First look in the target.
			if (type != null)
			{
				MethodInfo[] methods = type.GetMethods();
				for (int i = 0; i < methods.Length; ++i)
					if (methods[i].Name == methodName)
						ret.Add(methods[i]);

				if (ret.Count > 0)
					return ret;

				ret = GetCustomOperatorMembers(methodName, this);
				if (ret.Count > 0)
				{
					isOperator = true;
					if (target == null)
						target = self;

					return ret;
				}
			}

			if (self != null)
			{
				type = self.GetType();
				MethodInfo[] methods = type.GetMethods();
				for (int i = 0; i < methods.Length; ++i)
					if (methods[i].Name == methodName)
						ret.Add(methods[i]);
				if (ret.Count > 0)
				{
					target = self;
					return ret;
				}
			}

			// Then in the context.
			foreach (var visibleType in this.visibleTypes)
			{
				// Stops at the first visible type with any static match, so an earlier-registered
				// type hides same-named methods on later ones.
				foreach (MethodInfo method in visibleType.GetMethods())
				{
					if (method.Name == methodName && method.IsStatic)
						ret.Add(method);
				}
				if (ret.Count > 0)
					return ret;
			}

			// Try the parent context
			if (Parent != null)
				return Parent.GetMethods(ref target, methodName, out isOperator);

			return null;
		}

		public void RegisterCustomOperator(Type type)
		{
			customOperators.Add(type);
		}

		/// <summary>
		/// Collects same-named methods from every registered operator type, then appends those from
		/// the parent chain, skipping duplicates.
		/// </summary>
		public Collection<MethodInfo> GetCustomOperatorMembers(string memberName, ExpressionEvaluationContext context)
		{
			Collection<MethodInfo> list = new Collection<MethodInfo>();
			for (int i = 0; i < customOperators.Count; ++i)
			{
				MethodInfo[] members = customOperators[i].GetMethods();
				for (int j = 0; j < members.Length; ++j)
					if (members[j].Name == memberName && !list.Contains(members[j]))
						list.Add(members[j]);
			}

			if (context != null && context.Parent != null)
			{
				Collection<MethodInfo> parentList = context.Parent.GetCustomOperatorMembers(memberName, context.Parent);
				foreach (var item in parentList)
				{
					if (!list.Contains(item))
						list.Add(item);
				}
			}

			return list;
		}

		/// <summary>
		/// Only entries wrapped in ExpressionValueProperty, that is declared variables, are
		/// included; self, raw values and function nodes are skipped.
		/// </summary>
		internal Dictionary<string, object> GetVariableValues()
		{
			Dictionary<string, object> variableValues = new Dictionary<string, object>();
			foreach (string key in Keys)
			{
				ExpressionValueProperty exp = this[key] as ExpressionValueProperty;
				if (exp != null)
				{
					var value = exp.Evaluate();
					variableValues.Add(key, value);
				}
			}

			return variableValues;
		}

		/// <summary>
		/// Looks only in this context, not the parent, and leaves variableValue untouched when
		/// returning false.
		/// </summary>
		public bool TryGetVariableValue(string variableName, ref object variableValue)
		{
			object obj = null;
			ExpressionValueProperty property = null;
			if (TryGetValue(variableName, out obj))
			{
				property = obj as ExpressionValueProperty;
				if (property != null)
				{
					variableValue = property.Evaluate();
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Checks this context only, so a child scope may shadow a parent's name, but declaring the
		/// same name twice in one scope throws with the given source location.
		/// </summary>
		internal void DeclareVariable(string name, object value, int location)
		{
			object existing;
			if (TryGetValue(name, out existing))
				throw new ParserException("'" + name + "' has already been defined", location);

			Add(name, value);
		}

		/// <summary>
		/// Wraps the value the same way a script declaration does, so scripts can read and assign
		/// it; throws if the name already exists here.
		/// </summary>
		public void InsertVariable(string varName, object value)
		{
			GenericVariable toAdd = new GenericVariable(varName);
			ExpressionValueProperty expForValue = new ExpressionValueProperty(toAdd, "Value");
			expForValue.SetValue(value);
			DeclareVariable(varName, expForValue, 0);
		}
	}
}
