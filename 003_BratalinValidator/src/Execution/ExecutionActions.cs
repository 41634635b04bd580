/*
 * Defines the executable statements of a validation script, each run against a shared Scope.
 * Block, loop and if actions keep their child actions in stacks, copy them for each run and pop
 * them one at a time, reporting each child's location to scope.Debugger first. End, Continue and
 * Break do nothing when executed; the enclosing executor recognises them by type. IfActionBase
 * turns Continue and Break into LoopFlowChange exceptions, which LoopAction catches. End clears
 * scope.Plan's stack and sets Plan.Ended, so loops and if blocks stop. Operands are resolved at
 * run time through Variable, FunctionCall and nested EquationAction values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Bratalin.Validator;
using Bratalin.Validator.BuiltInFunctions;
using Bratalin.Validator.BuiltInFunctions.TypeDefinitions;
using Bratalin.Validator.Parser;
using Bratalin.Validator.TransportProviders;
using ICSharpCode.SharpZipLib.Zip;

namespace Bratalin.Validator.Execution
{
    [Serializable]
    abstract class ExecutionAction
    {
        /// <summary>
        /// Passed to the debugger by the enclosing executor just before this action runs, and used
        /// by subclasses as the position of the errors they throw.
        /// </summary>
        public ScriptLocation Location { get; set; }

        protected ExecutionAction(ScriptLocation location)
        {
            Location = location;
        }

        /// <summary>
        /// Block, loop and if executors discard the result; EquationAction returns a boxed decimal
        /// that nested equations unbox.
        /// </summary>
        public abstract object Execute(Scope scope);
    }

    [Serializable]
    class SetVariableAction : ExecutionAction
    {
        public Variable Variable { get; set; }
        public object Value { get; set; }

        public SetVariableAction(ScriptLocation location, Variable @var, object val) : base(location)
        {
            Variable = @var;
            Value = val;
        }

        /// <summary>
        /// A FunctionCall value is executed again on every run, so the variable gets a fresh result
        /// each time. Any other value is passed to Variable.Set as it is.
        /// </summary>
        public override object Execute(Scope scope)
        {
            if(Value is FunctionCall)
            {
                Variable.Set(scope, ((FunctionCall)Value).Execute(scope));
            }
            else
            {
                Variable.Set(scope, Value);
            }
            return Variable;
        }
    }

    [Serializable]
    class PrintVariableAction : ExecutionAction
    {
        public Variable Variable { get; set; }

        public PrintVariableAction(ScriptLocation location, Variable @var) : base(location)
        {
            Variable = @var;
        }

        public override object Execute(Scope scope)
        {
            // Writes the variable's scope-dependent text form to the scope's output writer, one
            // line per run.
            scope.Out.WriteLine(Variable.ToString(scope));
            return Variable;
        }
    }

    [Serializable]
    class BlockAction : ExecutionAction
    {
        [SuppressMessage("ReSharper", "HeapView.ObjectAllocation.Evident")]
        public Stack<ExecutionAction> ExecutionStack { get; set; }

        [SuppressMessage("ReSharper", "HeapView.ObjectAllocation.Evident")]
        public BlockAction(ScriptLocation location, IEnumerable<ExecutionAction> actions) : base(location)
        {
            ExecutionStack = new Stack<ExecutionAction>(actions);
        }

        [SuppressMessage("ReSharper", "HeapView.ObjectAllocation.Evident")]
        public override object Execute(Scope scope)
        {
            // The block gets its own scope level, which is popped after the last action. All
            // children run, because this loop does not check Plan.Ended.
            scope.PushScope();
            // Copying a Stack reverses its order, and the constructor copy already reversed the
            // source, so this second copy restores the first action to the top. The stored stack
            // is left whole for the next run.
            var stack = new Stack<ExecutionAction>(ExecutionStack);

            while (stack.Count > 0)
            {
                var exec = stack.Pop();
                scope.Debugger.SetLocation(exec.Location);
                exec.Execute(scope);
            }
            scope.PopScope();

            return null;
        }
    }

    [Serializable]
    class ValidateVariableAction : ExecutionAction
    {
        public Variable Variable { get; set; }
        public TypeDefinitionBase Type { get; set; }
        public ErrorModeEnum ErrorMode { get; set; }
        public object HelpUrl { get; set; }
        public object ErrorMessage { get; set; }

        public ValidateVariableAction(ScriptLocation location, Variable variable, ErrorModeEnum errorMode, object helpUrl, object errorMessage, TypeDefinitionBase type)
            : base(location)
        {
            Variable = variable;
            Type = type;
            ErrorMode = errorMode;
            ErrorMessage = errorMessage;
            HelpUrl = helpUrl;
        }

        /// <summary>
        /// Type.Validate yields one ValidationException per failure, and each becomes an error on
        /// the execution. One validate statement can therefore add several errors, and it adds none
        /// when Type is null.
        /// </summary>
        [SuppressMessage("ReSharper", "HeapView.ClosureAllocation")]
        [SuppressMessage("ReSharper", "HeapView.ObjectAllocation.Evident")]
        public override object Execute(Scope scope)
        {
            // ReSharper disable HeapView.ClosureAllocation
            if (Type != null)
            {
                foreach (var ex in Type.Validate(scope, Variable))
                {
                    CreateError(scope, ex);
                }
            }
            // ReSharper restore HeapView.ClosureAllocation

            return null;
        }

        /// <summary>
        /// Combines the exception's location, the resolved help url, the message and the error mode
        /// with scope.SourceFormFields as they stand at this moment.
        /// </summary>
        [SuppressMessage("ReSharper", "HeapView.ObjectAllocation.Evident")]
        void CreateError(Scope scope, ValidationException ex)
        {
            // The help url is the one the validate statement gives.
            var err = new ValidationError(ex.Location, GetValue(scope, HelpUrl).ToString(), CreateMessage(scope, ex), ErrorMode, scope.SourceFormFields);
            scope.AsExecution().Errors.Add(err);
        }

        /// <summary>
        /// A statement-level ErrorMessage, resolved through FunctionCall.Resolve, replaces the
        /// exception's own message; without one, the exception's message is used.
        /// </summary>
        string CreateMessage(Scope scope, ValidationException ex)
        {
            var msg = (object)ex.Message;
            if (ErrorMessage != null)
            {
                msg = FunctionCall.Resolve(Location, scope, ErrorMessage);
            }
            return msg.ToString();
        }
        
        /// <summary>
        /// Unwraps Variables and FunctionCalls recursively until a decimal or string remains.
        /// Anything else, null included, throws a RuntimeException, so a null HelpUrl fails as soon
        /// as an error is reported.
        /// </summary>
        object GetValue(Scope scope, object v)
        {
            if (v is Variable)
            {
                return GetValue(scope, ((Variable)v).Get(scope));
            }
            if (v is FunctionCall)
            {
                return GetValue(scope, ((FunctionCall)v).Execute(scope));
            }
            if (v is decimal)
            {
                return v;
            }
            if (v is string)
            {
                return v;
            }
            throw new RuntimeException(Location, "`{0}` is unexpected here", v);
        }
    }

    [Serializable]
    class EquationAction : ExecutionAction
    {
        public object Left { get; set; }
        public object Right { get; set; }
        public string Operator { get; set; }

        public EquationAction(ScriptLocation location, object left = null, object right = null, string op = null) : base(location)
        {
            Left = left;
            Right = right;
            Operator = op;
        }

        /// <summary>
        /// Both operands are reduced to decimals before the operator is applied. For example, Left
        /// "3" and Right a variable holding 4 with "+" give 7 as a boxed decimal. Decimal overflow
        /// raises OverflowException rather than RuntimeException.
        /// </summary>
        public override object Execute(Scope scope)
        {
            var left = GetValue(Left, scope);
            var right = GetValue(Right, scope);

            switch (Operator)
            {
                case "+":
                    return left + right;
                case "-":
                    return left - right;
                case "/":
                    // Checked here so the failure carries the script location instead of surfacing
                    // as a plain DivideByZeroException.
                    if (right == 0) throw new RuntimeException(Location, "You cannot divide by zero.");
                    return left / right;
                case "*":
                    return left * right;

                default:
                    // The message shows the whole equation through ToString, for example (3%4).
                    throw new RuntimeException(Location, "Couldn't calculate `{0}`", this);
            }
        }


        /// <summary>
        /// Resolves decimals and ints directly, and variables recursively. Strings are parsed with
        /// decimal.TryParse in the current culture, form cells through their Value, and nested
        /// equations by executing them. For example, "12" gives 12, while "abc" raises a
        /// RuntimeException with this location.
        /// </summary>
        public decimal GetValue(object obj, Scope scope)
        {
            if (obj is decimal) return (decimal) obj;
            if (obj is int) return (decimal)(int)obj;
            if(obj is Variable)
            {
                var v = (Variable)obj;
                return GetValue(v.Get(scope), scope);
            }
            if (obj is string)
            {
                var str = obj as string;
                decimal d;
                if (!decimal.TryParse(str, out d))
                {
                    throw new RuntimeException(Location, "`{0}` isn't a valid number", str);
                }
                return d;
            }
            if (obj is FormCell)
            {
                return GetValue(((FormCell)obj).Value, scope);
            }

            if(obj is EquationAction)
            {
                // A nested equation returns a boxed decimal, so this unboxing cast matches and the
                // sub-equation is evaluated before the outer operator.
                return (decimal)((EquationAction)obj).Execute(scope);
            }

            throw new RuntimeException(Location, "Couldn't calculate {0} in {1}", obj, this);
        }

        public override string ToString()
        {
            // Produces text such as (3+4), used in the error messages above.
            return string.Format("({0}{1}{2})", Left, Operator, Right);
        }
    }

    [Serializable]
    class LoopFlowChangeBreakException : RuntimeException
    {
        public LoopFlowChangeBreakException(ScriptLocation line) : base(line, "Break can not be used outside of a Loop")
        {}

        public LoopFlowChangeBreakException(ScriptLocation line, string format, params object[] args) : base(line, format, args)
        {
        }
    }
    /// <summary>
    /// Signals a continue. It is thrown by IfActionBase and caught by LoopAction.ExecuteLoop;
    /// outside a loop it escapes with the message given here.
    /// </summary>
    [Serializable]
    class LoopFlowChangeContinueException : RuntimeException
    {
        public LoopFlowChangeContinueException(ScriptLocation line) : base(line, "Continue can not be used outside of a Loop")
        { }

        public LoopFlowChangeContinueException(ScriptLocation line, string format, params object[] args) : base(line, format, args)
        {
        }
    }

    [Serializable]
    class LoopAction : ExecutionAction
    {
        /// <summary>
        /// _loopVar is read once per run for the collection, and _itVar receives each item in turn
        /// inside the loop's own scope level.
        /// </summary>
        readonly Variable _loopVar;
        readonly Variable _itVar;

        [SuppressMessage("ReSharper", "HeapView.ObjectAllocation.Evident")]
        public Stack<ExecutionAction> ExecutionStack { get; set; }

        [SuppressMessage("ReSharper", "HeapView.ObjectAllocation.Evident")]
        public LoopAction(ScriptLocation location, Stack<ExecutionAction> actions, Variable loopVar, Variable itVar) : base(location)
        {
            ExecutionStack = actions;
            _loopVar = loopVar;
            _itVar = itVar;
        }

        /// <summary>
        /// Opens a scope level and clears the item variable before reading the collection. Strings
        /// are tested before IEnumerable so that each character arrives as a one-character string
        /// rather than a char. Any other value throws.
        /// </summary>
        public override object Execute(Scope scope)
        {
            scope.PushScope();
            _itVar.Set(scope, null);

            var loopVariable = _loopVar.Get(scope);
            // ReSharper disable once MergeSequentialChecksWhenPossible
            if (loopVariable is Form)
            {
                var form = (Form)loopVariable;
                // Each row is bound to the item variable in turn. After every row that does not
                // stop the loop, SourceFormFields is replaced with an empty list, so the next row
                // starts with no fields.
                foreach (var row in form.Rows)
                {
                    _itVar.Set(scope, row);
                    if (!ExecuteLoop(scope))
                    {
                        break;
                    }
                    

                    scope.SourceFormFields = new List<KeyValuePair<string, string>>();

                }
            }
            else if (loopVariable is string)
            {
                var str = (string)loopVariable;
                // ReSharper disable once ForCanBeConvertedToForeach
                // ReSharper disable once LoopCanBeConvertedToQuery
                for (var i = 0; i < str.Length; i++)
                {
                    var c = str[i];
                    var v = c.ToString();
                    _itVar.Set(scope, v);
                    if (!ExecuteLoop(scope))
                    {
                        break;
                    }
                }
            }
            else if(loopVariable is IEnumerable)
            {
                foreach (var obj in (IEnumerable)loopVariable)
                {
                    _itVar.Set(scope, obj);
                    if (!ExecuteLoop(scope))
                    {
                        break;
                    }
                }
            }
            else
            {
                // Reached for null and for any value that is not a Form, a string or an
                // IEnumerable.
                throw new RuntimeException(Location, "Can't loop through `{0}`", _loopVar);
            }
            scope.PopScope();

            return null;
        }

        /// <summary>
        /// Runs the body once for the current item from a fresh copy of the stored stack, so the
        /// stored body stays whole for the next item. It returns true to go on to the next item and
        /// false to stop the loop. Break (as an action or as an exception from an if), End and
        /// Plan.Ended return false; Continue ends only this pass and returns true.
        /// </summary>
        [SuppressMessage("ReSharper", "HeapView.ObjectAllocation.Evident")]
        [SuppressMessage("ReSharper", "HeapView.BoxingAllocation")]
        bool ExecuteLoop(Scope scope)
        {
            var stack = new Stack<ExecutionAction>(ExecutionStack);
            while (stack.Count > 0)
            {
                var exec = stack.Pop();
                scope.Debugger.SetLocation(exec.Location);
                try
                {
                    exec.Execute(scope);
                }
                catch (LoopFlowChangeBreakException)
                {
                    return false;
                }
                catch (LoopFlowChangeContinueException)
                {
                    // Leaving the while falls through to return true, so the loop moves on to the
                    // next item.
                    break;
                }
                // An end script inside the body (in an if or an inner loop) ends this loop too.
                if (scope.Plan.Ended)
                {
                    return false;
                }
                // Break and Continue are matched here when they sit directly in the body; inside
                // an if they arrive as the exceptions caught above.
                if (exec is BreakAction)
                {
                    return false;
                }
                if (exec is ContinueAction)
                {
                    break;
                }
                // End stops the loop and also empties the whole plan so nothing after the loop
                // runs; the plan is marked ended so the blocks around the loop stop as well.
                if(exec is EndAction)
                {
                    stack.Clear();
                    scope.Plan.ExecutionStack.Clear();
                    scope.Plan.Ended = true;
                    return false;
                }
            }
            return true;
        }
    }

    [Serializable]
    abstract class IfActionBase : ExecutionAction
    {
        [SuppressMessage("ReSharper", "HeapView.ObjectAllocation.Evident")]
        public Stack<ExecutionAction> ExecutionStack { get; set; }
        public object Condition { get; set; }

        [SuppressMessage("ReSharper", "HeapView.ObjectAllocation.Evident")]
        protected IfActionBase(ScriptLocation location, Stack<ExecutionAction> actions, object condition) : base(location)
        {
            ExecutionStack = actions;
            Condition = condition;
        }
        
        /// <summary>
        /// Runs the branch body from a copy of its stack. Continue and Break are thrown as
        /// exceptions, because the if may be nested several levels inside a loop and only
        /// ExecuteLoop catches them. The body stops early once Plan.Ended is set.
        /// </summary>
        [SuppressMessage("ReSharper", "HeapView.ObjectAllocation.Evident")]
        protected void ExecuteStack(Scope scope)
        {
            var stack = new Stack<ExecutionAction>(ExecutionStack);
            while (stack.Count > 0)
            {
                var exec = stack.Pop();
                // End clears the plan and marks it ended, so the blocks around this one stop too,
                // but still falls through and executes itself, which is a no-op.
                if (exec is EndAction)
                {
                    stack.Clear();
                    scope.Plan.ExecutionStack.Clear();
                    scope.Plan.Ended = true;
                }
                if (exec is ContinueAction)
                {
                    throw new LoopFlowChangeContinueException(exec.Location);
                }
                if (exec is BreakAction)
                {
                    throw new LoopFlowChangeBreakException(exec.Location);
                }
                scope.Debugger.SetLocation(exec.Location);
                exec.Execute(scope);
                if (scope.Plan.Ended)
                {
                    return;
                }
            }
        }


        /// <summary>
        /// A null Condition counts as true, which is why ElseAction always runs. A Variable is read
        /// once; a FunctionCall or EvaluateCondition is executed again for as long as it yields a
        /// Variable, whose value is then read. The result must be a bool, the number 0 or 1, or a
        /// string bool.TryParse accepts, such as "True". For example, 2 or "yes" throws.
        /// </summary>
        public bool CheckCondition(Scope scope)
        {
            if (Condition == null) return true;

            object obj = Condition;
            for(;;)
            {
                if (obj is Variable)
                {
                    obj = ((Variable)obj).Get(scope);
                    break;
                }
                if (obj is FunctionCall)
                {
                    obj = ((FunctionCall)obj).Execute(scope);
                    if (!(obj is Variable)) break;
                    continue;
                }
                if(obj is EvaluateCondition)
                {
                    obj = ((EvaluateCondition)obj).Execute(scope);
                    if (!(obj is Variable)) break;
                    continue;
                }
                break;
            }
            
            if (obj is bool) return (bool) obj;
            if (obj is decimal || obj is int) {
                var v = Convert.ToDecimal(obj);
                if (v == 0) return false;
                if (v == 1) return true;
            }
            var str = obj as string;

            if (str != null && bool.TryParse(str, out var b))
            {
                return b;
            }
            throw new RuntimeException(Location, "`{0}` is not a valid boolean", Condition);
        }
    }

    [Serializable]
    class IfAction : IfActionBase
    {
        [SuppressMessage("ReSharper", "HeapView.ObjectAllocation.Evident")]
        public List<IfActionBase> Elses { get; set; }

        [SuppressMessage("ReSharper", "HeapView.ObjectAllocation.Evident")]
        public IfAction(ScriptLocation location, Stack<ExecutionAction> actions, object condition) : base(location, actions, condition)
        {
            Elses = new List<IfActionBase>();
        }

        [SuppressMessage("ReSharper", "HeapView.ObjectAllocation.Evident")]
        public override object Execute(Scope scope)
        {
            // The if's own condition is tried first. Otherwise the entries of Elses are tried in
            // order and only the first whose condition holds runs, so an ElseAction, whose
            // condition is always true, ends the search wherever it stands. Nothing runs when no
            // condition holds.
            if(CheckCondition(scope))
            {
                ExecuteStack(scope);
                return null;
            }
            foreach(var @else in Elses)
            {
                // Set before the condition is evaluated, so the debugger shows the branch being
                // tested.
                scope.Debugger.SetLocation(@else.Location);
                if(@else.CheckCondition(scope))
                {
                    @else.Execute(scope);
                    return null;
                }
            }

            return null;
        }
    }

    [Serializable]
    class ElseIfAction : IfActionBase
    {
        /// <summary>
        /// Runs its body when its condition holds; it is used as an entry of IfAction.Elses.
        /// </summary>
        [SuppressMessage("ReSharper", "HeapView.ObjectAllocation.Evident")]
        public ElseIfAction(ScriptLocation location, Stack<ExecutionAction> actions, object condition) : base(location, actions, condition)
        {}

        [SuppressMessage("ReSharper", "HeapView.ObjectAllocation.Evident")]
        public override object Execute(Scope scope)
        {
            if (CheckCondition(scope))
            {
                ExecuteStack(scope);
                return null;
            }
            return null;
        }
    }

    [Serializable]
    class ElseAction : IfActionBase
    {
        /// <summary>
        /// Passes a null condition, so CheckCondition returns true and the body always runs.
        /// </summary>
        [SuppressMessage("ReSharper", "HeapView.ObjectAllocation.Evident")]
        public ElseAction(ScriptLocation location, Stack<ExecutionAction> actions) : base(location, actions, null)
        {}

        [SuppressMessage("ReSharper", "HeapView.ObjectAllocation.Evident")]
        public override object Execute(Scope scope)
        {
            if (CheckCondition(scope))
            {
                ExecuteStack(scope);
                return null;
            }
            return null;
        }
    }

    /// <summary>
    /// Does nothing itself; LoopAction.ExecuteLoop and IfActionBase.ExecuteStack recognise it by
    /// type and end the plan.
    /// </summary>
    [Serializable]
    class EndAction : ExecutionAction
    {
        public EndAction(ScriptLocation location) : base(location)
        {}

        public override object Execute(Scope scope)
        {
            return null;
        }
    }

    /// <summary>
    /// A marker with no effect of its own; the loop and if executors detect it by type and end the
    /// current loop pass.
    /// </summary>
    [Serializable]
    class ContinueAction : ExecutionAction
    {
        public ContinueAction(ScriptLocation location) : base(location)
        { }

        public override object Execute(Scope scope)
        {
            return null;
        }
    }

    /// <summary>
    /// A marker with no effect of its own; the loop and if executors detect it by type and stop the
    /// loop.
    /// </summary>
    [Serializable]
    class BreakAction : ExecutionAction
    {
        public BreakAction(ScriptLocation location) : base(location)
        { }

        public override object Execute(Scope scope)
        {
            return null;
        }
    }

    [Serializable]
    class FailDefineAction : ExecutionAction
    {

        public FailDefineAction(ScriptLocation location) : base(location)
        { }

        /// <summary>
        /// Always throws a ValidationException with the message Validation Error at this action's
        /// location.
        /// </summary>
        public override object Execute(Scope scope)
        {
            throw new ValidationException(Location, "Validation Error");
        }

    }
}
