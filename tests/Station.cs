/*
 * Plays the payment station for the tests. It owns a Terminal, handles each of its events by
 * adding one text line to a locked list, and answers confirmations with the Confirmation field and
 * choices with the last entry offered. Install sets parameters before BeginInstall. Tests read the
 * lines through Events, or poll with WaitFor and Until, because many events are raised on the
 * Terminal's own threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Solrotia.TorvozoTerminal;
using TorvoZo.ElectronicPayment;

namespace Tests
{
    /// <summary>
    /// Drives a Terminal as the payment station does and records what it raises, one line an event.
    /// </summary>
    public sealed class Station : IDisposable
    {
        public readonly Terminal Terminal = new Terminal();
        /// <summary>
        /// Written from the Terminal's event threads and read by the test thread, so every access
        /// locks the list.
        /// </summary>
        private readonly List<string> events_ = new List<string>();

        /// <summary>
        /// The answer to every Confirmation event; tests set it to NotConfirmed to refuse one.
        /// </summary>
        public ConfirmationResult Confirmation = ConfirmationResult.Confirmed;
        /// <summary>
        /// Passed as DeviceId into the configuration at Install; it stays null unless a test sets
        /// it.
        /// </summary>
        public string DeviceId;
        /// <summary>
        /// Collects the entries of every Choice event, appended in order and never cleared.
        /// </summary>
        public readonly List<string> Choices = new List<string>();

        public Station()
        {
            Terminal.Trace += (s, e) => add("Trace " + e.Level + " " + e.Message);
            Terminal.Action += (s, e) => add("Action " + e.ActionType + " " + e.Message);
            // The error number is cast to TorvozoErrorType, so lines read by name, as in "Error
            // ConfigError".
            Terminal.ErrorOccurred += (s, e) => add("Error " + (TorvozoErrorType)e.TorvozoErrorNumber + " " + e.TerminalErrorNumber + " " + e.Message);
            Terminal.ErrorCleared += (s, e) => add("Cleared " + (TorvozoErrorType)e.TorvozoErrorNumber + " " + e.TerminalErrorNumber);
            Terminal.TerminalReadyChanged += (s, e) => add("ReadyChanged");
            Terminal.CardInserted += (s, e) => add("CardInserted");
            Terminal.CardRemoved += (s, e) => add("CardRemoved");
            Terminal.CancelPressed += (s, e) => add("CancelPressed");
            Terminal.Confirmation += (s, e) =>
            {
                add("Confirmation " + e.Type + " " + e.Message);
                e.Result = Confirmation;
            };
            Terminal.Choice += (s, e) =>
            {
                add("Choice " + e.Message);
                Choices.AddRange(e.Entries);
                // Always confirms with the last entry; for Cheque, Savings and Credit, that picks
                // Credit.
                e.Result = new ChoiceResult(ConfirmationResult.Confirmed, e.Entries.Last());
            };
        }

        private void add(string line)
        {
            lock (events_)
                events_.Add(line);
        }

        /// <summary>
        /// Binding to port 0 makes the system pick a port, which is read and then released by
        /// stopping the listener.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public bool Install(string channel, params string[] keysAndValues)
        {
            // The values are read in key and value pairs; with an odd count, the last key has no
            // value and keysAndValues[i + 1] throws IndexOutOfRangeException.
            for (int i = 0; i < keysAndValues.Length; i += 2)
                Terminal.SetParameter(new Parameter(keysAndValues[i], keysAndValues[i + 1]));
            return Terminal.BeginInstall(new TerminalConfiguration { CommunicationChannel = channel, DeviceId = DeviceId });
        }

        /// <summary>
        /// The recorded lines that start with the prefix.
        /// </summary>
        public List<string> Events(string prefix)
        {
            lock (events_)
                return events_.Where(e => e.StartsWith(prefix, StringComparison.Ordinal)).ToList();
        }

        /// <summary>
        /// Waits until count lines start with the prefix; true when they came in time.
        /// </summary>
        public bool WaitFor(string prefix, int count = 1, int timeoutMs = 10000)
        {
            // Uses >= so that more lines than asked for still count as success.
            return Until(() => Events(prefix).Count >= count, timeoutMs);
        }

        /// <summary>
        /// Checks the condition every 20 ms and returns true as soon as it holds, or false once a
        /// check fails after the wall-clock deadline.
        /// </summary>
        public static bool Until(Func<bool> condition, int timeoutMs = 10000)
        {
            var deadline = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.Now > deadline)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        public void Dispose()
        {
            // Only the Terminal is disposed; any device a test started is its own to dispose.
            Terminal.Dispose();
        }
    }
}
