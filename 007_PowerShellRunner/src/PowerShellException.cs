/*
 * Message-only exception type that Runner raises for script failures and timeouts.
 */
using System;

namespace PowerShellRunner
{
    [Serializable]
    public class PowerShellException : Exception
    {
        public PowerShellException(string message) : base(message)
        {

        }
    }
}
