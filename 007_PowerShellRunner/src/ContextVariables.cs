/*
 * Wraps an IContextVariables store so a running script can read and write named string values
 * through it, treating an empty read as a missing name.
 */
using System.Collections.Generic;

namespace PowerShellRunner
{
    class ContextVariables
    {
        private readonly IContextVariables context;

        public ContextVariables(IContextVariables vars)
        {
            context = vars;
        }

        public string GetVariable(string name)
        {
            string s = context.Get(name);
            // An empty string from the store counts as unset, so the caller gets
            // KeyNotFoundException rather than an empty value.
            if (s.Length == 0)
            {
                throw new KeyNotFoundException("context variable '" + name + "' not found");
            }
            return s;
        }

        public void SetVariable(string name, string value)
        {
            context.Put(name, value);
        }
    }
}
