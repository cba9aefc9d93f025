/*
 * Runs PowerShell scripts on a shared runspace pool with a time limit and sends the script's
 * debug, error, verbose and warning records to a logger. RunScript builds a pipeline that binds
 * the first piped object, a ContextVariables wrapper, to $EFT_CONTEXT, runs the script, then
 * removes that variable. Invoke starts DoInvoke on a worker task and races it against a delay.
 * Failures leave RunScript as PowerShellException, with inner exception messages logged first.
 * Close releases the pool opened in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Threading;
using System.Threading.Tasks;

namespace PowerShellRunner
{
    public class Runner
    {
        /// <summary>
        /// The pool holds from 1 up to twice the processor count runspaces, e.g. 16 on an 8-core
        /// machine, and every RunScript call shares it.
        /// </summary>
        private readonly RunspacePool pool = RunspaceFactory.CreateRunspacePool(1, Environment.ProcessorCount * 2);
        public Runner() 
        {
            // Opened once here so later RunScript calls can take runspaces from it straight away.
            pool.Open();
        }

        public void Close()
        {
            pool.Close();
        }

        private async Task DoInvoke(PowerShell psInstance, IContextVariables contextVariables, ILogWriter logger)
        {
            try
            {
                var context = new ContextVariables(contextVariables);
                var input = new List<ContextVariables>();
                input.Add(context);
                // psInstance.Invoke blocks, so it runs on a separate task; the single-item list
                // becomes the pipeline input that the first script reads.
                await Task.Factory.StartNew(() =>
                {
                    psInstance.Invoke(input);
                });
            }
            catch (PowerShellException)
            {
                throw;
            }
            catch (AggregateException ex)
            {
                ex.Handle((innerException) =>
                {
                    logger.Exception(innerException.Message);
                    return true;
                });

                // Every inner exception is logged and marked handled, then one PowerShellException
                // replaces them.
                throw new PowerShellException("There were one or more exceptions. Stopping.");
            }
            catch (Exception ex)
            {
                // Other failures are rewrapped with the same message, so callers only need to
                // catch PowerShellException.
                throw new PowerShellException(ex.Message);
            }
        }
        private void SetupStreams(PowerShell psInstance, ILogWriter logger)
        {
            // Each handler takes the record just added at args.Index from the sending collection
            // and passes its text to the matching logger method while the script runs.
            psInstance.Streams.Debug.DataAdded += delegate(object sender, DataAddedEventArgs args)
            {
                var records = (PSDataCollection<DebugRecord>)sender;
                var record = records[args.Index];
                var msg = record.Message;
                logger.Debug(msg);
            };

            psInstance.Streams.Error.DataAdded += delegate(object sender, DataAddedEventArgs args)
            {
                var records = (PSDataCollection<ErrorRecord>)sender;
                var record = records[args.Index];

                // Error records are logged through ToString instead of a Message property.
                var msg = record.ToString();
                logger.Error(msg);
            };
            psInstance.Streams.Verbose.DataAdded += delegate(object sender, DataAddedEventArgs args)
            {
                var records = (PSDataCollection<VerboseRecord>)sender;
                var record = records[args.Index];

                var msg = record.Message;
                logger.Verbose(msg);
            };
            psInstance.Streams.Warning.DataAdded += delegate(object sender, DataAddedEventArgs args)
            {
                var records = (PSDataCollection<WarningRecord>)sender;
                var record = records[args.Index];

                var msg = record.Message;
                logger.Warning(msg);

            };
        }

        private void Invoke(PowerShell psInstance, IContextVariables input, ILogWriter logger, TimeSpan timeout)
        {
            // DoInvoke starts at once; the returned task is then raced against the timeout delay.
            Task t = DoInvoke(psInstance, input, logger);

            var cts = new CancellationTokenSource();
            Task<Task> task = Task.WhenAny(new[] {
                t,
                Task.Delay(timeout, cts.Token)
            });
            // Reading Result blocks the caller until either the script task or the delay finishes
            // first.
            Task result = task.Result;
            if (result == t) //awaited task completed
            {
                // The delay is cancelled, and Wait rethrows any DoInvoke failure wrapped in
                // AggregateException, which RunScript unpacks.
                cts.Cancel(); //cancel the timeout task
                t.Wait();
                return;
            }

            // On timeout the pipeline is stopped before the error is raised.
            psInstance.Stop();
            throw new PowerShellException("timeout");
        }

        public void RunScript(string script, IContextVariables input, TimeSpan timeout, ILogWriter logger)
        {
            try
            {

                // The instance is disposed after each run, while the shared pool stays open.
                using(PowerShell PowerShellInstance = PowerShell.Create())
                {

                    PowerShellInstance.RunspacePool = pool;
                    // Added ahead of the script, this line stores the ContextVariables object as
                    // $EFT_CONTEXT; the final line removes it afterwards.
                    PowerShellInstance.AddScript("$EFT_CONTEXT = $Input | Select -First 1");
                    PowerShellInstance.AddScript(script);
                    PowerShellInstance.AddScript("Remove-Variable EFT_CONTEXT");

                    // Handlers are attached before Invoke so records from the start of the run are
                    // not missed.
                    SetupStreams(PowerShellInstance, logger);

                    Invoke(PowerShellInstance, input, logger, timeout);
                }
            }
            catch (PowerShellException)
            {
                throw;
            }
            catch (AggregateException ex)
            {
                // This generic error is used unless an inner exception is a PowerShellException,
                // in which case the last one found is rethrown; other inner exceptions are only
                // logged.
                Exception me = new PowerShellException("There were one or more exceptions");
                foreach (Exception exception in ex.InnerExceptions)
                {
                    if (exception.GetType() == typeof(PowerShellException))
                    {
                        me = exception; 
                    }
                    else
                    {
                        logger.Exception(exception.Message);
                    }
                }
                throw me;
            }
            catch (Exception ex)
            {
                throw new PowerShellException(ex.Message);
            }
        }
    }
}
