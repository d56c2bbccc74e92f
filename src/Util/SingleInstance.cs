/*
 * Decides whether this process is the first one by creating a named mutex with initial ownership,
 * and forwards command-line arguments from later launches to the first over a named pipe. A later
 * instance calls PassArgumentsToFirstInstance, which writes one argument per line. The first
 * instance calls ListenForArgumentsFromOtherInstances, which starts a thread-pool loop serving one
 * pipe connection at a time and raises ArgumentsReceived on another pool thread. Each of these two
 * methods throws when called on the wrong kind of instance, and Dispose releases the mutex only if
 * this process owns it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace Welberel.Util
{
    internal class SingleInstance : IDisposable
    {
        /// <summary>
        /// Every process must use these same names to find the shared mutex and pipe.
        /// </summary>
        public static readonly string UNIQUE_ID = "WelberelSingleInstanceMutex";
        public static readonly string PIPE_ID = "WelberelNamedPipe";

        private Mutex mutex;
        /// <summary>
        /// Set through the constructor's out parameter: true only when this process created the
        /// mutex.
        /// </summary>
        private bool ownsMutex;
        /// <summary>
        /// Raised on a thread-pool thread, so WPF handlers must marshal to the dispatcher before
        /// touching UI.
        /// </summary>
        public event EventHandler<ArgumentsReceivedEventArgs> ArgumentsReceived;

        public SingleInstance()
        {
            // With initiallyOwned true, createdNew tells whether this process made the mutex, so
            // while the first process keeps it open every later launch gets false.
            this.mutex = new Mutex(true, UNIQUE_ID, out this.ownsMutex);
        }
        public bool IsFirstInstance
        {
            get
            {
                return this.ownsMutex;
            }
        }

        public bool PassArgumentsToFirstInstance(string[] arguments)
        {
            if (this.IsFirstInstance)
                throw new InvalidOperationException("This is the first instance.");

            try
            {
                // The writer is disposed first, flushing the buffered lines and closing the pipe,
                // which ends the reading loop on the other side.
                using (var client = new NamedPipeClientStream(PIPE_ID))
                using (var writer = new StreamWriter(client))
                {
                    // Waits at most 200 ms for the server; a timeout throws and is caught below,
                    // giving false.
                    client.Connect(200);

                    foreach (string argument in arguments)
                    {
                        writer.WriteLine(argument);
                        Console.WriteLine("Passed argument '" + argument + "' to first instance.");
                    }
                }

                // True means the lines were written, not that the first instance has handled them.
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to send arguments to first instance: " + ex.Message);
            }

            return false;
        }

        public void ListenForArgumentsFromOtherInstances()
        {
            if (!this.IsFirstInstance)
                throw new InvalidOperationException("This is not the first instance.");

            ThreadPool.QueueUserWorkItem(new WaitCallback(ListenForArguments));
        }

        private void ListenForArguments(object state)
        {
            try
            {
                // Each call serves one client, then queues itself again from the finally block to
                // wait for the next launch on a fresh stack.
                using (var server = new NamedPipeServerStream(PIPE_ID))
                using (var reader = new StreamReader(server))
                {
                    server.WaitForConnection();

                    List<string> arguments = new List<string>();
                    // Reads until the client disconnects; empty lines and the null at end of
                    // stream are dropped, so sending "a", "", "b" delivers ["a", "b"].
                    while (server.IsConnected)
                    {
                        string argument = reader.ReadLine();
                        if (!(string.IsNullOrEmpty(argument)))
                            arguments.Add(argument);
                    }

                    // The event runs on its own work item, so a slow handler does not hold up the
                    // next listener.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(OnArgumentsReceived), arguments.ToArray());
                }

            } catch (IOException e) {
                // Whether the connection succeeded or failed, the finally block queues the next
                // listen.
                Console.WriteLine("Pipe broken while waiting to read arguments from other instances: " + e.Message);
            }
            finally
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(ListenForArguments));
            }
        }

        private void OnArgumentsReceived(object state)
        {
            string[] arguments = (string[])state;
            // With no handler attached, the received arguments are dropped.
            if (this.ArgumentsReceived != null)
                this.ArgumentsReceived(this, new ArgumentsReceivedEventArgs() { Args = arguments });
        }

        #region IDisposable Members

        private bool disposed;

        /// <summary>
        /// The disposed flag makes repeated calls no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // Only the instance that acquired the mutex releases it, and only from Dispose: the
                // finalizer thread does not own it. Every instance closes its handle.
                if (disposing && this.mutex != null)
                {
                    if (this.ownsMutex)
                        this.mutex.ReleaseMutex();
                    this.mutex.Close();
                    this.mutex = null;
                }

                this.disposed = true;
            }
        }

        ~SingleInstance()
        {
            // Passing false skips the mutex block and only marks the object disposed.
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        public class ArgumentsReceivedEventArgs : EventArgs
        {
            /// <summary>
            /// Arguments in the order the other instance sent them, without empty lines.
            /// </summary>
            public string[] Args { get; set; }
        }
    }
}
