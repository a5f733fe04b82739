/*
 * Fixed message texts for MetaTrader 4 connection, communication, tick and symbol subscription
 * failures. Several end in a space, dash or colon, so a caller appends the offending symbol, tick
 * detail or error text after them.
 */
namespace ClassLib.MT4Bridge
{
	public class BridgeErrors{
		/// <summary>
		/// Placed in front of error text that comes back from a remote call, so such failures can
		/// be told apart from local ones.
		/// </summary>
		public static readonly string RPCErrorPrefix = ":::RPC error: ";
		public static readonly string CannotConnect = "Cannot connect MT4 script. Possible reasons: script is not running or script is connected to another instance of MT4 Exit Manager.";
		public static readonly string CommunicationError = "MT4 script communicatio error. Possible reasons: script is stopped or MT4 is closed.";
		public static readonly string InvalidTick = "Invalid tick data - ";
		public static readonly string NotConnected = "Metatrader 4 is not conected";
		public static readonly string CannotSubscribe = "Cannot subscribe symbol: ";
		public static readonly string CannotUnsubscribe = "Cannot unsubscribe symbol: ";
		/// <summary>
		/// Built-in CRLF pairs make this message show as several lines, with the steps for enabling
		/// the MT4 DDE server on their own lines.
		/// </summary>
		public static readonly string DDEConnectionFailed = "Failed connect to Metatrader 4.\r\nEnsure Metatrader 4 is running and DDE server is enabled\r\nTo enable the DDE Server go to Tools -> Options\r\nOn the Server tab, ensure \"Enable DDE server\" is checked";
	}
}
