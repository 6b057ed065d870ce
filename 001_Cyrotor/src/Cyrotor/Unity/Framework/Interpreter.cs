/*
 * Turns expression text into an array of tokens with the shunting-yard method, and later runs that
 * array on a value stack taken from the InterpreterContext. The tokens are literal values (float,
 * bool, StaticString), Variable tokens that read the context when run, and Operator tokens that
 * carry a name, an operand count and a precedence. Execute pushes values and lets each Operator
 * pop its operands. The conversion helpers decide how types mix: booleans count as 1 and 0, and
 * texts compare by their string form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Cyrotor.Unity.Simulation;

namespace Cyrotor.Unity.Framework
{
	/// <summary>
	/// Evaluates the expressions of the definitions (prerequisites, formulas, view mappings). An
	/// expression is tokenized once into reverse Polish notation, then executed against an
	/// InterpreterContext as often as needed. Syntax:
	/// numbers (invariant culture), true, false, 'text' or a bare word (a StaticString);
	/// $(Name) the value registered under Name; $(Name):Property a property of the simulation object
	/// registered under Name; $Path(path) whether the path holds from the object registered as
	/// Context, $Count(path) how many objects it reaches; operators ! (not), unary -, ^, * / %, + -
	/// (+ joins texts),
	/// &lt; &lt;= &gt; &gt;=, == !=, &amp;&amp;, || (by decreasing precedence) and parentheses;
	/// functions min, max, abs, floor, ceil, round, sqrt, pow, clamp.
	/// </summary>
	public static class Interpreter
	{
		/// <summary>
		/// Keys are lower case and the tokenizer lowercases a word before the lookup, so MIN( and
		/// min( are the same function; the count is checked when the closing parenthesis is read.
		/// </summary>
		private static readonly Dictionary<string, int> FunctionArgumentCounts = new Dictionary<string, int>
		{
			{ "min", 2 }, { "max", 2 }, { "abs", 1 }, { "floor", 1 }, { "ceil", 1 }, { "round", 1 }, { "sqrt", 1 }, { "pow", 2 }, { "clamp", 3 },
		};

		public static object Execute(object[] tokens, InterpreterContext context)
		{
			// The stack and the parameter arrays come from the context, so every Execute on the
			// same context clears and reuses them.
			IInterpreterExecutionData data = context;
			Stack<object> stack = data.ExecutionStack;
			stack.Clear();
			for (int i = 0; i < tokens.Length; i++)
			{
				object token = tokens[i];
				Operator op = token as Operator;
				if (op != null)
				{
					// Operands are popped in reverse to restore source order: "2 - 3" gives tokens
					// 2, 3, -, so p[1] = 3, p[0] = 2 and the result is -1.
					object[] parameters = data.GetParametersArray(op.ArgumentCount);
					if (stack.Count < op.ArgumentCount)
					{
						throw new InterpreterFunctionArgumentCountException(op.Name, stack.Count, op.ArgumentCount);
					}
					for (int j = op.ArgumentCount - 1; j >= 0; j--)
					{
						parameters[j] = stack.Pop();
					}
					stack.Push(op.Apply(parameters, context));
					continue;
				}
				Variable variable = token as Variable;
				// Literals are pushed as they are; variables read the context at this moment, so
				// the same tokens give new results as the context changes.
				stack.Push(variable != null ? variable.Resolve(context) : token);
			}
			// "(1, 2)" tokenizes to 1, 2 without error, and this check rejects it.
			if (stack.Count != 1)
			{
				throw new InterpreterException(string.Format("The expression leaves {0} values instead of one.", stack.Count));
			}
			return stack.Pop();
		}

		public static object[] TokenizeToReversePolishNotation(string expression)
		{
			// Null or empty text gives null tokens rather than an empty array.
			if (string.IsNullOrEmpty(expression))
			{
				return null;
			}
			List<object> output = new List<object>();
			Stack<object> pending = new Stack<object>();
			Stack<int> argumentCounts = new Stack<int>();
			// True where a value may start; it tells a prefix - or ! apart from a binary operator,
			// and makes a second value right after a value an error.
			bool expectOperand = true;
			int index = 0;
			while (index < expression.Length)
			{
				char c = expression[index];
				if (char.IsWhiteSpace(c))
				{
					index++;
					continue;
				}
				int start = index;
				// A number is a run of digits and dots, starting with a digit or with a dot
				// followed by a digit, as in ".5"; a sign is never part of it, so "-2" is unary
				// minus applied to 2.
				if (expectOperand && (char.IsDigit(c) || (c == '.' && index + 1 < expression.Length && char.IsDigit(expression[index + 1]))))
				{
					while (index < expression.Length && (char.IsDigit(expression[index]) || expression[index] == '.'))
					{
						index++;
					}
					output.Add(float.Parse(expression.Substring(start, index - start), NumberStyles.Float, CultureInfo.InvariantCulture));
					expectOperand = false;
				}
				else if (expectOperand && (c == '\'' || c == '"'))
				{
					// There is no escape: the text ends at the next quote of the same kind, so a
					// single-quoted text can hold double quotes and the other way round.
					int end = expression.IndexOf(c, index + 1);
					if (end < 0)
					{
						throw new InterpreterTokenizeException("Unterminated text.", expression, index);
					}
					output.Add(new StaticString(expression.Substring(index + 1, end - index - 1)));
					index = end + 1;
					expectOperand = false;
				}
				else if (expectOperand && c == '$')
				{
					output.Add(ReadVariable(expression, ref index));
					expectOperand = false;
				}
				else if (expectOperand && (char.IsLetter(c) || c == '_'))
				{
					while (index < expression.Length && (char.IsLetterOrDigit(expression[index]) || expression[index] == '_'))
					{
						index++;
					}
					string word = expression.Substring(start, index - start);
					int argumentCount;
					// A word is a function only when a known name is followed at once by '(' with
					// no space between; "min (1, 2)" doesn't call the function.
					if (index < expression.Length && expression[index] == '(' && FunctionArgumentCounts.TryGetValue(word.ToLowerInvariant(), out argumentCount))
					{
						pending.Push(new Operator(word.ToLowerInvariant(), argumentCount, 0, true));
						pending.Push("(");
						// A function's argument count starts at 1 and each comma adds one, so
						// min(a, b) reaches 2; a plain parenthesis starts at 0.
						argumentCounts.Push(1);
						index++;
						continue;
					}
					// Only exact lower-case true and false are booleans; any other bare word, True
					// included, becomes a StaticString.
					if (word == "true" || word == "false")
					{
						output.Add(word == "true");
					}
					else
					{
						output.Add(new StaticString(word));
					}
					expectOperand = false;
				}
				else if (c == '(')
				{
					pending.Push("(");
					argumentCounts.Push(0);
					index++;
				}
				else if (c == ')' || c == ',')
				{
					// Everything stacked since the matching "(" is emitted first, which finishes
					// the current argument or parenthesized part.
					while (pending.Count > 0 && !"(".Equals(pending.Peek()))
					{
						output.Add(pending.Pop());
					}
					if (pending.Count == 0)
					{
						throw new InterpreterTokenizeException("Unbalanced parenthesis or misplaced separator.", expression, index);
					}
					if (c == ',')
					{
						argumentCounts.Push(argumentCounts.Pop() + 1);
						expectOperand = true;
					}
					else
					{
						pending.Pop();
						int argumentCount = argumentCounts.Pop();
						// With its "(" gone, a function pushed together with it is now on top, and
						// it is emitted after its arguments.
						Operator function = pending.Count > 0 ? pending.Peek() as Operator : null;
						if (function != null && function.IsFunction)
						{
							if (argumentCount != function.ArgumentCount)
							{
								throw new InterpreterFunctionArgumentCountException(function.Name, argumentCount, function.ArgumentCount);
							}
							output.Add(pending.Pop());
						}
						expectOperand = false;
					}
					index++;
				}
				else
				{
					Operator op = ReadOperator(expression, ref index, expectOperand);
					while (pending.Count > 0 && pending.Peek() is Operator)
					{
						Operator top = (Operator)pending.Peek();
						// The stacked operator stays when it is a function awaiting its ')', when
						// the new operator is unary, when the stacked one binds less tightly, or
						// for ^ at equal level. The ^ case makes ^ right-associative: "2 ^ 3 ^ 2"
						// gives 2, 3, 2, ^, ^ = 512, while "1 - 2 - 3" gives 1, 2, -, 3, - = -4.
						if (top.IsFunction || op.ArgumentCount == 1 || top.Precedence < op.Precedence || (top.Precedence == op.Precedence && op.Name == "^"))
						{
							break;
						}
						output.Add(pending.Pop());
					}
					pending.Push(op);
					expectOperand = true;
				}
			}
			// A leftover "(" means a parenthesis was never closed.
			while (pending.Count > 0)
			{
				object top = pending.Pop();
				if ("(".Equals(top))
				{
					throw new InterpreterTokenizeException("Unbalanced parenthesis.", expression, expression.Length);
				}
				output.Add(top);
			}
			return output.ToArray();
		}

		private static Operator ReadOperator(string expression, ref int index, bool unary)
		{
			// Two-character operators are tried first so that "<=" is not read as "<" followed by
			// "=".
			string two = index + 1 < expression.Length ? expression.Substring(index, 2) : string.Empty;
			switch (two)
			{
			case "&&": index += 2; return new Operator("&&", 2, 2, false);
			case "||": index += 2; return new Operator("||", 2, 1, false);
			case "==": index += 2; return new Operator("==", 2, 3, false);
			case "!=": index += 2; return new Operator("!=", 2, 3, false);
			case "<=": index += 2; return new Operator("<=", 2, 4, false);
			case ">=": index += 2; return new Operator(">=", 2, 4, false);
			}
			char c = expression[index++];
			// Only where an operand is expected do - and ! become prefix operators, with the
			// highest precedence, 8: "-2 ^ 2" gives 2, neg, 2, ^ = 4.
			if (unary && (c == '-' || c == '!'))
			{
				return new Operator(c == '-' ? "neg" : "!", 1, 8, false);
			}
			// Precedence rises from || 1, && 2, equality 3 and comparison 4 through additive 5 and
			// multiplicative 6 to ^ 7; a lone = or a binary ! reaches the throw below.
			switch (c)
			{
			case '<': case '>': return new Operator(c.ToString(), 2, 4, false);
			case '+': case '-': return new Operator(c.ToString(), 2, 5, false);
			case '*': case '/': case '%': return new Operator(c.ToString(), 2, 6, false);
			case '^': return new Operator("^", 2, 7, false);
			}
			throw new InterpreterTokenizeException(string.Format("Unexpected character '{0}'.", c), expression, index - 1);
		}

		private static object ReadVariable(string expression, ref int index)
		{
			// The argument ends at the first ')' after the first '(', so it can't itself contain a
			// closing parenthesis.
			int open = expression.IndexOf('(', index);
			int close = open < 0 ? -1 : expression.IndexOf(')', open);
			if (close < 0)
			{
				throw new InterpreterTokenizeException("A variable is written $(Name), a path $Path(path) or $Count(path).", expression, index);
			}
			// The text between '$' and '(' picks the kind: empty for a registered value, Path or
			// Count (case-sensitive) for a path; any other text is rejected.
			string function = expression.Substring(index + 1, open - index - 1);
			string argument = expression.Substring(open + 1, close - open - 1).Trim();
			int start = index;
			index = close + 1;
			if (function == "Path" || function == "Count")
			{
				return new Variable(null, null, new SimulationPath(argument), function == "Count");
			}
			if (function.Length > 0)
			{
				throw new InterpreterTokenizeException(string.Format("Unknown function '${0}'.", function), expression, start, close);
			}
			StaticString property = null;
			// An optional ':' suffix of letters, digits and underscores names a property:
			// "$(Unit):Health" reads Health from the object registered as Unit.
			if (index < expression.Length && expression[index] == ':')
			{
				int propertyStart = ++index;
				while (index < expression.Length && (char.IsLetterOrDigit(expression[index]) || expression[index] == '_'))
				{
					index++;
				}
				property = new StaticString(expression.Substring(propertyStart, index - propertyStart));
			}
			return new Variable(new StaticString(argument), property, null, false);
		}

		private static SimulationObject AsSimulationObject(object value)
		{
			SimulationObjectWrapper wrapper = value as SimulationObjectWrapper;
			// A wrapper is unwrapped; any other type, or null, gives null.
			return wrapper != null ? wrapper.SimulationObject : value as SimulationObject;
		}

		private static float ToFloat(string operation, object value)
		{
			// Only float and bool convert, true as 1 and false as 0; an int or a StaticString is
			// an error that names the operation.
			if (value is float)
			{
				return (float)value;
			}
			if (value is bool)
			{
				return (bool)value ? 1f : 0f;
			}
			if (value == null)
			{
				throw new InterpreterException(string.Format("The '{0}' operation has a null argument.", operation));
			}
			throw new InterpreterInvalidOperationArgumentException(operation, "numeric", value, "number");
		}

		private static bool ToBool(string operation, object value)
		{
			if (value is bool)
			{
				return (bool)value;
			}
			// A value that isn't a bool counts as true when it is a nonzero number.
			return ToFloat(operation, value) != 0f;
		}

		private static bool AreEqual(object left, object right)
		{
			if (left is StaticString || right is StaticString || left is string || right is string)
			{
				// When either side is text, both are compared by their string form, so a
				// StaticString and a string with the same characters are equal; a null side
				// compares as null.
				return string.Equals(left == null ? null : left.ToString(), right == null ? null : right.ToString());
			}
			if ((left is float || left is bool) && (right is float || right is bool))
			{
				// Floats and booleans compare numerically, so true == 1 holds.
				return ToFloat("==", left) == ToFloat("==", right);
			}
			return object.Equals(left, right);
		}

		/// <summary>
		/// A registered value, a property of a registered simulation object, or a path from the
		/// registered Context.
		/// </summary>
		private class Variable
		{
			/// <summary>
			/// Either path is set, for a $Path or $Count token, or name with an optional property;
			/// count chooses counting over the yes-or-no test.
			/// </summary>
			private readonly StaticString name;
			private readonly StaticString property;
			private readonly SimulationPath path;
			private readonly bool count;

			public Variable(StaticString name, StaticString property, SimulationPath path, bool count)
			{
				this.name = name;
				this.property = property;
				this.path = path;
				this.count = count;
			}

			public object Resolve(InterpreterContext context)
			{
				if (this.path != null)
				{
					// Paths always start from the value registered under
					// InterpreterContext.ContextName.
					SimulationObject start = AsSimulationObject(context.GetValue(InterpreterContext.ContextName));
					if (start == null)
					{
						throw new InterpreterException("A path needs a simulation object registered as Context.");
					}
					return this.count ? this.path.CountValidatedObjects(start) : this.path.IsSimulationObjectValid(start);
				}
				object value = context.GetValue(this.name);
				if (StaticString.IsNullOrEmpty(this.property))
				{
					// Without a property the registered value is returned as it is, of any type.
					return value;
				}
				SimulationObject simulationObject = AsSimulationObject(value);
				if (simulationObject == null)
				{
					throw new InterpreterException(string.Format("'{0}' is not a simulation object, its property '{1}' can't be read.", this.name, this.property));
				}
				return simulationObject.GetPropertyValue(this.property);
			}
		}

		/// <summary>
		/// An operator or a function of the expression.
		/// </summary>
		private class Operator
		{
			public Operator(string name, int argumentCount, int precedence, bool isFunction)
			{
				this.Name = name;
				this.ArgumentCount = argumentCount;
				this.Precedence = precedence;
				this.IsFunction = isFunction;
			}

			public string Name { get; private set; }

			public int ArgumentCount { get; private set; }

			public int Precedence { get; private set; }

			public bool IsFunction { get; private set; }

			public object Apply(object[] p, InterpreterContext context)
			{
				switch (this.Name)
				{
				// p holds the operands in source order, with p[0] as the left one.
				case "!": return !ToBool("!", p[0]);
				case "neg": return -ToFloat("-", p[0]);
				// Both operands were computed before this runs; C#'s && and || only skip
				// converting the right one.
				case "&&": return ToBool("&&", p[0]) && ToBool("&&", p[1]);
				case "||": return ToBool("||", p[0]) || ToBool("||", p[1]);
				case "==": return AreEqual(p[0], p[1]);
				case "!=": return !AreEqual(p[0], p[1]);
				case "<": return ToFloat("<", p[0]) < ToFloat("<", p[1]);
				case "<=": return ToFloat("<=", p[0]) <= ToFloat("<=", p[1]);
				case ">": return ToFloat(">", p[0]) > ToFloat(">", p[1]);
				case ">=": return ToFloat(">=", p[0]) >= ToFloat(">=", p[1]);
				case "+":
					if (p[0] is StaticString || p[1] is StaticString)
					{
						// string.Concat writes a float with its ToString, which follows the
						// current culture, and writes a null as empty text.
						return new StaticString(string.Concat(p[0], p[1]));
					}
					return ToFloat("+", p[0]) + ToFloat("+", p[1]);
				case "-": return ToFloat("-", p[0]) - ToFloat("-", p[1]);
				case "*": return ToFloat("*", p[0]) * ToFloat("*", p[1]);
				// Float arithmetic: dividing by zero yields infinity or NaN instead of throwing.
				case "/": return ToFloat("/", p[0]) / ToFloat("/", p[1]);
				case "%": return ToFloat("%", p[0]) % ToFloat("%", p[1]);
				case "^": case "pow": return (float)System.Math.Pow(ToFloat(this.Name, p[0]), ToFloat(this.Name, p[1]));
				case "min": return System.Math.Min(ToFloat("min", p[0]), ToFloat("min", p[1]));
				case "max": return System.Math.Max(ToFloat("max", p[0]), ToFloat("max", p[1]));
				case "abs": return System.Math.Abs(ToFloat("abs", p[0]));
				case "floor": return (float)System.Math.Floor(ToFloat("floor", p[0]));
				case "ceil": return (float)System.Math.Ceiling(ToFloat("ceil", p[0]));
				// Math.Round rounds halves to even: round(2.5) is 2 and round(3.5) is 4.
				case "round": return (float)System.Math.Round(ToFloat("round", p[0]));
				case "sqrt": return (float)System.Math.Sqrt(ToFloat("sqrt", p[0]));
				// clamp(5, 0, 3) is min(max(5, 0), 3) = 3; when the lower bound exceeds the upper
				// bound, the result is the upper bound.
				case "clamp": return System.Math.Min(System.Math.Max(ToFloat("clamp", p[0]), ToFloat("clamp", p[1])), ToFloat("clamp", p[2]));
				}
				throw new InterpreterException(string.Format("Unknown operation '{0}'.", this.Name));
			}
		}
	}
}
