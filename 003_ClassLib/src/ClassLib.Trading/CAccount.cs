using System;
using ClassLib.MT4Bridge;

namespace ClassLib.Trading
{
    /// <summary>
    /// Account information class.
    /// </summary>
    public class CAccount
    {
        // account #
        public Int32 AccountNumber { get; set; }
        // account currency (USD/EUR/etc...)
        public String Currency { get; set; }
        // account balance
        public Double Balance { get; set; }
        // account equity
        public Double Equity { get; set; }
        // used margin
        public Double Margine { get; set; }
        // free margin
        public Double FreeMargine { get; set; }
        // open positions profit
        public Double Profit { get; set; }
        /// <summary>
        /// Alias of MTClientPipe.WriteToLog.
        /// </summary>
        /// <param name="format">Message format.</param>
        /// <param name="args">Message arguments.</param>
        public static void WriteToLog( String format, params object[] args )
        {
            MTClientPipe.WriteToLog( format, args );
        }
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public CAccount()
        {
            AccountNumber = 0;             
            // Currency stays null until a Refresh reads it.
            Currency = null;
            Balance = 0;
            Equity = 0;
            Margine = 0;
            FreeMargine = 0;
            Profit = 0;
        }
        /// <summary>
        /// Loads account data
        /// </summary>
        /// <returns>
        /// true  - account data is loaded
        /// false - error. if an exception is thrown,
        /// then exception.Message is written to the log and the function
        /// returns false.
        /// Exception.Message == "Cannot connect MT4 script" always means
        /// broken connection between TS and MT client terminal.
        /// </returns>
        public bool Refresh()
        {
            try
            {
                // AccountNumber 0 means the login has not been read yet. Login and currency are
                // fetched only on that first pass, and later calls refresh only the money fields.
                if( AccountNumber == 0 )
                {
                    AccountNumber = MQLFunctions.AccountInfoInteger( ENUM_ACCOUNT_INFO_INTEGER.ACCOUNT_LOGIN );
                    Currency = MQLFunctions.AccountCurrency();
                }

                // Balance, equity, margins and profit all come from one ACCOUNT result rather than
                // separate terminal calls.
                ACCOUNT acc = MQLFunctions.AccountGet();
                Balance = acc.Balance;
                Equity = acc.Equity;
                Margine = acc.Margine;
                FreeMargine = acc.FreeMargine;
                Profit = acc.Profit;
            }
            catch( Exception e )
            {
                // Any message starting with "Cannot connect MT4 script" is logged as that exact
                // text, so trailing detail is dropped. Other messages are logged unchanged.
                CAccount.WriteToLog( "account.Refresh(): {0}",
                    e.Message.StartsWith( "Cannot connect MT4 script" ) ? "Cannot connect MT4 script" : e.Message );
                // Fields assigned before the exception keep their new values, and the rest keep
                // the previous ones.
                return false;
            }
            return true;
        }
        /// <summary>
        /// Gets account server.
        /// </summary>
        /// <returns>Server name</returns>
        public String Server()
        {
            // This is not cached and has no try/catch, so each call queries the terminal and any
            // exception reaches the caller.
            return MQLFunctions.AccountInfoString(
                ENUM_ACCOUNT_INFO_STRING.ACCOUNT_SERVER );
        }
    }
}
