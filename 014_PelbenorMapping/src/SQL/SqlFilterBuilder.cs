/*
 * Turns a LINQ predicate over T into SQL WHERE text. GenerateSelectQuery passes the lambda body to
 * ProcessExpression, which dispatches on node kind and recurses through binary, member, constant,
 * call and unary nodes, all appending to one StringBuilder. Members on the left of a comparison
 * become column names through the mapping list, while members on the right, non-constant method
 * arguments and indexer calls are compiled and run for their current values. Values are rendered
 * through GetSQLFriendlyValue, and an unsupported node, operator or method throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Pelbenor.Mapping.Data;

namespace Pelbenor.Mapping.SQL
{
    public class SqlFilterBuilder<T>
    {

        /// <summary>
        /// Property-to-column mappings; when null, every property name is used unchanged as the
        /// column name.
        /// </summary>
        private List<TableMapping<T>> _mappingList;

        public SqlFilterBuilder(List<TableMapping<T>> mapping)
        {
            this._mappingList = mapping;
        }

        /// <summary>
        /// A null filter yields an empty string, so no WHERE is produced; otherwise, e.g. x =&gt;
        /// x.Name == null &amp;&amp; x.Code != null with no mappings gives " WHERE ((Name IS NULL)
        /// AND (Code IS NOT NULL))".
        /// </summary>
        public string GenerateSelectQuery(Expression<Func<T, bool>> filter)
        {
            if (filter == null) return string.Empty;
            var whereClause = new StringBuilder();
            whereClause.Append(" WHERE ");
            ProcessExpression(filter.Body, whereClause);
            return whereClause.ToString();
        }

        /// <summary>
        /// If several entries share a property name, the first one in the list wins.
        /// </summary>
        private string GetColumnName(string propertyName)
        {
            if (_mappingList == null)
                return propertyName;

            // Search for the property name in mapping, ignoring case sensitivity.
            var mapping = _mappingList.FirstOrDefault(m => m.PropertyName.Equals(propertyName, StringComparison.OrdinalIgnoreCase));

            // Return the corresponding column name or the original property name if not found.
            return mapping?.ColumnName ?? propertyName;
        }


        /// <summary>
        /// Wraps the member access in a parameterless lambda, then compiles and runs it on every
        /// call, so the member must be reachable without the predicate's parameter, as with a
        /// captured local or field.
        /// </summary>
        private object GetValue(MemberExpression memberExpression)
        {
            var lambda = Expression.Lambda(memberExpression);
            var compiled = lambda.Compile();
            var result = compiled.DynamicInvoke();
            return result;
        }

        private void ProcessExpression(Expression expression, StringBuilder whereClause, bool isRightSide = false)
        {
            switch (expression)
            {
                case BinaryExpression binaryExpression:
                    ProcessBinaryExpression(binaryExpression, whereClause);
                    break;
                case MemberExpression memberExpression:
                    // Only the final member name is looked up, so x.Owner.Name maps the same as
                    // x.Name.
                    if (!isRightSide)
                    {
                        whereClause.Append(GetColumnName(memberExpression.Member.Name));
                    }
                    else
                    {
                        var value = GetValue(memberExpression);
                        AppendValue(value, memberExpression.Type, whereClause);
                    }
                    break;
                case ConstantExpression constantExpression:
                    AppendConstantValue(constantExpression.Value, whereClause);
                    break;
                case MethodCallExpression methodCallExpression:
                    // A call node's own type is Call, so this flag is false here; a negated call
                    // arrives as a Not node and goes through ProcessUnaryExpression instead.
                    var isNegated = methodCallExpression.NodeType == ExpressionType.Not;
                    ProcessMethodCallExpression(methodCallExpression, whereClause, isNegated);
                    break;
                // Not around a call, and Convert around a call, go to ProcessUnaryExpression; any
                // other unary node throws there.
                case UnaryExpression unaryExpression:
                    // Conversions added around nullable and enum members or values are looked through.
                    if (unaryExpression.NodeType == ExpressionType.Convert && !(unaryExpression.Operand is MethodCallExpression))
                        ProcessExpression(unaryExpression.Operand, whereClause, isRightSide);
                    else
                        ProcessUnaryExpression(unaryExpression, whereClause);
                    break;
                default:
                    throw new NotSupportedException($"Expression type '{expression.GetType().Name}' is not supported.");
            }
        }

        private void ProcessUnaryExpression(UnaryExpression unaryExpression, StringBuilder whereClause)
        {
            if (unaryExpression.Operand is MethodCallExpression methodCallExpression)
            {
                // Handle the unary expression with the method call expression
                var isNegated = unaryExpression.NodeType == ExpressionType.Not;
                ProcessMethodCallExpression(methodCallExpression, whereClause, isNegated);
            }
            else
            {
                throw new NotSupportedException($"Unary expression '{unaryExpression.NodeType}' is not supported.");
            }
        }

        /// <summary>
        /// Renders with the member's declared type, while AppendConstantValue uses the runtime type
        /// and falls back to object for null.
        /// </summary>
        private void AppendValue(object value, Type valueType, StringBuilder whereClause)
        {
            whereClause.Append(value.GetSQLFriendlyValue(valueType));
        }

        private void AppendConstantValue(object value, StringBuilder whereClause)
        {
            whereClause.Append(value.GetSQLFriendlyValue(value?.GetType() ?? typeof(object)));
        }

        private void ProcessBinaryExpression(BinaryExpression expression, StringBuilder whereClause)
        {
            // Every binary node is wrapped in parentheses, which keeps the AND/OR grouping of the
            // C# expression in the SQL.
            whereClause.Append("(");
            ProcessExpression(expression.Left, whereClause);
            // Only a literal null constant on the right of == or != becomes IS NULL or IS NOT
            // NULL; null on the left, or null held in a variable, goes through the normal operator
            // path.
            if (expression.Right is ConstantExpression rightConstant && rightConstant.Value == null
                && (expression.NodeType == ExpressionType.Equal || expression.NodeType == ExpressionType.NotEqual))
            {
                whereClause.Append(expression.NodeType == ExpressionType.Equal ? " IS NULL" : " IS NOT NULL");
                whereClause.Append(")");
                return;
            }
            whereClause.Append(GetSqlOperator(expression.NodeType));
            // The right side of a comparison is flagged, so member accesses there are evaluated to values.
            var isLogical = expression.NodeType == ExpressionType.AndAlso || expression.NodeType == ExpressionType.OrElse;
            // For AND and OR, the right operand is itself a predicate, so its members must still
            // be written as column names.
            ProcessExpression(expression.Right, whereClause, !isLogical);
            whereClause.Append(")");
        }

        private void ProcessMethodCallExpression(MethodCallExpression methodCall, StringBuilder whereClause, bool isNegated)
        {
            // Contains on a string member becomes LIKE '%value%'. A non-constant argument is
            // evaluated to its current value.
            if (methodCall.Method.Name == "Contains" && methodCall.Object is MemberExpression memberExpression)
            {
                // Single quotes in the argument are doubled, e.g. x.Name.Contains("O'Brien") gives
                // Name LIKE '%O''Brien%'; a null argument gives '%%'.
                ProcessExpression(memberExpression, whereClause);
                whereClause.Append(isNegated ? " NOT LIKE " : " LIKE ");
                var argumentValue = methodCall.Arguments[0] is ConstantExpression constantExpression ? constantExpression.Value : Expression.Lambda(methodCall.Arguments[0]).Compile().DynamicInvoke();
                whereClause.Append($"'%{argumentValue?.ToString().Replace("'", "''")}%'");
            }
            else if (methodCall.Method.Name == "StartsWith" && methodCall.Object is MemberExpression)
            {
                // Builds a prefix pattern, so StartsWith("Ab") gives LIKE 'Ab%'.
                ProcessExpression(methodCall.Object, whereClause);
                whereClause.Append(isNegated ? " NOT LIKE " : " LIKE ");
                var argumentValue = methodCall.Arguments[0] is ConstantExpression constantExpression ? constantExpression.Value : Expression.Lambda(methodCall.Arguments[0]).Compile().DynamicInvoke();
                whereClause.Append($"'{argumentValue?.ToString().Replace("'", "''")}%'");
            }
            else if (methodCall.Method.Name == "IsNullOrWhiteSpace" || methodCall.Method.Name == "IsNullOrEmpty")
            {
                // The argument is read dynamically as a member access, so it must be one, e.g.
                // string.IsNullOrEmpty(x.Note) gives (LTrim(RTrim(IsNull(Note, ''))) = ''); both
                // methods produce the same trimmed test, and negation turns = into <>.
                dynamic operand = methodCall.Arguments[0];
                var operatorSymbol = isNegated ? "<>" : "=";
                whereClause.Append(string.Format("(LTrim(RTrim(IsNull({0}, ''))) {1} '')", GetColumnName(operand.Member.Name), operatorSymbol));
            }
            else if (methodCall.Method.Name == "get_Item")
            {
                // Handle property dictionary access (e.g., myobj.Props["A"])
                var result = Expression.Lambda(methodCall).Compile().DynamicInvoke();
                // The indexer result is written as a value.
                AppendConstantValue(result, whereClause);
            }
            else
            {
                // Any other method, such as EndsWith or Equals, is rejected here.
                throw new NotSupportedException($"Method '{methodCall.Method.Name}' is not supported.");
            }
        }

        /// <summary>
        /// Maps only comparisons and short-circuit logic; arithmetic nodes and the
        /// non-short-circuit And and Or (&amp; and |) throw.
        /// </summary>
        private string GetSqlOperator(ExpressionType expressionType)
        {
            switch (expressionType)
            {
                case ExpressionType.Equal:
                    return " = ";
                case ExpressionType.NotEqual:
                    return " <> ";
                case ExpressionType.GreaterThan:
                    return " > ";
                case ExpressionType.GreaterThanOrEqual:
                    return " >= ";
                case ExpressionType.LessThan:
                    return " < ";
                case ExpressionType.LessThanOrEqual:
                    return " <= ";
                case ExpressionType.AndAlso:
                    return " AND ";
                case ExpressionType.OrElse:
                    return " OR ";
                default:
                    throw new NotSupportedException($"Operation '{expressionType}' is not supported.");
            }
        }
    }
}
