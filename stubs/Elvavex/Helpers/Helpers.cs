// Stand-in for the Elvavex CMS framework: reflection, string, log and query helpers.
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Elvavex.Helpers;

public static class ReflectionHelper
{
    private static readonly JsonSerializerOptions cloneJson = new() { IgnoreReadOnlyProperties = true };

    /// <summary>A deep copy of <paramref name="source"/> (through JSON, public read/write properties).</summary>
    public static TTarget Clone<TSource, TTarget>(TSource source)
    {
        if (source == null) return default!;
        var targetType = typeof(TTarget).IsAssignableFrom(source.GetType()) ? source.GetType() : typeof(TTarget);
        var json = JsonSerializer.Serialize(source, source.GetType(), cloneJson);
        return (TTarget)JsonSerializer.Deserialize(json, targetType, cloneJson)!;
    }

    public static T Clone<T>(T source) => Clone<T, T>(source);

    /// <summary>A type of a loaded assembly by full name, else by short name; null when none.</summary>
    public static Type? FindType(string name, bool ignoreCase)
    {
        if (string.IsNullOrEmpty(name)) return null;
        var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        Type? byName = null;
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray()!;
            }
            foreach (var type in types)
            {
                if (string.Equals(type.FullName, name, comparison)) return type;
                if (byName == null && string.Equals(type.Name, name, comparison)) byName = type;
            }
        }
        return byName;
    }

    /// <summary>
    /// Calls generic method <paramref name="methodName"/> of <paramref name="type"/> with
    /// <paramref name="typeArguments"/>; ref/out values come back in <paramref name="args"/>.
    /// </summary>
    public static object? InvokeGeneric(Type type, object? target, Type[] typeArguments, string methodName, ref object[] args)
    {
        var count = args?.Length ?? 0;
        var method = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
            .FirstOrDefault(m => m.Name == methodName && m.IsGenericMethodDefinition
                && m.GetGenericArguments().Length == typeArguments.Length && m.GetParameters().Length == count)
            ?? throw new MissingMethodException(type.FullName, methodName);
        try
        {
            return method.MakeGenericMethod(typeArguments).Invoke(target, args);
        }
        catch (TargetInvocationException ex) when (ex.InnerException != null)
        {
            ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            throw;
        }
    }

    /// <summary>Type, message and stack trace of the exception and, when asked, of its inner exceptions.</summary>
    public static string GetFullStackTrace(Exception exception, bool withInnerExceptions)
    {
        var text = new StringBuilder();
        for (var ex = exception; ex != null; ex = withInnerExceptions ? ex.InnerException : null)
        {
            if (text.Length > 0) text.AppendLine("--- inner exception ---");
            text.AppendLine($"{ex.GetType().FullName}: {ex.Message}");
            if (ex.StackTrace != null) text.AppendLine(ex.StackTrace);
        }
        return text.ToString();
    }
}

public static class StringHelper
{
    /// <summary>A CSS class name: letters without diacritics, digits, '-' and '_'; other characters become '-'.</summary>
    public static string FormatAsClassname(this string text)
    {
        if (string.IsNullOrEmpty(text)) return text ?? "";
        var result = new StringBuilder();
        foreach (var c in removeDiacritics(text))
        {
            if (char.IsAsciiLetterOrDigit(c) || c == '_' || c == '-') result.Append(c);
            else if (result.Length > 0 && result[^1] != '-') result.Append('-');
        }
        return result.ToString().Trim('-');
    }

    /// <summary>Whether the text is null or empty (or, with <paramref name="whitespace"/>, only white space).</summary>
    public static bool IsNullOrEmpty(this string text, bool whitespace = false)
        => whitespace ? string.IsNullOrWhiteSpace(text) : string.IsNullOrEmpty(text);

    /// <summary>The text, or <paramref name="defaultValue"/> when it is null or empty (or white space).</summary>
    public static string IsNullOrEmpty(this string text, string defaultValue, bool whitespace = false)
        => text.IsNullOrEmpty(whitespace) ? defaultValue : text;

    public static string FormatWith(this string format, params object[] args)
        => string.Format(CultureInfo.CurrentCulture, format, args);

    /// <summary>The text of an HTML fragment: tags removed, entities decoded.</summary>
    public static string RemoveHtml(string html)
    {
        if (string.IsNullOrEmpty(html)) return html;
        var text = Regex.Replace(html, @"<(script|style)[^>]*>.*?</\1\s*>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        text = Regex.Replace(text, "<[^>]*>", "");
        return WebUtility.HtmlDecode(text).Trim();
    }

    /// <summary>
    /// The (dotted) property path as an expression for OrderBy: "Title" gives <c>it =&gt; (object)it.Title</c>.
    /// </summary>
    public static Expression<Func<T, object>> ToMemberOf<T>(this string propertyPath)
    {
        var parameter = Expression.Parameter(typeof(T), "it");
        Expression body = parameter;
        foreach (var name in propertyPath.Split('.'))
            body = Expression.PropertyOrField(body, name);
        return Expression.Lambda<Func<T, object>>(Expression.Convert(body, typeof(object)), parameter);
    }

    /// <summary>A URL key: lower case letters without diacritics and digits joined by '-'.</summary>
    internal static string ToUrlKey(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return "";
        var result = new StringBuilder();
        foreach (var c in removeDiacritics(text).ToLowerInvariant())
        {
            if (char.IsAsciiLetterOrDigit(c)) result.Append(c);
            else if (result.Length > 0 && result[^1] != '-') result.Append('-');
        }
        return result.ToString().Trim('-');
    }

    private static string removeDiacritics(string text)
    {
        var result = new StringBuilder(text.Length);
        foreach (var c in text.Normalize(NormalizationForm.FormD))
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark) result.Append(c);
        return result.ToString().Normalize(NormalizationForm.FormC);
    }
}

