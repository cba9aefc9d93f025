// Stand-in for Chillitom's ToStringBuilder (not served by any package registry): a small
// replacement, written from DBUtility's calls, that prints the chosen members of an object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Chillitom
{
    /// <summary>
    /// Builds a string of the included members of a T, as "Name: value" on one line each, or
    /// separated by commas when not multi-line.
    /// </summary>
    public class ToStringBuilder<T>
    {
        private readonly List<KeyValuePair<string, Func<T, object>>> _members = new List<KeyValuePair<string, Func<T, object>>>();
        private bool _multiLine;

        public ToStringBuilder<T> Include<TMember>(Expression<Func<T, TMember>> pMember)
        {
            Expression body = pMember.Body is UnaryExpression unary ? unary.Operand : pMember.Body;
            string name = body is MemberExpression member ? member.Member.Name : body.ToString();
            Func<T, TMember> getter = pMember.Compile();
            _members.Add(new KeyValuePair<string, Func<T, object>>(name, o => getter(o)));
            return this;
        }

        public ToStringBuilder<T> MultiLine(bool pMultiLine)
        {
            _multiLine = pMultiLine;
            return this;
        }

        public ToStringBuilder<T> Compile()
        {
            return this;
        }

        public string Stringify(T pObject)
        {
            IEnumerable<string> parts = _members.Select(m => m.Key + ": " + (m.Value(pObject) ?? "null"));
            return typeof(T).Name + (_multiLine
                ? Environment.NewLine + string.Join(Environment.NewLine, parts)
                : " { " + string.Join(", ", parts) + " }");
        }
    }
}
