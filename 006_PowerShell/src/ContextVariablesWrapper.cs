using PowerShellRunner;

namespace PowerShell
{
    class ContextVariablesWrapper : PowerShellRunner.IContextVariables
    {
        unsafe IContextVariables* variables;

        /// <summary>
        /// Keeps the raw pointer; the native store must outlive this wrapper.
        /// </summary>
        public unsafe ContextVariablesWrapper(IContextVariables* variables)
        {
            this.variables = variables;
        }

        /// <summary>
        /// Asks the native store for the length first, then for the value; "" when it is missing.
        /// </summary>
        public unsafe string Get(string var)
        {
            fixed (char* name = var)
            {
                int length = variables->lpVtbl->Get(variables, name, null, 0);
                if (length <= 0)
                {
                    return "";
                }
                char[] value = new char[length];
                fixed (char* buf = value)
                {
                    length = variables->lpVtbl->Get(variables, name, buf, length);
                }
                return new string(value, 0, length);
            }
        }

        public unsafe void Put(string var, string val)
        {
            fixed (char* name = var, value = val)
            {
                variables->lpVtbl->Put(variables, name, value);
            }
        }
    }
}
