using System;

namespace Solrotia.TorvozoTerminal
{
	/// <summary>
	/// Terminal Factory.
	/// </summary>
	public class TerminalFactory
	{
		private readonly int _desiredUPTTerminalPortNumber;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="desiredUPTTermialPortNumber"></param>
		public TerminalFactory (int desiredUPTTermialPortNumber)
		{
			// Port numbers start at 1; zero or negative is rejected at construction.
			if (desiredUPTTermialPortNumber < 1) 
			{
				throw new ArgumentOutOfRangeException("desiredUPTTermialPortNumber");
			}
			_desiredUPTTerminalPortNumber = desiredUPTTermialPortNumber;
		}

		/// <summary>
		/// Create a new ISolrotiaTerminal.
		/// 
		/// There are two possibilities : 
		/// - a UPT is physically connected to this host.
		/// - a LAN300 is reachable.
		/// </summary>
		/// <param name="actualUPTTerminalPortNumber"></param>
		/// <param name="terminal"></param>
		/// <returns></returns>
		public ISolrotiaTerminal CreateSolrotiaTerminal(int actualUPTTerminalPortNumber, IBaseTerminal terminal) 
		{
			if (_desiredUPTTerminalPortNumber < 1) 
			{
				throw new ArgumentOutOfRangeException("_desiredUPTTerminalPortNumber");
			}
			if (actualUPTTerminalPortNumber < 1) 
			{
				throw new ArgumentOutOfRangeException("actualUPTTerminalPortNumber");
			}

			// Only an exact port match yields a UPT; every other valid port is treated as a
			// LAN300.
			if (_desiredUPTTerminalPortNumber == actualUPTTerminalPortNumber) 
			{
				return new UPTTerminal(terminal);
            }
			return new Lan300Terminal(terminal);
		}
	}
}
