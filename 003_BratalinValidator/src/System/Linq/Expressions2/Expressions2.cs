/*
 * Defines a minimal set of expression nodes: method calls, member access, constants, parameters
 * and lambdas. Each node passes its ExpressionType to the Expression base constructor and sets
 * read-only properties in an internal constructor. Argument and parameter arrays go through
 * Expression.BuildList, so the nodes hold them as lists. The nodes carry data only and contain no
 * evaluation logic.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace System.Linq.Expressions2
{
    #region Objects

    internal class MethodCallExpression : Expression
    {
        internal MethodCallExpression(object instance, MethodInfo method, Expression[] args)
            : base(ExpressionType.Call)
        {
            this.Object = instance;
            Method = method;
            Arguments = Expression.BuildList(args);
        }

        public MethodInfo Method { get; private set; }
        /// <summary>
        /// Typed as a plain object rather than an Expression, so the call target is stored directly
        /// rather than as a node.
        /// </summary>
        public object Object { get; private set; }
        public List<Expression> Arguments { get; private set; }
    }

    internal class MemberExpression : Expression
    {
        public MemberInfo Member { get; private set; }
        public Expression Expression { get; private set; }

        internal MemberExpression(MemberInfo member, Expression expression)
            : base(ExpressionType.MemberAccess)
        {
            Member = member;
            this.Expression = expression;
        }
    }

    internal class ConstantExpression : Expression
    {
        /// <summary>
        /// The type is passed separately from the value, so a null constant still records its type.
        /// </summary>
        internal ConstantExpression(object value, Type type)
            : base(ExpressionType.Constant)
        {
            Value = value;
            this.Type = type;
        }

        public Type Type { get; private set; }
        public object Value { get; private set; }
    }

    internal class ParameterExpression : Expression
    {
        internal ParameterExpression(Type type, string name)
            : base(ExpressionType.Parameter)
        {
            this.Type = type;
            Name = name;
        }

        public Type Type { get; private set; }
        public string Name { get; private set; }
    }

    internal class LambdaExpression : Expression
    {
        internal LambdaExpression(Expression body, ParameterExpression[] args)
            : base(ExpressionType.Lambda)
        {
            Parameters = Expression.BuildList(args);
            Body = body;
        }

        public Expression Body { get; private set; }
        public List<ParameterExpression> Parameters { get; private set; }
    }
    #endregion
}
