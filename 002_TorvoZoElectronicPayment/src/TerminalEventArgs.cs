namespace TorvoZo.ElectronicPayment
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Represents the data of a trace event: a line for the station's log.
    /// </summary>
    public class TraceEventArgs : EventArgs
    {
        private TraceLevel level;
        private string message;

        public TraceLevel Level
        {
            get
            {
                return level;
            }
        }

        public string Message
        {
            get
            {
                return message ?? string.Empty;
            }
        }

        public TraceEventArgs(TraceLevel level, string message)
        {
            this.level = level;
            this.message = message;
        }
    }

    /// <summary>
    /// Represents the data of an error event: the station's error number and the terminal's own.
    /// </summary>
    public class ErrorOccurredEventArgs : EventArgs
    {
        private string message;
        private int torvozoErrorNumber;
        private int terminalErrorNumber;

        public string Message
        {
            get
            {
                return message ?? string.Empty;
            }
        }

        /// <summary>
        /// Gets the error number, one of <see cref="TorvozoErrorType"/>.
        /// </summary>
        public int TorvozoErrorNumber
        {
            get
            {
                return torvozoErrorNumber;
            }
        }

        public int TerminalErrorNumber
        {
            get
            {
                return terminalErrorNumber;
            }
        }

        public ErrorOccurredEventArgs(string message, int torvozoErrorNumber, int terminalErrorNumber)
        {
            this.message = message;
            this.torvozoErrorNumber = torvozoErrorNumber;
            this.terminalErrorNumber = terminalErrorNumber;
        }
    }

    /// <summary>
    /// Represents the data of an event that clears an error raised before.
    /// </summary>
    public class ErrorClearedEventArgs : EventArgs
    {
        private int torvozoErrorNumber;
        private int terminalErrorNumber;

        /// <summary>
        /// Gets the error number, one of <see cref="TorvozoErrorType"/>.
        /// </summary>
        public int TorvozoErrorNumber
        {
            get
            {
                return torvozoErrorNumber;
            }
        }

        public int TerminalErrorNumber
        {
            get
            {
                return terminalErrorNumber;
            }
        }

        public ErrorClearedEventArgs(int torvozoErrorNumber, int terminalErrorNumber)
        {
            this.torvozoErrorNumber = torvozoErrorNumber;
            this.terminalErrorNumber = terminalErrorNumber;
        }
    }

    /// <summary>
    /// Represents the data of an event that reports an irregularity.
    /// </summary>
    public class IrregularityDetectedEventArgs : EventArgs
    {
        private string message;

        public string Message
        {
            get
            {
                return message ?? string.Empty;
            }
        }

        public IrregularityDetectedEventArgs(string message)
        {
            this.message = message;
        }
    }

    /// <summary>
    /// Represents a question the station shall put to the user; the handler sets the answer.
    /// </summary>
    public class ConfirmationEventArgs : EventArgs
    {
        private ConfirmationType type;
        private string message;
        private int timeoutSec;
        private ConfirmationResult result = ConfirmationResult.NotSupported;

        public ConfirmationType Type
        {
            get
            {
                return type;
            }
        }

        public string Message
        {
            get
            {
                return message ?? string.Empty;
            }
        }

        public int TimeoutSec
        {
            get
            {
                return timeoutSec;
            }
        }

        /// <summary>
        /// Gets or sets the answer; it stays NotSupported when no handler answers.
        /// </summary>
        public ConfirmationResult Result
        {
            get
            {
                return result;
            }
            set
            {
                result = value;
            }
        }

        public ConfirmationEventArgs(ConfirmationType type, string message, int timeoutSec)
        {
            this.type = type;
            this.message = message;
            this.timeoutSec = timeoutSec;
        }
    }

    /// <summary>
    /// Represents a choice the station shall offer the user; the handler sets the answer.
    /// </summary>
    public class ChoiceEventArgs : EventArgs
    {
        private string message;
        private string[] entries;
        private int timeoutSec;
        private ChoiceResult result = new ChoiceResult(ConfirmationResult.NotSupported);

        public string Message
        {
            get
            {
                return message ?? string.Empty;
            }
        }

        /// <summary>
        /// Gets the entries to choose from (may be empty).
        /// </summary>
        public string[] Entries
        {
            get
            {
                return entries ?? new string[0];
            }
        }

        public int TimeoutSec
        {
            get
            {
                return timeoutSec;
            }
        }

        /// <summary>
        /// Gets or sets the answer; it stays NotSupported when no handler answers.
        /// </summary>
        public ChoiceResult Result
        {
            get
            {
                return result;
            }
            set
            {
                result = value;
            }
        }

        public ChoiceEventArgs(string message, string[] entries, int timeoutSec)
        {
            this.message = message;
            this.entries = entries;
            this.timeoutSec = timeoutSec;
        }
    }
}
