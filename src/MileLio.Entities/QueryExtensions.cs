/*
 * Adds to IQueryable a typed Include that turns a lambda into the dotted path string taken by the
 * string Include, and a filter that keeps one company's Documento rows that are not marked
 * Borrado.
 */
using System;
using System.Collections.Generic;
using System.Data.Objects;
using System.Linq;
using System.Linq.Expressions;

namespace MileLio.Entities
{
    public static class QueryExtensions
    {
        public static IQueryable<T> Include<T, TProp>(this IQueryable<T> query, Expression<Func<T, TProp>> path)
        {
            return query.Include(PathOf(path.Body));
        }
        public static IQueryable<T> FilterEmpresaAndBorrados<T>(this IQueryable<T> query, Empresa empresa)
            where T : Documento
        {
            return query.Where(x => x.IDEmpresa == empresa.IDEmpresa && !x.Borrado);
        }
        /// <summary>
        /// Walks from the lambda body to its parameter, putting each member name in front and
        /// passing through calls (by instance or first argument) and conversions: x =&gt;
        /// x.Lineas.First().SKUEmpresa gives "Lineas.SKUEmpresa", x =&gt; x gives an empty path,
        /// and anything else, such as a constant, throws ArgumentException.
        /// </summary>
        internal static string PathOf(Expression ex)
        {
            var names = new List<string>();
            while (!(ex is ParameterExpression))
            {
                if (ex is MemberExpression m)
                {
                    names.Insert(0, m.Member.Name);
                    ex = m.Expression;
                }
                else if (ex is MethodCallExpression c)
                    ex = c.Object ?? c.Arguments[0];
                else if (ex is UnaryExpression u)
                    ex = u.Operand;
                else
                    throw new ArgumentException(ex.ToString());
            }
            return string.Join(".", names);
        }
    }
}
