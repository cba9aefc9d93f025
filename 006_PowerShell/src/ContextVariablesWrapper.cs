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
    }
}
