/*
 * Connects typed form classes to an AR System server. Each ARLoginContext logs its own Server in
 * when built and is stored per user key in a shared pool. LinqHelper turns Where chains over an
 * empty ARSet root into a qualification string. ARProxy sends that string with the class name as
 * the form name and copies each returned field onto the property of the same name.
 */
using BMC.ARSystem;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using static System.Linq.Expressions.ExpressionType;

namespace Valravia.PELNELIX.NRemedy
{
    public abstract class ARBaseForm
    {
    }

    public interface IARServer
    {
        Server BMCServer { get; }
    }

    public class ARServer : IARServer
    {
        public Server BMCServer { get; } = new();
    }

    public class ARLoginContext
    {
        public ARLoginContext(string server, string user, string password)
        {
            // Property initializers run before the constructor body, so ServerInstance already
            // holds a fresh ARServer here, and each context owns a separate Server.
            ServerInstance.BMCServer.Login(server, user, password);
        }

        public IARServer ServerInstance { get; } = new ARServer();
    }

    public class ARLoginContextPool : ConcurrentDictionary<string, ARLoginContext>
    {
        public static readonly ARLoginContextPool Instance = new();

        public ARLoginContext GetLoginContext(string userIdentify)
        {
            // An unknown key throws KeyNotFoundException, as the dictionary indexer does.
            return this[userIdentify];
        }
    }

    public class ARProxy<T>(ARLoginContext arLogin) where T : ARBaseForm
    {
        public List<T> GetEntryList(string qualification)
        {
            List<T> forms = new();
            foreach (Dictionary<string, object> entry in arLogin.ServerInstance.BMCServer.GetListEntryWithFields(typeof(T).Name, qualification))
            {
                T form = Activator.CreateInstance<T>();
                foreach (KeyValuePair<string, object> field in entry)
                {
                    if (field.Value != DBNull.Value)
                    {
                        // Fields with no matching property are skipped, and DBNull fields leave
                        // the property at its default.
                        typeof(T).GetProperty(field.Key)?.SetValue(form, field.Value);
                    }
                }
                forms.Add(form);
            }
            return forms;
        }
    }
}

namespace Valravia.PELNELIX.NRemedy.Linq
{
    public class ARSet<T> : EnumerableQuery<T> where T : ARBaseForm
    {
        /// <summary>
        /// The set holds no items; only its Expression is used, as the root that Translate renders
        /// as an empty string.
        /// </summary>
        public ARSet() : base([])
        {
        }
    }

    public class TranslateResult
    {
        public string Qualification;
    }

    public static class LinqHelper
    {
        public static TranslateResult GetTranslateResult(IQueryable entry, ARLoginContext arLogin)
        {
            return new TranslateResult { Qualification = Translate(entry.Expression) };
        }

        public static string GetQualification(IQueryable entry, ARLoginContext arLogin)
        {
            return GetTranslateResult(entry, arLogin).Qualification;
        }

        public static List<T> GetResult<T>(IQueryable entry, ARLoginContext arLogin) where T : ARBaseForm
        {
            return new ARProxy<T>(arLogin).GetEntryList(GetQualification(entry, arLogin));
        }

        private static string Translate(Expression node)
        {
            if (node is MethodCallExpression call)
            {
                // Only Where is accepted; OrderBy or any other operator throws
                // NotSupportedException carrying the method name.
                if (call.Method.Name != "Where")
                {
                    throw new NotSupportedException(call.Method.Name);
                }
                string source = Translate(call.Arguments[0]);
                // Queryable.Where wraps the lambda in a Quote node, so it is unwrapped to reach
                // the body.
                string condition = Translate(((LambdaExpression)((UnaryExpression)call.Arguments[1]).Operand).Body);
                // Chained Where calls are joined with AND, so Where(a).Where(b) gives a's text, "
                // AND ", then b's.
                return source == "" ? condition : source + " AND " + condition;
            }
            if (node is BinaryExpression binary)
            {
                // Every binary node is parenthesised, so p.Priority >= 2 && p.Priority == 0 gives
                // (('Priority' >= 2) AND ('Priority' = 0)); other operators throw.
                return "(" + Translate(binary.Left) + " " + binary.NodeType switch
                {
                    AndAlso => "AND", OrElse => "OR", Equal => "=", NotEqual => "!=", LessThan => "<", LessThanOrEqual => "<=",
                    GreaterThan => ">", GreaterThanOrEqual => ">=", _ => throw new NotSupportedException(binary.NodeType.ToString())
                } + " " + Translate(binary.Right) + ")";
            }
            if (node is MemberExpression { Expression: ParameterExpression } member)
            {
                return "'" + member.Member.Name + "'";
            }
            if (node is ConstantExpression { Value: IQueryable })
            {
                return "";
            }
            // Anything else, such as a captured local, is evaluated now, so a min of 2 becomes 2.
            // Strings get double quotes, and other values use the invariant culture, so 2.5 stays
            // 2.5.
            object value = Expression.Lambda(node).Compile().DynamicInvoke();
            return value is string ? $"\"{value}\"" : FormattableString.Invariant($"{value}");
        }
    }
}
