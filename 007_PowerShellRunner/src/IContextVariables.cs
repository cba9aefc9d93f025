/*
 * Contract for the name-to-string store that ContextVariables reads from and writes to.
 */
using System;

namespace PowerShellRunner
{
    public interface IContextVariables
    {
        string Get(string var);
        void Put(string var, String val);
    }
}
