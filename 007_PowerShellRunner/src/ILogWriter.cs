/*
 * Sink with one method per level, used by Runner for PowerShell stream records and caught
 * exception messages.
 */
using System;

namespace PowerShellRunner
{
    public interface ILogWriter
    {
        void Debug(String msg);
        void Error(String msg);
        void Info(String msg);
        void Verbose(String msg);
        void Warning(String msg);
        void Exception(String msg);
    }
}
