/*
 * Compiles script text with Parser into an ASNode tree and evaluates it by walking the tree
 * recursively. Evaluate(ASNode) dispatches on the node's category and kind; each handler evaluates
 * its children first and then stores its own result in node.Value, which parents read back through
 * RValue. Names, members and index expressions produce ExpressionValueProperty wrappers so the
 * same result can be read or assigned. The current context is swapped for a child scope in foreach
 * loops and for a fresh context during user function calls. Every failure surfaces as
 * ExpressionEvaluatorException carrying a source position.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Collections;
using ComponentArt.Win.DataVisualization.Common;
using System.Linq;
using System.Collections.Generic;

namespace ComponentArt.Win.DataVisualization.CalcEngine
{
	public class ExpressionEvaluator
	{
		/// <summary>
		/// Current scope; replaced during foreach loops and user function calls and put back
		/// afterwards.
		/// </summary>
		ExpressionEvaluationContext evalContext;
		string source;
		/// <summary>
		/// Root of the compiled tree; null when the source is empty.
		/// </summary>
		ASNode node;

		public ASNode RootNode
		{
			get { return this.node; }
			set { this.node = value; }
		}

		public ExpressionEvaluator() { }

		internal int ErrorLocation { get; private set; }

		public ExpressionEvaluationContext Context
		{
			get { return this.evalContext; }
		}

		public string Code
		{
			get { return source; }
			// Assigning code compiles it at once, so syntax errors are thrown here rather than at
			// evaluation.
			set
			{
				this.source = value;
				Compile();
			}
		}

		/// <summary>
		/// Compiles and runs in one step; the tree is kept, so later Evaluate(context) calls can
		/// reuse it against other contexts.
		/// </summary>
		public object Evaluate(string code, ExpressionEvaluationContext context)
		{
			this.source = code;
			this.evalContext = context;
			Compile();
			return Evaluate();
		}

		/// <summary>
		/// Runs the already compiled tree. A result that is still an unresolved name, such as an
		/// unknown identifier, is reported as an error instead of being returned.
		/// </summary>
		public object Evaluate(ExpressionEvaluationContext context)
		{
			this.evalContext = context;
			object value = Value(node);
			if (value is ExpressionValueName)
			{
				this.Error("Cannot evaluate '" + (value as ExpressionValueName).NameSpace + "'.", 0);
				value = null;
			}
			return value;
		}

		/// <summary>
		/// A null tree from the parser means a syntax error; its failure position is kept in
		/// ErrorLocation and passed with the exception.
		/// </summary>
		void Compile()
		{
			if (!string.IsNullOrEmpty(this.source))
			{
				Parser parser = new Parser();
				node = parser.Parse(this.source);

				if (node == null)
				{
					this.ErrorLocation = parser.FailLocation;
					throw new ExpressionEvaluatorException("Syntax error", parser.FailLocation, this.source);
				}
			}
			else
				node = null;
		}

		/// <summary>
		/// Evaluator errors keep their own position after the tree is dumped; any other exception
		/// is wrapped with position 0.
		/// </summary>
		object Evaluate()
		{
			try
			{
				this.Evaluate(node);
				return node.RValue;
			}
			catch (ExpressionEvaluatorException ex)
			{
				if (node != null)
					node.Dump("");
				throw ex;
			}
			catch (Exception ex)
			{
				throw new ExpressionEvaluatorException(ex.Message, 0, this.source);
			}
		}

		/// <summary>
		/// Every EnterNewScope must be matched by ExitScope, which steps back to the parent
		/// context.
		/// </summary>
		public void EnterNewScope(object newSelf)
		{
			this.evalContext = this.evalContext.CreateChildContext(newSelf);
		}

		public void ExitScope()
		{
			this.evalContext = this.evalContext.Parent;
		}

		/// <summary>
		/// Evaluates the node and returns its resolved value rather than the wrapper stored in
		/// Value.
		/// </summary>
		public object Value(ASNode node)
		{
			Evaluate(node);
			return node.RValue;
		}

		/// <summary>
		/// Central dispatcher used by every handler. Evaluator exceptions pass through unchanged so
		/// the innermost location survives; other exceptions are wrapped with this node's location.
		/// </summary>
		public void Evaluate(ASNode node)
		{
			try
			{
				switch (node.OpCategory)
				{
					case OpCategory.General:
						EvaluateGeneral(node);
						break;
					case OpCategory.Leaf:
						EvaluateLeaf(node);
						break;
					case OpCategory.UnaryOperation:
						EvaluateUnaryOperation(node);
						break;
					case OpCategory.BinaryOperation:
						EvaluateBinaryOperation(node);
						break;
					case OpCategory.Special:
						EvaluateSpecial(node);
						break;
					default:
						Error("ExpressionEvaluator: OpCategory '" + node.OpCategory + "' not implemented", node.Location);
						break;
				}
			}
			catch (ExpressionEvaluatorException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				// Prefers the message nested two levels deep, which carries the original error
				// when it arrives wrapped twice, as happens with calls made through reflection.
				if (ex.InnerException != null && ex.InnerException.InnerException != null && ex.InnerException.InnerException.Message != "")
					throw new ExpressionEvaluatorException(ex.InnerException.InnerException.Message, node.Location, this.source);
				else
					throw new ExpressionEvaluatorException(ex.Message, node.Location, this.source);
			}
		}

		void EvaluateGeneral(ASNode node)
		{
			switch (node.OpKind)
			{
				case OpKind.VariableDeclaration:
					EvaluateVariableDeclaration(node);
					break;

				case OpKind.VariableMemberDeclaration:
					EvaluateVariableMemberDeclaration(node);
					break;

				case OpKind.DeclareArray:
					// The first child must yield an assignable property, typically a newly
					// declared variable, which then receives an empty GenericArray.
					ASNode first = node[0];
					Evaluate(first);
					ExpressionValueProperty property = first.Value as ExpressionValueProperty;
					property.SetValue(new GenericArray());
					node.Value = first.Value;
					break;

				case OpKind.Program:
					EvaluateChildren(node);
					// The program's value is that of its last child.
					node.Value = node.Children[node.Children.Count - 1].RValue;
					break;
				case OpKind.StatementList:
					EvaluateChildren(node);
					int stmtIndex = node.Children.Count - 1;
					if (stmtIndex >= 0)
					{
						// Return the value from the last statement.
						while (node[stmtIndex].Children.Count == 0 && node[stmtIndex].OpKind == OpKind.Statement && stmtIndex > 0)
							--stmtIndex;
						node.Value = node[stmtIndex].RValue;
					}
					else
						node.Value = null;

					break;
				case OpKind.Statement:
					if (node.Children.Count > 0)
					{
						EvaluateChildren(node);
						node.Value = node.Children[node.Children.Count - 1].RValue;
					}
					break;
				case OpKind.If:
					EvaluateIf(node);
					break;
				case OpKind.While:
					EvaluateWhile(node);
					break;
				case OpKind.ForEach:
					EvaluateForEach(node);
					break;
				case OpKind.TryCatch:
					EvaluateTryCatch(node);
					break;
				case OpKind.FunctionDeclaration:
					EvaluateFunctionDeclaration(node);
					break;
				case OpKind.Assign:
					EvaluateAssign(node);
					break;
				case OpKind.ConditionalExpression:
					EvaluateConditional(node);
					break;

				case OpKind.ExpressionList:
				case OpKind.ExpressionListList:
					EvaluateExpressionList(node);
					break;
				case OpKind.ArrayFromExpressionList:
					EvaluateArrayFromExpressionList(node);
					break;
				case OpKind.Member:
					EvaluateMember(node);
					break;
				case OpKind.Index:
					EvaluateIndex(node);
					break;
				case OpKind.Function:
					EvaluateFunctionCall(node);
					break;
				default:
					Error("ExpressionEvaluator: OpKind '" + node.OpKind + "' (category '" + node.OpCategory + "') not implemented", node.Location);
					break;
			}
		}

		void EvaluateIndex(ASNode node)
		{
			Evaluate(node[0]);
			this.Evaluate(node[1]);
			// The second child is an expression list, which gives the index values as an object
			// array.
			var indexes = node[1].Value as object[];
			// A deferred Item access, so obj[i] can be read or be the target of an assignment.
			node.Value = new ExpressionValueProperty(node[0].RValue, "Item", indexes);
		}

		void EvaluateMember(ASNode node)
		{
			this.Evaluate(node[0]);
			string memberName = (node[1] as ASNodeName).Name;

			// An unresolved name is extended with the member into a dotted name, and it becomes a
			// type as soon as the full dotted name resolves to one.
			if (node[0].Value is ExpressionValueName)
			{
				// We need to extend the name.
				string newExpressionName = (node[0].Value as ExpressionValueName).NameSpace + "." + memberName;
				ExpressionValueType nameAsType = new ExpressionValueType(newExpressionName);
				if (nameAsType.Type != null)
					node.Value = nameAsType;
				else
					node.Value = new ExpressionValueName(newExpressionName);
			}
			else if (node[0].Value is ExpressionValueType)
			{
				// On a type the member is read statically: a public static field first, then a
				// public static property.
				Type valueType = (node[0].Value as ExpressionValueType).Type;
				FieldInfo field = valueType.GetField(memberName);
				if (field != null && field.IsStatic)
				{
					node.Value = field.GetValue(null);
				}
				else
				{
					PropertyInfo property = valueType.GetProperty(memberName, BindingFlags.Static | BindingFlags.Public);
					if (property != null)
					{
						node.Value = property.GetValue(null, null);
					}
					else
						throw new ExpressionEvaluatorException("Invalid property '" + memberName + "' for type '" + valueType.Name + "'.", node.Location, source);
				}
			}
			else
			{
				object target = node[0].RValue;
				if (target != null)
				{
					// On an object the member is tried as a reflected property (kept assignable),
					// then through IPropertyProvider, then as a dynamic string indexer; if all
					// fail, the error names the member and the target's type.
					ExpressionValueProperty value = new ExpressionValueProperty(target, memberName);
					if (value.IsValid)
						node.Value = value;
					else if (target is IPropertyProvider)
					{
						IPropertyProvider provider = target as IPropertyProvider;
						if (provider != null)
							node.Value = provider.GetProperty(memberName);
					}
					else
					{
						try
						{
							node.Value = ((dynamic)target)[memberName];
						}
						catch
						{
							ExpressionEvaluatorException parserExp = new ExpressionEvaluatorException("Invalid property '" + memberName + "' for type '" + target.GetType().Name + "'.", node.Location, source);
							throw parserExp;
						}
					}
				}
				else
					throw new ExpressionEvaluatorException("Cannot apply property '" + memberName + "': target object is unknown.", node.Location, source);
			}
		}

		void EvaluateFunctionCall(ASNode node)
		{
			object target = null;
			string methodName;
			ASNode errorNode = null;
			string functionName = "";
			// For obj.Method(args), the target is evaluated first and the method is looked up on
			// it.
			if (node[0].OpKind == OpKind.Member)
			{
				Evaluate(node[0][0]);
				target = node[0][0].RValue;
				methodName = (node[0][1] as ASNodeName).Name;
				errorNode = node[0][1];
			}
			else
			{   // - function by name: visualLinkArrowFunction(lineWidth, arrowLength, arrowAngle)
				methodName = (node[0] as ASNodeName).Name;
				functionName = methodName;

				// see if the function is actually a calcfunction
				ASNode functionArgumentsNode = null;
				// Name parts inside the argument node are appended to the function name, and the
				// remaining children supply the arguments.
				CollectNamePartsAndArgumentsForFunctionCall(node[1], ref functionName, out functionArgumentsNode);

				// - find calc function
				object calcFunctionObject = this.Context.GetObjectByName(functionName);
				ASNode calcFunctionNode = null;
				if (calcFunctionObject is ASNode)
				{
					calcFunctionNode = calcFunctionObject as ASNode;
				}
				else if (calcFunctionObject is ExpressionValue)
				{
					calcFunctionNode = (calcFunctionObject as ExpressionValue).Evaluate() as ASNode;
				}

				if (calcFunctionNode != null)
				{
					node.Value = EvaluateCalcFunctionCall(calcFunctionNode, functionArgumentsNode);
					return;
				}

				// Not a user function: the call falls through to a reflected method with no
				// target, which the context resolves against self and the visible types.
				errorNode = node[0];
			}

			// see if the target is a calc library
			if (target is CalcLibrary)
			{
				ASNode functionArgumentsNode = null;
				functionName = methodName;
				CollectNamePartsAndArgumentsForFunctionCall(node[1], ref functionName, out functionArgumentsNode);

				// -- Lookup calc function
				ASNode calcFunctionNode = null;
				if ((target as CalcLibrary).TryGetValue(functionName, out calcFunctionNode))
				{
					node.Value = EvaluateCalcFunctionCall(calcFunctionNode, functionArgumentsNode);
					return;
				}

				throw new ExpressionEvaluatorException("Cannot find method '" + functionName + "'", errorNode.Location, source);
			}
			else
			{
				// The method and its overloads are resolved inside ExpressionValueMethod, using
				// the context's search rules.
				ExpressionValueMethod expression = new ExpressionValueMethod(target, methodName, node[1], this.Context);

				if (expression.IsValid)
				{
					node.Value = expression.Evaluate(this);
					return;
				}

				throw new ExpressionEvaluatorException("Cannot find method '" + methodName + "'", errorNode.Location, source);
			}
		}

		/// <summary>
		/// Children that are names join the function name; every other child adds its own children
		/// as arguments, in order.
		/// </summary>
		private void CollectNamePartsAndArgumentsForFunctionCall(ASNode argRootNode, ref string functionName, out ASNode functionArguments)
		{
			// need to collect functionname and the arglist
			functionArguments = new ASNode();
			foreach (ASNode child in argRootNode.Children)
			{
				if (child is ASNodeName)
				{
					functionName += (child as ASNodeName).Name;
				}
				else
				{
					foreach (ASNode arg in child.Children)
					{
						functionArguments.Children.Add(arg);
					}
				}
			}
		}

		/// <summary>
		/// calcFunction holds the name, the parameter list and the body as its three children.
		/// Arguments are evaluated in the caller's scope, then the body runs in a new context with
		/// no self and no parent, so it sees only its parameters and the default visible types. For
		/// example, f(a, b) called as f(1, x+1) binds a to 1 and b to the value of x+1.
		/// </summary>
		private object EvaluateCalcFunctionCall(ASNode calcFunction, ASNode node)
		{
			ASNode functionNode = null;
			ExpressionEvaluationContext currentContext = this.Context;
			try
			{
				ExpressionEvaluationContext functionContext = new ExpressionEvaluationContext(null);

				// get function
				string functionName = (calcFunction[0] as ASNodeName).Name;
				ASNode functionArguments = calcFunction[1];
				ASNode arguments = node;
				functionNode = calcFunction[2];

				// check that the arguments are in place
				if (functionArguments.Children.Count != arguments.Children.Count)
					throw new ExpressionEvaluatorException(String.Concat("Finction '", functionName, "' declared with ", functionArguments.Children.Count, "arguments called with ", arguments.Children.Count, " arguments"), node.Location, source);

				for (int i = 0; i < functionArguments.Children.Count; i++)
				{
					string name = (functionArguments[i] as ASNodeName).Name;
					this.Evaluate(arguments[i]);
					functionContext[name] = arguments[i].RValue;
				}

				// go for it
				this.evalContext = functionContext;
				Evaluate(functionNode);
				object returnValue = functionNode.RValue;
				return returnValue;
			}
			catch (ExpressionEvaluatorException)
			{
				functionNode.Dump("");
				throw;
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				// Puts the caller's scope back when the call ends, on a throw too.
				this.evalContext = currentContext;
			}
		}

		/// <summary>
		/// VariableDeclarationList     :   Name
		/// |   VariableDeclarationList ',' Name
		/// </summary>
		/// <param name="node"></param>
		void EvaluateVariableDeclaration(ASNode node)
		{
			// A name that already resolves anywhere, including a property of self or a parent's
			// variable, is reused rather than declared again; otherwise it becomes a
			// GenericVariable in the current scope. The node ends up holding the last name's
			// property, so var x = 1 can assign through it.
			for (int i = 0; i < node.Children.Count; ++i)
			{
				ASNodeName nameNode = node[i] as ASNodeName;
				object variable = evalContext.GetObjectByName(nameNode.Name);
				if (variable == null)
				{
					variable = new GenericVariable(nameNode.Name);
					evalContext.DeclareVariable(nameNode.Name, new ExpressionValueProperty(variable, "Value"), node.Location);
				}

				this.Evaluate(nameNode);
				node.Value = nameNode.Value;
			}
		}

		void EvaluateVariableMemberDeclaration(ASNode node)
		{
			// The first child must evaluate to a GenericVariableCollection; the member is created
			// in it on first use and returned as an assignable property.
			var variableCollectionNode = node[0];
			var memberVariableName = node[1] as ASNodeName;
			Evaluate(variableCollectionNode);
			var vc = variableCollectionNode.RValue as GenericVariableCollection;
			var member = vc.GetVariable(memberVariableName.Name);
			if (member == null)
			{
				member = new GenericVariable(memberVariableName.Name);
				vc.Add(member);
			}

			node.Value = new ExpressionValueProperty(member, "Value");
		}

		void EvaluateIf(ASNode node)
		{
			Evaluate(node[0]);
			object cond = node[0].RValue;
			// The condition must already be a bool; unlike ?: and the logical operators, no
			// conversion is tried.
			if (!(cond is bool))
			{
				Error("Condition in if(...) is not boolean", node.Location);
				return;
			}
			if ((bool)cond)
				Evaluate(node[1]);
			else if (node.Children.Count == 3)
				Evaluate(node[2]);
		}

		void EvaluateWhile(ASNode node)
		{
			// The condition is evaluated again before each pass and must be a bool; the loop runs
			// until it is false.
			for (; ; )
			{
				Evaluate(node[0]);
				object cond = node[0].RValue;
				if (!(cond is bool))
				{
					Error("Condition in while(...) is not boolean", node.Location);
					break;
				}
				if (!((bool)cond))
					break;
				Evaluate(node[1]);
			}
		}

		void EvaluateForEach(ASNode node)
		{
			var counter = node[0] as ASNodeName;
			if (counter == null)
			{
				Error("Expected name in foreach()", node[0].Location);
				return;
			}
			Evaluate(node[1]);
			var source = node[1].RValue as IEnumerable;
			if (source == null)
			{
				Error("Expected collection in foreach()", node[1].Location);
				return;
			}
			IEnumerator e = source.GetEnumerator();
			// Each item is written straight into a child scope, so the loop variable is
			// overwritten per item instead of declared again, and it disappears when the scope
			// exits.
			this.EnterNewScope(null);
			while (e.MoveNext())
			{
				this.Context[counter.Name] = e.Current;
				Evaluate(node[2]);
			}
			this.ExitScope();
		}

		void EvaluateTryCatch(ASNode node)
		{
			// The optional second child names a variable that receives the exception message; the
			// catch body runs only when the try body throws, in the scope the try began in.
			var arg = node[1] as ASNodeName;
			ExpressionEvaluationContext currentContext = this.Context;
			try
			{
				Evaluate(node[0]);
			}
			catch (Exception ex)
			{
				this.evalContext = currentContext;
				if (arg != null)
					this.Context[arg.Name] = ex.Message;
				Evaluate(node[2]);
			}
		}

		/// <summary>
		/// Stores the whole declaration node under its name, so the function exists only once this
		/// statement has run, and a duplicate name in the same scope throws.
		/// </summary>
		void EvaluateFunctionDeclaration(ASNode node)
		{
			var name = node[0] as ASNodeName;
			if (name != null)
			{
				this.Context.DeclareVariable(name.Name, node, node.Location);
			}
		}

		void EvaluateAssign(ASNode node)
		{
			// Both sides are evaluated first; the left must produce an assignable property such as
			// a variable, member or indexer, and the assignment's own value is the value assigned.
			EvaluateChildren(node);
			if (node[0].Value is ExpressionValueProperty)
			{
				object value = node[1].RValue;
				(node[0].Value as ExpressionValueProperty).SetValue(value);
				node.Value = value;
			}
			else
				Error("Left side cannot be assigned value. Left side = " + node[0].Value, node.Location);
		}

		void EvaluateConditional(ASNode node)
		{
			int childCount = node.Children.Count;		// we know this is odd, since it's cond1 expr cond2 expr ... exprDefault
			int index = childCount - 1;					// default expression if nothing matches
			
			// Tests the conditions pairwise and evaluates only the chosen expression. With five
			// children, node[0] and node[2] are tested; if only node[2] is true, index becomes 3,
			// and if neither is true, the default node[4] is used.
			for (int i = 0; i < childCount - 1; i += 2)
			{
				Evaluate(node[i]);
				bool condResult = this.ConvertToBool(node[i]);
				if (condResult)
				{
					index = i + 1;
					break;
				}
       		}

			Evaluate(node[index]);
			node.Value = node[index].RValue;
		}

		void EvaluateExpressionList(ASNode node)
		{
			Collection<ASNode> expressions;
			// An ExpressionListList is flattened one level: the lists [a, b] and [c] give the
			// values a, b, c.
			if (node.OpKind == OpKind.ExpressionList)
				expressions = node.Children;
			else
			{
				expressions = new Collection<ASNode>();
				for (int i = 0; i < node.Children.Count; ++i)
				{
					ASNode listNode = node.Children[i];
					for (int j = 0; j < listNode.Children.Count; j++)
					{
						expressions.Add(listNode[j]);
					}
				}
			}

			object[] values = new object[expressions.Count];
			for (int i = 0; i < values.Length; ++i)
			{
				this.Evaluate(expressions[i]);
				values[i] = expressions[i].RValue;
			}

			node.Value = values;
		}

		void EvaluateArrayFromExpressionList(ASNode node)
		{
			this.Evaluate(node[0]);
			object[] list = node[0].Value as object[];
			GenericArray array = new GenericArray();
			// Copies the evaluated values, in order, into a GenericArray.
			foreach (object obj in list)
			{
				array.Add(obj);
			}

			node.Value = array;
		}

		void EvaluateLeaf(ASNode node)
		{
			// Only name leaves need a lookup; other leaves keep the value already on the node.
			if (node.OpKind != OpKind.Name)
				return;

			string name = (node as ASNodeName).Name;
			object obj = this.Context.GetObjectByName(name);
			if(obj == null)
			{
				// An unknown name is tried as a type, then with a System. prefix; failing both, it
				// stays a name that EvaluateMember can extend with following dotted parts.
				ExpressionValueType nameAsType = new ExpressionValueType(name);
				if (nameAsType.Type == null)
					nameAsType = new ExpressionValueType("System." + name);
				if (nameAsType.Type != null)
					node.Value = nameAsType;
				else
					node.Value = new ExpressionValueName(name);
			}
			else
				node.Value = obj;
		}

		void EvaluateUnaryOperation(ASNode node)
		{
			EvaluateChildren(node);
			switch (node.OpKind)
			{
				case OpKind.Neg:
					var toConvert = node[0].RValue;
					// Negation always yields a double, whatever numeric type the operand had.
					node.Value = -(toConvert is double ? (double)toConvert : Convert.ToDouble(toConvert));
					break;
				case OpKind.Not:
					var n = node[0].RValue;
					if (n is bool)
						node.Value = !(bool)n;
					else
						Error("Cannot apply '!' on a(n) '" + n.GetType().Name + "'.", node.Location);
					break;
				default:
					Error("ExpressionEvaluator: OpKind '" + node.OpKind + "' not implemented", node.Location);
					break;
			}
		}

		void EvaluateBinaryOperation(ASNode node)
		{
			EvaluateChildren(node);
			switch (node.OpKind)
			{
				case OpKind.Add:
					// Concatenation happens only when the left side is a string: "a" + 1 gives
					// "a1", while 1 + "2" converts both sides and gives 3.
					if (node[0].RValue is string)
						node.Value = (string)node[0].RValue + node[1].RValue.ToString();
					else
						node.Value = this.ConvertToDouble(node[0]) + this.ConvertToDouble(node[1]);
					break;
				case OpKind.Sub:
					node.Value = this.ConvertToDouble(node[0]) - this.ConvertToDouble(node[1]);
					break;
				case OpKind.Mul:
					node.Value = this.ConvertToDouble(node[0]) * this.ConvertToDouble(node[1]);
					break;
				case OpKind.Div:
					// All arithmetic is done in double, so 7 / 2 gives 3.5, and dividing by zero
					// gives infinity or NaN rather than throwing.
					node.Value = this.ConvertToDouble(node[0]) / this.ConvertToDouble(node[1]);
					break;
				case OpKind.Rem:
					node.Value = this.ConvertToDouble(node[0]) % this.ConvertToDouble(node[1]);
					break;
				case OpKind.Le:
					// Comparisons go through Compare, so mixed operands such as "10" and 9 are
					// compared as numbers, and "1" == 1 is true.
					node.Value = this.Compare(node[0].RValue, node[1].RValue, node) <= 0;
					break;
				case OpKind.Lt:
					node.Value = this.Compare(node[0].RValue, node[1].RValue, node) < 0;
					break;
				case OpKind.Eq:
					node.Value = this.Compare(node[0].RValue, node[1].RValue, node) == 0;
					break;
				case OpKind.Ne:
					node.Value = !(this.Compare(node[0].RValue, node[1].RValue, node) == 0);
					break;
				case OpKind.Gt:
					node.Value = this.Compare(node[0].RValue, node[1].RValue, node) > 0;
					break;
				case OpKind.Ge:
					node.Value = this.Compare(node[0].RValue, node[1].RValue, node) >= 0;
					break;
				case OpKind.And:
					// Both operands were already evaluated by EvaluateChildren, so side effects on
					// the right happen even when the left decides the result.
					node.Value = this.ConvertToBool(node[0]) && this.ConvertToBool(node[1]);
					break;
				case OpKind.Or:
					node.Value = this.ConvertToBool(node[0]) || this.ConvertToBool(node[1]);
					break;
				default:
					Error("ExpressionEvaluator: OpKind '" + node.OpKind + "' (category '" + node.OpCategory + "') not implemented", node.Location);
					break;
			}
		}

		/// <summary>
		/// Order of attempts: null sorts before everything else; two DateTimes compare directly;
		/// otherwise both are converted to double; if that throws, IComparable is used; anything
		/// else is an error.
		/// </summary>
		int Compare(object obj0, object obj1, ASNode node)
		{
			if (obj0 == null && obj1 == null)
				return 0;
			if (obj0 == null && obj1 != null)
				return -1;
			if (obj0 != null && obj1 == null)
				return 1;

			if (obj0 is DateTime && obj1 is DateTime)
			{
				var date0 = (DateTime)obj0;
				return date0.CompareTo((DateTime)obj1);
			}

			try
			{
				double d0 = System.Convert.ToDouble(obj0);
				double d1 = System.Convert.ToDouble(obj1);
				return d0.CompareTo(d1);
			}
			catch { }

			if (obj0 is IComparable && obj1 is IComparable)
			{
				IComparable c0 = (IComparable)obj0;
				return c0.CompareTo((IComparable)obj1);
			}

			Error("Cannot compare '" + obj0 + "' and '" + obj1 + "'", node.Location);
			return 0;
		}

		object EvaluateBinary(OpKind operation, object x, object y)
		{
			return null;
		}

		void EvaluateSpecial(ASNode node)
		{
			Error("ExpressionEvaluator: OpKind '" + node.OpKind + "' (category '" + node.OpCategory + "') not implemented", node.Location);
		}

		void EvaluateChildren(ASNode node)
		{
			for (int i = 0; i < node.Children.Count; ++i)
				Evaluate(node[i]);
		}

		/// <summary>
		/// Always throws; it never actually returns a value.
		/// </summary>
		object Error(string message, int position)
		{
			throw new ExpressionEvaluatorException(message, position, this.source);
		}

		/// <summary>
		/// Follows Convert rules, so null gives 0 and numeric strings are parsed.
		/// </summary>
		double ConvertToDouble(ASNode node)
		{
			return Convert.ToDouble(node.RValue);
		}

		/// <summary>
		/// Follows Convert rules: null gives false, and strings must read True or False.
		/// </summary>
		bool ConvertToBool(ASNode node)
		{
			return Convert.ToBoolean(node.RValue);
		}
	}
}