public static class LogHelper
{
    /// <summary>Logs the exception (and a message) under category <typeparamref name="T"/>.</summary>
    public static void LogException<T>(this Exception exception, string? message = null)
    {
        var logger = Environment.Services?.GetService<ILoggerFactory>()?.CreateLogger(typeof(T));
        if (logger != null)
            logger.LogError(exception, "{Message}", message ?? exception.Message);
        else
            Console.Error.WriteLine($"{typeof(T).FullName}: {message ?? exception.Message}{System.Environment.NewLine}{exception}");
    }
}

public static class DebugHelper
{
    /// <summary>Measures the time until the result is disposed and logs it at Debug level.</summary>
    public static IDisposable Step(string name) => new DebugStep(name);

    /// <summary>Logs <paramref name="message"/> at Debug level under the source's type.</summary>
    public static void Debug(object source, string message)
    {
        var logger = Environment.Services?.GetService<ILoggerFactory>()?.CreateLogger(source?.GetType() ?? typeof(DebugHelper));
        if (logger != null) logger.LogDebug("{Message}", message);
        else System.Diagnostics.Debug.WriteLine($"{source?.GetType().Name}: {message}");
    }

    private sealed class DebugStep(string name) : IDisposable
    {
        private readonly Stopwatch watch = Stopwatch.StartNew();

        public void Dispose()
        {
            watch.Stop();
            Debug(this, $"{name}: {watch.Elapsed.TotalMilliseconds:0.0} ms");
        }
    }
}

public static class EfCoreHelper
{
    private static readonly MethodInfo like = typeof(DbFunctionsExtensions)
        .GetMethod(nameof(DbFunctionsExtensions.Like), [typeof(DbFunctions), typeof(string), typeof(string)])!;
    private static readonly MethodInfo toLower = typeof(string).GetMethod(nameof(string.ToLower), Type.EmptyTypes)!;

    /// <summary>
    /// <c>it =&gt; EF.Functions.Like(selector(it), pattern)</c>; with an ignore-case comparison both
    /// sides are lower-cased. The pattern is passed to the database as a parameter.
    /// </summary>
    public static Expression<Func<T, bool>> EFLikeExpression<T>(Expression<Func<T, string>> selector, string pattern, StringComparison comparison)
    {
        var ignoreCase = comparison is StringComparison.OrdinalIgnoreCase or StringComparison.CurrentCultureIgnoreCase or StringComparison.InvariantCultureIgnoreCase;
        var holder = new PatternHolder { Pattern = ignoreCase ? pattern?.ToLowerInvariant() : pattern };
        Expression value = selector.Body;
        if (ignoreCase) value = Expression.Call(value, toLower);
        var body = Expression.Call(like, Expression.Constant(EF.Functions), value,
            Expression.Property(Expression.Constant(holder), nameof(PatternHolder.Pattern)));
        return Expression.Lambda<Func<T, bool>>(body, selector.Parameters);
    }

    /// <summary>Joins two predicates with AND over one parameter.</summary>
    public static Expression<Func<T, bool>> AddBooleanExpression<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right, ExpressionBooleanOperation operation)
    {
        if (left == null) return right;
        if (right == null) return left;
        var rightBody = new ParameterReplacer(right.Parameters[0], left.Parameters[0]).Visit(right.Body);
        var body = Expression.AndAlso(left.Body, rightBody);
        return Expression.Lambda<Func<T, bool>>(body, left.Parameters);
    }

    private sealed class PatternHolder
    {
        public string? Pattern { get; set; }
    }

    private sealed class ParameterReplacer(ParameterExpression from, ParameterExpression to) : ExpressionVisitor
    {
        protected override Expression VisitParameter(ParameterExpression node) => node == from ? to : base.VisitParameter(node);
    }
}

public enum ExpressionBooleanOperation
{
    And
}

public static class ModelHelper
{
    /// <summary>
    /// Sorts <paramref name="query"/> by the order items (objects with "Property" and "Ascending")
    /// whose property exists on <paramref name="contentType"/>; the first is OrderBy, the rest
    /// ThenBy. Without any usable item, <paramref name="fallback"/> (or nothing) orders the query.
    /// </summary>
    public static IQueryable<T> SetOrderModifier<T>(Type contentType, IQueryable<T> query, IEnumerable orders, Func<IQueryable<T>, IQueryable<T>>? fallback)
    {
        IOrderedQueryable<T>? ordered = null;
        foreach (var order in orders ?? Array.Empty<object>())
        {
            if (order == null) continue;
            var name = order.GetType().GetProperty("Property")?.GetValue(order) as string;
            var ascending = order.GetType().GetProperty("Ascending")?.GetValue(order) as bool? ?? true;
            var property = string.IsNullOrEmpty(name) ? null : contentType.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (property == null) continue;

            var parameter = Expression.Parameter(typeof(T), "it");
            Expression target = contentType == typeof(T) ? parameter : Expression.Convert(parameter, contentType);
            var key = Expression.Lambda(Expression.Property(target, property), parameter);
            var method = ordered == null
                ? (ascending ? nameof(Queryable.OrderBy) : nameof(Queryable.OrderByDescending))
                : (ascending ? nameof(Queryable.ThenBy) : nameof(Queryable.ThenByDescending));
            var call = typeof(Queryable).GetMethods()
                .First(m => m.Name == method && m.GetParameters().Length == 2)
                .MakeGenericMethod(typeof(T), property.PropertyType);
            ordered = (IOrderedQueryable<T>)call.Invoke(null, [ordered ?? query, key])!;
        }
        return ordered ?? fallback?.Invoke(query) ?? query;
    }
}
