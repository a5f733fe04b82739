using System.Collections.Generic;
using System;
using System.Globalization;
using NDde.Client;
using System.Security.Principal;
using System.Threading;

namespace ClassLib.MT4Bridge
{
    /// <summary>
    /// Реализованый на C# аналог MT4-функций
    /// </summary>
    public partial class MQLFunctions
    {
        /// <summary>
        /// Нулевое значение времени, соответствующее mql4
        /// </summary>
        public static readonly DateTime MQLZeroTime = new DateTime(1970, 1, 1);
        /// <summary>
        /// Смещение до mql4 времени
        /// </summary>
        private static readonly long TimeDisplacement = MQLZeroTime.Ticks;
        /// <summary>
        /// Количество 100-наносекундных интервалов в секунде
        /// </summary>
        private static readonly long TicksPerSecond = TimeSpan.TicksPerSecond;
        /// <summary>
        /// Разделитель для вывода и для передачи в массивы
        /// </summary>
        private static readonly char Delimiter = '|';

        /// <summary>
        /// Единственный инстанс объекта для запросов 
        /// </summary>
        private static MTClientPipe thePipe = new MTClientPipe("mt321", ".");


        /// <summary>
        /// Сообщение об ошибке
        /// </summary>
        /// <param name="error_code">Numerical format of an error code</param>
        /// <returns>String value</returns>
        public static String ErrorDescription(int error_code)
        {
            // Unknown codes give "Error code N" instead of an exception, so 42 gives "Error code
            // 42". Both 0 and 4000 give "No error returned".
            switch (error_code)
            {
                //--- codes returned from trade server
                case   0:    return("No error returned");
                case   1:    return("No error returned, but the result is unknown");
                case   2:    return("Common error");
                case   3:    return("Invalid trade parameters");
                case   4:    return("Trade server is busy");
                case   5:    return("Old version of the client terminal");
                case   6:    return("No connection with trade server");
                case   7:    return("Not enough rights");
                case   8:    return("Too frequent requests");
                case   9:    return("Malfunctional trade operation");  
                case  64:    return("Account disabled");
                case  65:    return("Invalid account");
                case 128:    return("Trade timeout");
                case 129:    return("Invalid price");
                case 130:    return("Invalid stops");
                case 131:    return("Invalid trade volume");
                case 132:    return("Market is closed");
                case 133:    return("Trade is disabled");
                case 134:    return("Not enough money");
                case 135:    return("Price changed");
                case 136:    return("Off quotes");
                case 137:    return("Broker is busy");
                case 138:    return("Requote");
                case 139:    return("Order is locked");
                case 140:    return("Buy orders only allowed");
                case 141:    return("Too many requests");
                case 145:    return("Modification denied because order is too close to market");
                case 146:    return("Trade context is busy");
                case 147:    return("Expirations are denied by broker");
                case 148:    return("The amount of open and pending orders has reached the limit set by the broker");
                case 149:    return("An attempt to open an order opposite to the existing one when hedging is disabled");
                case 150:    return("An attempt to close an order contravening the FIFO rule");
                //---- mql4 errors
                case 4000:   return("No error returned");
                case 4001:   return("Wrong function pointer");
                case 4002:   return("Array index is out of range");
                case 4003:   return("No memory for function call stack");
                case 4004:   return("Recursive stack overflow");
                case 4005:   return("Not enough stack for parameter");
                case 4006:   return("No memory for parameter string");
                case 4007:   return("No memory for temp string");
                case 4008:   return("Not initialized string");
                case 4009:   return("Not initialized string in array");
                case 4010:   return("No memory for array string");
                case 4011:   return("Too long string");
                case 4012:   return("Remainder from zero divide");
                case 4013:   return("Zero divide");
                case 4014:   return("Unknown command");
                case 4015:   return("Wrong jump (never generated error)");
                case 4016:   return("Not initialized array");
                case 4017:   return("DLL calls are not allowed");
                case 4018:   return("Cannot load library");
                case 4019:   return("Cannot call function");
                case 4020:   return("Expert function calls are not allowed");
                case 4021:   return("Not enough memory for temp string returned from function");
                case 4022:   return("System is busy (never generated error)");
                case 4023:   return("DLL-function call critical error");
                case 4024:   return("Internal error");
                case 4025:   return("Out of memory");
                case 4026:   return("Invalid pointer");
                case 4027:   return("Too many formatters in the format function");
                case 4028:   return("Parameters count exceeds formatters count");
                case 4029:   return("Invalid array");
                case 4030:   return("No reply from chart");
                case 4050:   return("Invalid function parameters count");
                case 4051:   return("Invalid function parameter value");
                case 4052:   return("String function internal error");
                case 4053:   return("Some array error");
                case 4054:   return("Incorrect series array using");
                case 4055:   return("Custom indicator error");
                case 4056:   return("Arrays are incompatible");
                case 4057:   return("Global variables processing error");
                case 4058:   return("Global variable not found");
                case 4059:   return("Function is not allowed in testing mode");
                case 4060:   return("Function is not allowed for call");
                case 4061:   return("Send mail error");
                case 4062:   return("String parameter expected");
                case 4063:   return("Integer parameter expected");
                case 4064:   return("Double parameter expected");
                case 4065:   return("Array as parameter expected");
                case 4066:   return("Requested history data is in updating state");
                case 4067:   return("Internal trade error");
                case 4068:   return("Resource not found");
                case 4069:   return("Resource not supported");
                case 4070:   return("Duplicate resource");
                case 4071:   return("Custom indicator cannot initialize");
                case 4072:   return("Cannot load custom indicator");
                case 4073:   return("No history data");
                case 4074:   return("No memory for history data");
                case 4075:   return("Not enough memory for indicator calculation");
                case 4099:   return("End of file");
                case 4100:   return("Some file error");
                case 4101:   return("Wrong file name");
                case 4102:   return("Too many opened files");
                case 4103:   return("Cannot open file");
                case 4104:   return("Incompatible access to a file");
                case 4105:   return("No order selected");
                case 4106:   return("Unknown symbol");
                case 4107:   return("Invalid price");
                case 4108:   return("Invalid ticket");
                case 4109:   return("Trade is not allowed. Enable checkbox \"Allow live trading\" in the Expert Advisor properties");
                case 4110:   return("Longs are not allowed. Check the Expert Advisor properties");
                case 4111:   return("Shorts are not allowed. Check the Expert Advisor properties");
                case 4112:   return("Automated trading by Expert Advisors/Scripts disabled by trade server");
                case 4200:   return("Object already exists");
                case 4201:   return("Unknown object property");
                case 4202:   return("Object does not exist");
                case 4203:   return("Unknown object type");
                case 4204:   return("No object name");
                case 4205:   return("Object coordinates error");
                case 4206:   return("No specified subwindow");
                case 4207:   return("Graphical object error");
                case 4210:   return("Unknown chart property");
                case 4211:   return("Chart not found");
                case 4212:   return("Chart subwindow not found");
                case 4213:   return("Chart indicator not found");
                case 4220:   return("Symbol select error");
                case 4250:   return("Notification error");
                case 4251:   return("Notification parameter error");
                case 4252:   return("Notifications disabled");
                case 4253:   return("Notification send too frequent");
                case 4260:   return("FTP server is not specified");
                case 4261:   return("FTP login is not specified");
                case 4262:   return("FTP connection failed");
                case 4263:   return("FTP connection closed");
                case 4264:   return("FTP path not found on server");
                case 4265:   return("File not found in the MQL4\\Files directory to send on FTP server");
                case 4266:   return("Common error during FTP data transmission");
                case 5001:   return("Too many opened files");
                case 5002:   return("Wrong file name");
                case 5003:   return("Too long file name");
                case 5004:   return("Cannot open file");
                case 5005:   return("Text file buffer allocation error");
                case 5006:   return("Cannot delete file");
                case 5007:   return("Invalid file handle (file closed or was not opened)");
                case 5008:   return("Wrong file handle (handle index is out of handle table)");
                case 5009:   return("File must be opened with FILE_WRITE flag");
                case 5010:   return("File must be opened with FILE_READ flag");
                case 5011:   return("File must be opened with FILE_BIN flag");
                case 5012:   return("File must be opened with FILE_TXT flag");
                case 5013:   return("File must be opened with FILE_TXT or FILE_CSV flag");
                case 5014:   return("File must be opened with FILE_CSV flag");
                case 5015:   return("File read error");
                case 5016:   return("File write error");
                case 5017:   return("String size must be specified for binary file");
                case 5018:   return("Incompatible file (for string arrays-TXT, for others-BIN)");
                case 5019:   return("File is directory not file");
                case 5020:   return("File does not exist");
                case 5021:   return("File cannot be rewritten");
                case 5022:   return("Wrong directory name");
                case 5023:   return("Directory does not exist");
                case 5024:   return("Specified file is not directory");
                case 5025:   return("Cannot delete directory");
                case 5026:   return("Cannot clean directory");
                case 5027:   return("Array resize error");
                case 5028:   return("String resize error");
                case 5029:   return("Structure contains strings or dynamic arrays");
                case 5200:   return("Invalid URL");
                case 5201:   return("Failed to connect to specified URL");
                case 5202:   return("Timeout exceeded");
                case 5203:   return("HTTP request failed");
                case 5555:   return("MT4 script communication error");
                default:     return String.Format("Error code {0}",error_code);
            }
        }

        /// <summary>
        /// Код последней ошибки
        /// </summary>
        public static int GetLastError()
        {
            // Every wrapper follows this shape: the command number as text, each argument appended
            // with Serialize, one Exchange round trip, and the reply parsed by a DeSerialize
            // method. An error reply becomes an exception in CheckForEmpty.
            var s = ((int)Commands.GetLastError).ToString();
            return DeSerializeInt(thePipe.Exchange(s));
        }

        /// <summary>
        /// Данные рынка
        /// </summary>
        /// <param name="symbol">Symbol name</param>
        /// <param name="type">Type of information in the MODE_TIME</param>
        /// <returns></returns>
        public static double MarketInfo(String symbol, int type)
        {
            var s = ((int)Commands.MarketInfo).ToString();
            s += Serialize(symbol);
            s += Serialize(type);
            // For example, MarketInfo("EURUSD", MODE_POINT) sends the command number followed by
            // ",6,EURUSD,2,11".
            return DeSerializeDouble(thePipe.Exchange(s));
        }
        /// <summary>
        /// Количество доступных символов
        /// </summary>
        /// <param name="selected">Flag of selected</param>
        /// <returns></returns>
        public static int  SymbolsTotal(bool selected)
        {
            var s = ((int)Commands.SymbolsTotal).ToString();
            // selected is sent as ",1,1" or ",1,0".
            return DeSerializeInt(thePipe.Exchange(s + Serialize(selected)));
        }
        /// <summary>
        /// Имя символа по номеру
        /// </summary>
        /// <param name="pos">Order number</param>
        /// <param name="selected">Flag of selected</param>
        /// <returns></returns>
        public static string  SymbolName(int pos, bool selected)
        {
            var s = ((int)Commands.SymbolName).ToString();
            s += Serialize(pos);
            s += Serialize(selected);
            return DeSerializeString(thePipe.Exchange(s));
        }
        /// <summary>
        /// /Установка символа в Market Watch
        /// </summary>
        /// <param name="name">Symbol</param>
        /// <param name="select">Market Watch switch</param>
        /// <returns></returns>
        public static bool  SymbolSelect(String name, bool select)
        {
            var s = ((int)Commands.SymbolSelect).ToString();
            s += Serialize(name);
            s += Serialize(select);
            return DeSerializeBool(thePipe.Exchange(s));
        }
        /// <summary>
        /// Требуемое свойство символа типа double
        /// </summary>
        /// <param name="name">Symbol</param>
        /// <param name="prop_id">Symbol property identifier</param>
        /// <returns></returns>
        public static double  SymbolInfoDouble(String name, ENUM_SYMBOL_INFO_DOUBLE prop_id)
        {
            var s = ((int)Commands.SymbolInfoDouble).ToString();
            s += Serialize(name);
            // Enum arguments go as their integer values, so these enums must keep the numbers the
            // other end of the pipe expects.
            s += Serialize((int)prop_id);
            return DeSerializeDouble(thePipe.Exchange(s));
        }
        /// <summary>
        /// Требуемое свойство символа типа long
        /// </summary>
        /// <param name="name">Symbol</param>
        /// <param name="prop_id">Symbol property identifier</param>
        /// <returns></returns>
        public static long  SymbolInfoInteger(String name, ENUM_SYMBOL_INFO_INTEGER prop_id)
        {
            var s = ((int)Commands.SymbolInfoInteger).ToString();
            s += Serialize(name);
            s += Serialize((int)prop_id);
            return DeSerializeLong(thePipe.Exchange(s));
        }
        /// <summary>
        /// Требуемое свойство символа типа string
        /// </summary>
        /// <param name="name">Symbol</param>
        /// <param name="prop_id">Symbol property identifier</param>
        /// <returns></returns>
        public static string  SymbolInfoString(String name, ENUM_SYMBOL_INFO_STRING prop_id)
        {
            var s = ((int)Commands.SymbolInfoString).ToString();
            s += Serialize(name);
            s += Serialize((int)prop_id);
            return DeSerializeString(thePipe.Exchange(s));
        }
        /// <summary>
        /// Закрытие ордера
        /// </summary>
        /// <param name="ticket">Order ticket</param>
        /// <param name="lots">Volume</param>
        /// <param name="price">Closing price</param>
        /// <param name="slippage">Value of maximum price slippage in points</param>
        /// <param name="arrow_color">Color of the opening arrow on the chart</param>
        /// <returns></returns>
        public static bool  OrderClose(int ticket, double lots, double price, int slippage, MQLColor arrow_color = MQLColor.CLR_NONE)
        {
            var s = ((int)Commands.OrderClose).ToString();
            s += Serialize(ticket);
            s += Serialize(lots);
            s += Serialize(price);
            s += Serialize(slippage);
            s += Serialize((int)arrow_color);
            return DeSerializeBool(thePipe.Exchange(s));
        }
        /// <summary>
        /// Close opposite
        /// </summary>
        /// <param name="ticket">First opposite order ticket</param>
        /// <param name="opposite">Second opposite order ticket</param>
        /// <param name="arrow_color">Color of the closing arrow on the chart</param>
        /// <returns></returns>
        public static bool  OrderCloseBy(int ticket, int opposite, MQLColor arrow_color = MQLColor.CLR_NONE)
        {
            var s = ((int)Commands.OrderCloseBy).ToString();
            s += Serialize(ticket);
            s += Serialize(opposite);
            s += Serialize((int)arrow_color);
            return DeSerializeBool(thePipe.Exchange(s));
        }
        /// <summary>
        /// Сlose price for the currently selected order
        /// </summary>
        /// <returns></returns>
        public static double OrderClosePrice()
        {
            var s = ((int)Commands.OrderClosePrice).ToString();
            return DeSerializeDouble(thePipe.Exchange(s));
        }
        /// <summary>
        /// Close time for the currently selected order
        /// </summary>
        /// <returns></returns>
        public static DateTime  OrderCloseTime()
        {
            // IPC commands:
            //    Request:   OrderCloseTime
            var s = ((int)Commands.OrderCloseTime).ToString();
            return DeSerializeDateTime(thePipe.Exchange(s));
        }
        /// <summary>
        /// Comment for the selected order
        /// </summary>
        /// <returns></returns>
        public static string OrderComment()
        {
            var s = ((int)Commands.OrderComment).ToString();
            return DeSerializeString(thePipe.Exchange(s));
        }
        /// <summary>
        /// Calculated commission for the selected order
        /// </summary>
        /// <returns></returns>
        public static double OrderCommission()
        {
            var s = ((int)Commands.OrderCommission).ToString();
            return DeSerializeDouble(thePipe.Exchange(s));
        }
        /// <summary>
        /// Delete pending order
        /// </summary>
        /// <param name="ticket">Previously selected Ticket</param>
        /// <param name="arrow_color">Arrow color</param>
        /// <returns></returns>
        public static bool  OrderDelete(int ticket, MQLColor arrow_color = MQLColor.CLR_NONE)
        {
            var s = ((int)Commands.OrderDelete).ToString();
            s += Serialize(ticket);
            s += Serialize((int)arrow_color);
            return DeSerializeBool(thePipe.Exchange(s));
        }
        /// <summary>
        /// Expiration date for the selected pending order.
        /// </summary>
        /// <returns></returns>
        public static DateTime  OrderExpiration()
        {
            var s = ((int)Commands.OrderExpiration).ToString();
            return DeSerializeDateTime(thePipe.Exchange(s));
        }
        /// <summary>
        /// Number of lots for the selected order
        /// </summary>
        /// <returns></returns>
        public static double OrderLots()
        {
            var s = ((int)Commands.OrderLots).ToString();
            return DeSerializeDouble(thePipe.Exchange(s));
        }
        /// <summary>
        /// An identifying (magic) number for the currently selected order
        /// </summary>
        /// <returns></returns>
        public static int  OrderMagicNumber()
        {
            var s = ((int)Commands.OrderMagicNumber).ToString();
            return DeSerializeInt(thePipe.Exchange(s));
        }
        /// <summary>
        /// Modification of characteristics for the previously opened position
        /// </summary>
        /// <param name="ticket">Previously selected Ticket</param>
        /// <param name="price">New price</param>
        /// <param name="stoploss">New stoploss price</param>
        /// <param name="takeprofit">New takeprofit price</param>
        /// <param name="expiration">New expiration time</param>
        /// <param name="arrow_color">Arrow color</param>
        /// <returns></returns>
        public static bool  OrderModify(int ticket, double price, double stoploss, double takeprofit, DateTime? expiration = null, MQLColor arrow_color = MQLColor.CLR_NONE)
        {
            var s = ((int)Commands.OrderModify).ToString();
            s += Serialize(ticket);
            s += Serialize(price);
            s += Serialize(stoploss);
            s += Serialize(takeprofit);
            // A null expiration is sent as 0, the same number as MQLZeroTime.
            s += Serialize(expiration);
            s += Serialize((int)arrow_color);
            return DeSerializeBool(thePipe.Exchange(s));
        }
        /// <summary>
        /// Open price for the currently selected order
        /// </summary>
        /// <returns></returns>
        public static double OrderOpenPrice()
        {
            var s = ((int)Commands.OrderOpenPrice).ToString();
            return DeSerializeDouble(thePipe.Exchange(s));
        }
        /// <summary>
        /// Open time for the currently selected order
        /// </summary>
        /// <returns></returns>
        public static DateTime OrderOpenTime()
        {
            var s = ((int)Commands.OrderOpenTime).ToString();
            return DeSerializeDateTime(thePipe.Exchange(s));
        }
        /// <summary>
        /// Print data about the selected order
        /// </summary>
        public static void OrderPrint()
        {
            var s = ((int)Commands.OrderPrint).ToString();
            // The reply is read but not checked, so an error reply is not raised here.
            thePipe.Exchange(s);
        }
        /// <summary>
        /// Profit for the selected order
        /// </summary>
        /// <returns></returns>
        public static double OrderProfit()
        {
            var s = ((int)Commands.OrderProfit).ToString();
            return DeSerializeDouble(thePipe.Exchange(s));
        }
        /// <summary>
        /// Select a previously ordered position
        /// </summary>
        /// <param name="index">order number in the order pool or ticket depending on the second parameter</param>
        /// <param name="select">Flag shows which parameter of the first parameter</param>
        /// <param name="pool">pool flag - where the order must be searched for</param>
        /// <returns></returns>
        public static bool  OrderSelect(int index, int select, int pool = (int)OrdersSelectPool.MODE_TRADES)
        {
            // The Order getters without a ticket argument, such as OrderLots or OrderProfit, read
            // whatever order this call selected last.
            var s = ((int)Commands.OrderSelect).ToString();
            s += Serialize(index);
            s += Serialize(select);
            s += Serialize(pool);
            return DeSerializeBool(thePipe.Exchange(s));
        }
        /// <summary>
        /// Sending operation to trade server
        /// </summary>
        /// <param name="symbol">Symbol name</param>
        /// <param name="cmd">Operation type flag</param>
        /// <param name="volume">Amount of lots</param>
        /// <param name="price">Order price</param>
        /// <param name="slippage">Maximum acceptable deviation of the price from Ask or Bid level in points (not pips!) units</param>
        /// <param name="stoploss">Stop loss</param>
        /// <param name="takeprofit">Take profit</param>
        /// <param name="comment">Order comment text in quotation marks</param>
        /// <param name="magic">Order magic number, may be used as user defined identification</param>
        /// <param name="expiration">Deleting order if it is not opened or art expiration</param>
        /// <param name="arrow_color">Open arrow color on a chart</param>
        /// <returns></returns>
        public static int  OrderSend(String symbol, int cmd, double volume, double price, int slippage, double stoploss = 0.0, double takeprofit = 0.0, string comment = null, int magic = 0, DateTime? expiration = null, MQLColor arrow_color = MQLColor.CLR_NONE)
        {
            var s = ((int)Commands.OrderSend).ToString();
            s += Serialize(symbol);
            s += Serialize(cmd);
            s += Serialize(volume);
            s += Serialize(price);
            s += Serialize(slippage);
            s += Serialize(stoploss);
            s += Serialize(takeprofit);
            // A null comment is sent as ",-1,", which the other end can tell apart from an empty
            // comment sent as ",0,".
            s += Serialize(comment);
            s += Serialize(magic);
            s += Serialize(expiration);
            s += Serialize((int)arrow_color);
            // The arguments are appended in the order the other end reads them, so reordering them
            // here changes which value lands in which parameter.
            return DeSerializeInt(thePipe.Exchange(s));
        }
        /// <summary>
        /// Amount of history orders
        /// </summary>
        /// <returns></returns>
        public static int OrdersHistoryTotal()
        {
            var s = ((int)Commands.OrdersHistoryTotal).ToString();
            return DeSerializeInt(thePipe.Exchange(s));
        }
        /// <summary>
        /// Stop loss for the currently selected order
        /// </summary>
        /// <returns></returns>
        public static double  OrderStopLoss()
        {
            var s = ((int)Commands.OrderStopLoss).ToString();
            return DeSerializeDouble(thePipe.Exchange(s));
        }
        /// <summary>
        /// Amount of open and pending orders (market and stop)
        /// </summary>
        /// <returns></returns>
        public static int  OrdersTotal()
        {
            var s = ((int)Commands.OrdersTotal).ToString();
            return DeSerializeInt(thePipe.Exchange(s));
        }
        /// <summary>
        /// Swap value for the currently selected order
        /// </summary>
        /// <returns></returns>
        public static double OrderSwap()
        {
            var s = ((int)Commands.OrderSwap).ToString();
            return DeSerializeDouble(thePipe.Exchange(s));
        }
        /// <summary>
        /// Symbol for the currently selected order
        /// </summary>
        /// <returns></returns>
        public static string OrderSymbol()
        {
            var s = ((int)Commands.OrderSymbol).ToString();
            return DeSerializeString(thePipe.Exchange(s));
        }
        /// <summary>
        /// Take profit for the currently selected order
        /// </summary>
        /// <returns></returns>
        public static double  OrderTakeProfit()
        {
            var s = ((int)Commands.OrderTakeProfit).ToString();
            return DeSerializeDouble(thePipe.Exchange(s));
        }
        /// <summary>
        /// Ticket number selected order
        /// </summary>
        /// <returns></returns>
        public static int OrderTicket()
        {
            var s = ((int)Commands.OrderTicket).ToString();
            return DeSerializeInt(thePipe.Exchange(s));
        }
        /// <summary>
        /// Order operation type for the selected order
        /// </summary>
        /// <returns></returns>
        public static int  OrderType()
        {
            var s = ((int)Commands.OrderType).ToString();
            return DeSerializeInt(thePipe.Exchange(s));
        }

        /// <summary>
        /// Свойство аккаунта типа double 
        /// </summary>
        /// <param name="property_id">Описатель свойства</param>
        /// <returns></returns>
        public static double  AccountInfoDouble(ENUM_ACCOUNT_INFO_DOUBLE property_id)
        {
            // IPC commands:
            //    Request:   AccountInfoDouble    ENUM_ACCINFO_DOUBLE
            var s = ((int)Commands.AccountInfoDouble).ToString();
            // property_id is sent as its integer value.
            s += Serialize((int)property_id);
            return DeSerializeDouble(thePipe.Exchange(s));
        }
        /// <summary>
        /// Свойство аккаунта типа int 
        /// </summary>
        /// <param name="property_id">Описатель свойства</param>
        /// <returns></returns>
        public static int  AccountInfoInteger(ENUM_ACCOUNT_INFO_INTEGER property_id)
        {
            // IPC commands:
            //    Request:   AccountInfoInteger   ENUM_ACCINFO_INTEGER
            var s = ((int)Commands.AccountInfoInteger).ToString();
            s += Serialize((int)property_id);
            return DeSerializeInt(thePipe.Exchange(s));
        }
        /// <summary>
        /// Свойство аккаунта типа string 
        /// </summary>
        /// <param name="property_id">Описатель свойства</param>
        /// <returns></returns>
        public static string  AccountInfoString(ENUM_ACCOUNT_INFO_STRING property_id)
        {
            var s = ((int)Commands.AccountInfoString).ToString();
            s += Serialize((int)property_id);
            return DeSerializeString(thePipe.Exchange(s));
        }
        /// <summary>
        /// Returns the balance value of the current account.
        /// </summary>
        /// <returns></returns>
        public static double  AccountBalance()
        {
            var s = ((int)Commands.AccountBalance).ToString();
            return DeSerializeDouble(thePipe.Exchange(s));
        }
        /// <summary>
        /// Returns the credit value of the current account.
        /// </summary>
        /// <returns></returns>
        public static double  AccountCredit()
        {
            var s = ((int)Commands.AccountCredit).ToString();
            return DeSerializeDouble(thePipe.Exchange(s));
        }
        /// <summary>
        /// Returns name of the company owning the account.
        /// </summary>
        /// <returns></returns>
        public static string  AccountCompany()
        {
            var s = ((int)Commands.AccountCompany).ToString();
            return DeSerializeString(thePipe.Exchange(s));
        }
        /// <summary>
        /// Returns the currency of the account.
        /// </summary>
        /// <returns></returns>
        public static string  AccountCurrency()
        {
            var s = ((int)Commands.AccountCurrency).ToString();
            return DeSerializeString(thePipe.Exchange(s));
        }
        /// <summary>
        /// Returns the equity value of the current account.
        /// </summary>
        /// <returns></returns>
        public static double  AccountEquity()
        {
            var s = ((int)Commands.AccountEquity).ToString();
            return DeSerializeDouble(thePipe.Exchange(s));
        }
        /// <summary>
        /// Returns free margin value of the current account.
        /// </summary>
        /// <returns></returns>
        public static double  AccountFreeMargin()
        {
            var s = ((int)Commands.AccountFreeMargin).ToString();
            return DeSerializeDouble(thePipe.Exchange(s));
        }

        /// <summary>
        /// Calculating required margin as of current prices for specified volume and order type.
        /// </summary>
        /// <param name="symbol">Symbol name</param>
        /// <param name="cmd">Trade operation type</param>
        /// <param name="volume">Trade volume in lots</param>
        /// <returns></returns>
        public static double AccountFreeMarginCheck(String symbol, int cmd, double volume)
        {
            var s = ((int)Commands.AccountFreeMarginCheck).ToString();
            s += Serialize(symbol);
            s += Serialize(cmd);
            s += Serialize(volume);
            return DeSerializeDouble(thePipe.Exchange(s));
        }
        /// <summary>
        /// Returns calculated type of free margin: big or small
        /// </summary>
        /// <returns></returns>
        public static double AccountFreeMarginMode()
        {
            var s = ((int)Commands.AccountFreeMarginMode).ToString();
            return DeSerializeDouble(thePipe.Exchange(s));
        }
        /// <summary>
        /// Returns the maximum allowed leverage value of the current account.
        /// </summary>
        /// <returns></returns>
        public static int  AccountLeverage()
        {
            var s = ((int)Commands.AccountLeverage).ToString();
            return DeSerializeInt(thePipe.Exchange(s));
        }
        /// <summary>
        /// Returns the margin value of the current account.
        /// </summary>
        /// <returns></returns>
        public static double  AccountMargin()
        {
            var s = ((int)Commands.AccountMargin).ToString();
            return DeSerializeDouble(thePipe.Exchange(s));
        }
        /// <summary>
        /// Returns name of the current account.
        /// </summary>
        /// <returns></returns>
        public static string  AccountName()
        {
            var s = ((int)Commands.AccountName).ToString();
            return DeSerializeString(thePipe.Exchange(s));
        }
        /// <summary>
        /// Returns account number.
        /// </summary>
        /// <returns></returns>
        public static int  AccountNumber()
        {
            var s = ((int)Commands.AccountNumber).ToString();
            return DeSerializeInt(thePipe.Exchange(s));
        }
        /// <summary>
        /// Returns the profit value of the current account.
        /// </summary>
        /// <returns></returns>
        public static double AccountProfit()
        {
            var s = ((int)Commands.AccountProfit).ToString();
            return DeSerializeDouble(thePipe.Exchange(s));
        }
        /// <summary>
        /// Returns the connected server name
        /// </summary>
        /// <returns></returns>
        public static string AccountServer()
        {
            var s = ((int)Commands.AccountServer).ToString();
            return DeSerializeString(thePipe.Exchange(s));
        }
        /// <summary>
        /// Returns the Stop Out level value
        /// </summary>
        /// <returns></returns>
        public static int  AccountStopoutLevel()
        {
            var s = ((int)Commands.AccountStopoutLevel).ToString();
            return DeSerializeInt(thePipe.Exchange(s));
        }
        /// <summary>
        /// Returns the calculation mode for the Stop Out level(1 - percentage terms or 0 - in terms of money).
        /// </summary>
        /// <returns></returns>
        public static int  AccountStopoutMode()
        {
            var s = ((int)Commands.AccountStopoutMode).ToString();
            return DeSerializeInt(thePipe.Exchange(s));
        }
        /// <summary>
        /// Получение информации о среде исполнения mql4
        /// </summary>
        /// <param name="property_id"></param>
        /// <returns></returns>
        public static int MQLInfoInteger(ENUM_MQL_INFO_INTEGER property_id)
        {
            var s = ((int)Commands.MQLInfoInteger).ToString();
            s += Serialize((int)property_id);
            return DeSerializeInt(thePipe.Exchange(s));
        }
        /// <summary>
        /// /Получение информации о среде исполнения mql4
        /// </summary>
        /// <param name="property_id"></param>
        /// <returns></returns>
        public static string MQLInfoString(ENUM_MQL_INFO_STRING property_id)
        {
            var s = ((int)Commands.MQLInfoString).ToString();
            s += Serialize((int)property_id);
            return DeSerializeString(thePipe.Exchange(s));
        }
        /// <summary>
        /// Получение информации о клиентском терминале
        /// </summary>
        /// <param name="property_id"></param>
        /// <returns></returns>
        public static int TerminalInfoInteger(ENUM_TERMINAL_INFO_INTEGER property_id)
        {
            var s = ((int)Commands.TerminalInfoInteger).ToString();
            s += Serialize((int)property_id);
            return DeSerializeInt(thePipe.Exchange(s));
        }
        /// <summary>
        /// Получение информации о клиентском терминале
        /// </summary>
        /// <param name="property_id"></param>
        /// <returns></returns>
        public static double TerminalInfoDouble(ENUM_TERMINAL_INFO_DOUBLE property_id)
        {
            var s = ((int)Commands.TerminalInfoDouble).ToString();
            s += Serialize((int)property_id);
            return DeSerializeDouble(thePipe.Exchange(s));
        }
        /// <summary>
        /// Получение строковой информации о клиентском терминале
        /// </summary>
        /// <param name="property_id"></param>
        /// <returns></returns>
        public static string TerminalInfoString(ENUM_TERMINAL_INFO_STRING property_id)
        {
            var s = ((int)Commands.TerminalInfoString).ToString();
            s += Serialize((int)property_id);
            return DeSerializeString(thePipe.Exchange(s));
        }
        /// <summary>
        /// Проверка соединения с сервером
        /// </summary>
        /// <returns></returns>
        public static bool IsConnected()
        {
            var s = ((int)Commands.IsConnected).ToString();
            return DeSerializeBool(thePipe.Exchange(s));
        }
        /// <summary>
        /// Проверка демо
        /// </summary>
        /// <returns></returns>
        public static bool IsDemo()
        {
            var s = ((int)Commands.IsDemo).ToString();
            return DeSerializeBool(thePipe.Exchange(s));
        }
        /// <summary>
        /// Наличие метки "разрешено использовать советников" в свойствах терминала
        /// </summary>
        /// <returns></returns>
        public static bool IsExpertEnabled()
        {
            var s = ((int)Commands.IsExpertEnabled).ToString();
            return DeSerializeBool(thePipe.Exchange(s));
        }
        /// <summary>
        /// Наличие метки "разрешено использовать библиотеки DLL" в свойствах эксперта и вызывающего cкрипта исполняемой программы или в общих свойствах терминала
        /// </summary>
        /// <returns></returns>
        public static bool IsLibrariesAllowed()
        {
            var s = ((int)Commands.IsLibrariesAllowed).ToString();
            return DeSerializeBool(thePipe.Exchange(s));
        }
        /// <summary>
        /// Проверка возможности торговать для текущего момента времени и символа
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="tested_time"></param>
        /// <returns></returns>
        public static bool IsTradeAllowed(string symbol, DateTime tested_time)
        {
            var s = ((int)Commands.IsTradeAllowed).ToString();
            s += Serialize(symbol);
            s += Serialize(tested_time);
            return DeSerializeBool(thePipe.Exchange(s));
        }
        /// <summary>
        /// Занятность торгового потока
        /// </summary>
        /// <returns></returns>
        public static bool IsTradeContextBusy()
        {
            var s = ((int)Commands.IsTradeContextBusy).ToString();
            return DeSerializeBool(thePipe.Exchange(s));
        }
        /// <summary>
        /// Получение имени компании
        /// </summary>
        /// <returns></returns>
        public static string TerminalCompany()
        {
            var s = ((int)Commands.TerminalCompany).ToString();
            return DeSerializeString(thePipe.Exchange(s));
        }
        /// <summary>
        /// Получение имени клиентского терминала
        /// </summary>
        /// <returns></returns>
        public static string TerminalName()
        {
            var s = ((int)Commands.TerminalName).ToString();
            return DeSerializeString(thePipe.Exchange(s));
        }
        /// <summary>
        /// Путь, с которого запущен клиентский терминал
        /// </summary>
        /// <returns></returns>
        public static string TerminalPath()
        {
            var s = ((int)Commands.TerminalPath).ToString();
            return DeSerializeString(thePipe.Exchange(s));
        }

        /// <summary>
        /// Вычисляет значение индикатора αcceleration/deceleration
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iAC(string symbol, ENUM_TIMEFRAMES timeframe, int shift)
        {
            return iAC(symbol, (int)timeframe, shift);
        }
        /// <summary>
        /// Вычисляет значение индикатора αcceleration/deceleration
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iAC(string symbol, int timeframe, int shift)
        {
            String s = ((int)Commands.iAC).ToString();
            return 0;
        }

        /// <summary>
        /// Вычисляет значение индикатора αAccumulation/Distribution
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iAD(string symbol, ENUM_TIMEFRAMES timeframe, int shift)
        {
            return iAD(symbol, (int)timeframe, shift);
        }
        /// <summary>
        /// Вычисляет значение индикатора αAccumulation/Distribution
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iAD(string symbol, int timeframe, int shift)
        {
            String s = ((int)Commands.iAD).ToString();
            return 0;
        }

        /// <summary>
        /// Вычисляет значение индикатора αAverage Directional Movement Index
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="period">Период расчета средней линии индикатора</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE</param>
        /// <param name="mode">Одна из констант режима линии индикатора</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iADX(string symbol, ENUM_TIMEFRAMES timeframe, int period, ENUM_APPLIED_PRICE applied_price, int mode, int shift)
        {
            return iADX(symbol, (int)timeframe, period, applied_price, mode, shift);
        }
        /// <summary>
        /// Вычисляет значение индикатора αAverage Directional Movement Index
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="period">Период расчета средней линии индикатора</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE</param>
        /// <param name="mode">Одна из констант режима линии индикатора</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iADX(string symbol, int timeframe, int period, ENUM_APPLIED_PRICE applied_price, int mode, int shift)
        {
            String s = ((int)Commands.iADX).ToString();
            return 0;
        }

        /// <summary>
        /// Вычисляет значение индикатора αAlligator
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="jaw_period">Период расчета линии челюсти (синяя линия)</param>
        /// <param name="jaw_shift">Сдвиг линии челюсти (синяя линия) относительно ценового графика. Между значениями периода и сдвига должен стоять разделитель</param>
        /// <param name="teeth_period">Период расчета линии зубов (красная линия)</param>
        /// <param name="teeth_shift">Сдвиг линии зубов (красная линия) относительно ценового графика. Между значениями периода и сдвига должен стоять разделитель "," (запятая)</param>
        /// <param name="lips_period">Период расчета линии губ (зеленая линия)</param>
        /// <param name="lips_shift">Сдвиг линии губ (зеленая линия) относительно ценового графика. Между значениями периода и сдвига должен стоять разделитель "," (запятая)</param>
        /// <param name="ma_method">Метод усреднения. Может быть любой из значений ENUM_MA_METHOD</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE или комбинацией любого из значений handle</param>
        /// <param name="mode">Индекс буфера. Может быть любым из режимов линий индикатора ENUM_ALLIGATOR_LINE</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iAlligator(string symbol, ENUM_TIMEFRAMES timeframe, int jaw_period, int jaw_shift, int teeth_period, int teeth_shift, int lips_period, int lips_shift, ENUM_MA_METHOD ma_method, ENUM_APPLIED_PRICE applied_price, int mode, int shift)
        {
            return iAlligator(symbol, (int)timeframe, jaw_period, jaw_shift, teeth_period, teeth_shift, lips_period, lips_shift, ma_method, applied_price, mode, shift);
        }
        /// <summary>
        /// Вычисляет значение индикатора αAlligator
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="jaw_period">Период расчета линии челюсти (синяя линия)</param>
        /// <param name="jaw_shift">Сдвиг линии челюсти (синяя линия) относительно ценового графика. Между значениями периода и сдвига должен стоять разделитель</param>
        /// <param name="teeth_period">Период расчета линии зубов (красная линия)</param>
        /// <param name="teeth_shift">Сдвиг линии зубов (красная линия) относительно ценового графика. Между значениями периода и сдвига должен стоять разделитель "," (запятая)</param>
        /// <param name="lips_period">Период расчета линии губ (зеленая линия)</param>
        /// <param name="lips_shift">Сдвиг линии губ (зеленая линия) относительно ценового графика. Между значениями периода и сдвига должен стоять разделитель "," (запятая)</param>
        /// <param name="ma_method">Метод усреднения. Может быть любой из значений ENUM_MA_METHOD</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE или комбинацией любого из значений handle</param>
        /// <param name="mode">Индекс буфера. Может быть любым из режимов линий индикатора ENUM_ALLIGATOR_LINE</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iAlligator(string symbol, int timeframe, int jaw_period, int jaw_shift, int teeth_period, int teeth_shift, int lips_period, int lips_shift, ENUM_MA_METHOD ma_method, ENUM_APPLIED_PRICE applied_price, int mode, int shift)
        {
            String s = ((int)Commands.iAlligator).ToString();
            return 0;
        }

        /// <summary>
        /// Вычисляет значение индикатора αAwesome Oscillator
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iAO(string symbol, ENUM_TIMEFRAMES timeframe, int shift)
        {
            return iAO(symbol, (int)timeframe, shift);
        }
        /// <summary>
        /// Вычисляет значение индикатора αAwesome Oscillator
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iAO(string symbol, int timeframe, int shift)
        {
            String s = ((int)Commands.iAO).ToString();
            return 0;
        }

        /// <summary>
        /// Вычисляет значение индикатора αAverage True Range
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="period">Период расчета среднего значения</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iATR(string symbol, ENUM_TIMEFRAMES timeframe, int period, int shift)
        {
            return iATR(symbol, (int)timeframe, period, shift);
        }
        /// <summary>
        /// Вычисляет значение индикатора αAverage True Range
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="period">Период расчета среднего значения</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iATR(string symbol, int timeframe, int period, int shift)
        {
            String s = ((int)Commands.iATR).ToString();
            return 0;
        }

        /// <summary>
        /// Вычисляет значение индикатора αBears Power
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="period">Период усреднения для расчета индикатора</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE или комбинацией любого из значений handle</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iBearsPower(string symbol, ENUM_TIMEFRAMES timeframe, int period, ENUM_APPLIED_PRICE applied_price, int shift)
        {
            return iBearsPower(symbol, (int)timeframe, period, applied_price, shift);
        }
        /// <summary>
        /// Вычисляет значение индикатора αBears Power
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="period">Период усреднения для расчета индикатора</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE или комбинацией любого из значений handle</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iBearsPower(string symbol, int timeframe, int period, ENUM_APPLIED_PRICE applied_price, int shift)
        {
            String s = ((int)Commands.iBearsPower).ToString();
            return 0;
        }

        /// <summary>
        /// Вычисляет значение индикатора αBollinger Bands
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="period">Количество баров для расчета основной линии индикатора</param>
        /// <param name="deviation">Количество стандартных отклонений от основной линии</param>
        /// <param name="bands_shift">Смещение индикатора относительно ценового графика</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE или комбинацией любого из значений handle</param>
        /// <param name="mode">Индекс - одно из ENUM_BANDS</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iBands(string symbol, ENUM_TIMEFRAMES timeframe, int period, double deviation, int bands_shift, ENUM_APPLIED_PRICE applied_price, int mode, int shift)
        {
            return iBands(symbol, (int)timeframe, period, deviation, bands_shift, applied_price, mode, shift);
        }
        /// <summary>
        /// Вычисляет значение индикатора αBollinger Bands
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="period">Количество баров для расчета основной линии индикатора</param>
        /// <param name="deviation">Количество стандартных отклонений от основной линии</param>
        /// <param name="bands_shift">Смещение индикатора относительно ценового графика</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE или комбинацией любого из значений handle</param>
        /// <param name="mode">Индекс - одно из ENUM_BANDS</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iBands(string symbol, int timeframe, int period, double deviation, int bands_shift, ENUM_APPLIED_PRICE applied_price, int mode, int shift)
        {
            String s = ((int)Commands.iBands).ToString();
            return 0;
        }

        /// <summary>
        /// Вычисляет значение индикатора αBulls Power
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="period">Период усреднения для расчета индикатора</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE или комбинацией любого из значений handle</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iBullsPower(string symbol, ENUM_TIMEFRAMES timeframe, int period, ENUM_APPLIED_PRICE applied_price, int shift)
        {
            return iBullsPower(symbol, (int)timeframe, period, applied_price, shift);
        }
        /// <summary>
        /// Вычисляет значение индикатора αBulls Power
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="period">Период усреднения для расчета индикатора</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE или комбинацией любого из значений handle</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iBullsPower(string symbol, int timeframe, int period, ENUM_APPLIED_PRICE applied_price, int shift)
        {
            String s = ((int)Commands.iBullsPower).ToString();
            return 0;
        }

        /// <summary>
        /// Вычисляет значение индикатора αCommodity Channel Index
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="period">Количество баров для расчета основной линии индикатора</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE или комбинацией любого из значений handle</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iCCI(string symbol, ENUM_TIMEFRAMES timeframe, int period, ENUM_APPLIED_PRICE applied_price, int shift)
        {
            return iCCI(symbol, (int)timeframe, period, applied_price, shift);
        }
        /// <summary>
        /// Вычисляет значение индикатора αCommodity Channel Index
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="period">Количество баров для расчета основной линии индикатора</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE или комбинацией любого из значений handle</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iCCI(string symbol, int timeframe, int period, ENUM_APPLIED_PRICE applied_price, int shift)
        {
            String s = ((int)Commands.iCCI).ToString();
            return 0;
        }

        /// <summary>
        /// Вычисляет значение индикатора αDeMarker
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="period">Количество баров для расчета индикатора</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iDeMarker(string symbol, ENUM_TIMEFRAMES timeframe, int period, int shift)
        {
            return iDeMarker(symbol, (int)timeframe, period, shift);
        }
        /// <summary>
        /// Вычисляет значение индикатора αDeMarker
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="period">Количество баров для расчета индикатора</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iDeMarker(string symbol, int timeframe, int period, int shift)
        {
            String s = ((int)Commands.iDeMarker).ToString();
            return 0;
        }

        /// <summary>
        /// Вычисляет значение индикатора αEnvelopes
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="ma_period">Количество баров/периодов для расчета скользящей средней</param>
        /// <param name="ma_method">Метод усреднения. Может быть любой из значений ENUM_MA_METHOD</param>
        /// <param name="ma_shift">Смещение индикатора относительно ценового графика</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE или комбинацией любого из значений handle</param>
        /// <param name="deviation">Процентное смещение границ индикатора от базовой линии</param>
        /// <param name="mode">Индекс - одно из ENUM_ENVELOPES</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iEnvelopes(string symbol, ENUM_TIMEFRAMES timeframe, int ma_period, ENUM_MA_METHOD ma_method, int ma_shift, ENUM_APPLIED_PRICE applied_price, double deviation, int mode, int shift)
        {
            return iEnvelopes(symbol, (int)timeframe, ma_period, ma_method, ma_shift, applied_price, deviation, mode, shift);
        }
        /// <summary>
        /// Вычисляет значение индикатора αEnvelopes
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="ma_period">Количество баров/периодов для расчета скользящей средней</param>
        /// <param name="ma_method">Метод усреднения. Может быть любой из значений ENUM_MA_METHOD</param>
        /// <param name="ma_shift">Смещение индикатора относительно ценового графика</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE или комбинацией любого из значений handle</param>
        /// <param name="deviation">Процентное смещение границ индикатора от базовой линии</param>
        /// <param name="mode">Индекс - одно из ENUM_ENVELOPES</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iEnvelopes(string symbol, int timeframe, int ma_period, ENUM_MA_METHOD ma_method, int ma_shift, ENUM_APPLIED_PRICE applied_price, double deviation, int mode, int shift)
        {
            String s = ((int)Commands.iEnvelopes).ToString();
            return 0;
        }

        /// <summary>
        /// Вычисляет значение индикатора αForce Index
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="period">Период расчета индикатора</param>
        /// <param name="ma_method">Метод усреднения. Может быть любой из значений ENUM_MA_METHOD</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE или комбинацией любого из значений handle</param>
        /// <param name="deviation">Процентное смещение границ индикатора от базовой линии</param>
        /// <param name="mode">Индекс - одно из ENUM_FORCE</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iForce(string symbol, ENUM_TIMEFRAMES timeframe, int period, ENUM_MA_METHOD ma_method, ENUM_APPLIED_PRICE applied_price, double deviation, int mode, int shift)
        {
            return iForce(symbol, (int)timeframe, period, ma_method, applied_price, deviation, mode, shift);
        }
        /// <summary>
        /// Вычисляет значение индикатора αForce Index
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="period">Период расчета индикатора</param>
        /// <param name="ma_method">Метод усреднения. Может быть любой из значений ENUM_MA_METHOD</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE или комбинацией любого из значений handle</param>
        /// <param name="deviation">Процентное смещение границ индикатора от базовой линии</param>
        /// <param name="mode">Индекс - одно из ENUM_FORCE</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iForce(string symbol, int timeframe, int period, ENUM_MA_METHOD ma_method, ENUM_APPLIED_PRICE applied_price, double deviation, int mode, int shift)
        {
            String s = ((int)Commands.iForce).ToString();
            return 0;
        }

        /// <summary>
        /// Вычисляет значение индикатора αFractals
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="mode">Индекс линии - одно из ENUM_FRACTALS</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iFractals(string symbol, ENUM_TIMEFRAMES timeframe, int mode, int shift)
        {
            return iFractals(symbol, (int)timeframe, mode, shift);
        }
        /// <summary>
        /// Вычисляет значение индикатора αFractals
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="mode">Индекс линии - одно из ENUM_FRACTALS</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iFractals(string symbol, int timeframe, int mode, int shift)
        {
            String s = ((int)Commands.iFractals).ToString();
            return 0;
        }

        /// <summary>
        /// Вычисляет значение индикатора αGator Oscillator
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="jaw_period">Период расчета линии челюсти (синяя линия)</param>
        /// <param name="jaw_shift">Сдвиг линии челюсти (синяя линия) относительно ценового графика. Между значениями периода и сдвига должен стоять разделитель</param>
        /// <param name="teeth_period">Период расчета линии зубов (красная линия)</param>
        /// <param name="teeth_shift">Сдвиг линии зубов (красная линия) относительно ценового графика. Между значениями периода и сдвига должен стоять разделитель "," (запятая)</param>
        /// <param name="lips_period">Период расчета линии губ (зеленая линия)</param>
        /// <param name="lips_shift">Сдвиг линии губ (зеленая линия) относительно ценового графика. Между значениями периода и сдвига должен стоять разделитель "," (запятая)</param>
        /// <param name="ma_method">Метод усреднения. Может быть любой из значений ENUM_MA_METHOD</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE или комбинацией любого из значений handle</param>
        /// <param name="mode">Индекс буфера. Может быть любым из режимов линий осциллятора ENUM_GATOR_LINE</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iGator(string symbol, ENUM_TIMEFRAMES timeframe, int jaw_period, int jaw_shift, int teeth_period, int teeth_shift, int lips_period, int lips_shift, ENUM_MA_METHOD ma_method, ENUM_APPLIED_PRICE applied_price, int mode, int shift)
        {
            return iGator(symbol, (int)timeframe, jaw_period, jaw_shift, teeth_period, teeth_shift, lips_period, lips_shift, ma_method, applied_price, mode, shift);
        }
        /// <summary>
        /// Вычисляет значение индикатора αGator Oscillator
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="jaw_period">Период расчета линии челюсти (синяя линия)</param>
        /// <param name="jaw_shift">Сдвиг линии челюсти (синяя линия) относительно ценового графика. Между значениями периода и сдвига должен стоять разделитель</param>
        /// <param name="teeth_period">Период расчета линии зубов (красная линия)</param>
        /// <param name="teeth_shift">Сдвиг линии зубов (красная линия) относительно ценового графика. Между значениями периода и сдвига должен стоять разделитель "," (запятая)</param>
        /// <param name="lips_period">Период расчета линии губ (зеленая линия)</param>
        /// <param name="lips_shift">Сдвиг линии губ (зеленая линия) относительно ценового графика. Между значениями периода и сдвига должен стоять разделитель "," (запятая)</param>
        /// <param name="ma_method">Метод усреднения. Может быть любой из значений ENUM_MA_METHOD</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE или комбинацией любого из значений handle</param>
        /// <param name="mode">Индекс буфера. Может быть любым из режимов линий осциллятора ENUM_GATOR_LINE</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iGator(string symbol, int timeframe, int jaw_period, int jaw_shift, int teeth_period, int teeth_shift, int lips_period, int lips_shift, ENUM_MA_METHOD ma_method, ENUM_APPLIED_PRICE applied_price, int mode, int shift)
        {
            String s = ((int)Commands.iGator).ToString();
            return 0;
        }

        /// <summary>
        /// Вычисляет значение индикатора αIchimoku Kinko Hyo
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="tenkan_sen">Период усреднения быстрой линии</param>
        /// <param name="kijun_sen">Период усреднения медленной линии</param>
        /// <param name="senkou_span_b">Период усреднения линии Senkou Span B</param>
        /// <param name="mode">Индекс - одно из ENUM_ICHIMOKU</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iIchimoku(string symbol, ENUM_TIMEFRAMES timeframe, int tenkan_sen, int kijun_sen, int senkou_span_b, int mode, int shift)
        {
            return iIchimoku(symbol, (int)timeframe, tenkan_sen, kijun_sen, senkou_span_b, mode, shift);
        }
        /// <summary>
        /// Вычисляет значение индикатора αIchimoku Kinko Hyo
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="tenkan_sen">Период усреднения быстрой линии</param>
        /// <param name="kijun_sen">Период усреднения медленной линии</param>
        /// <param name="senkou_span_b">Период усреднения линии Senkou Span B</param>
        /// <param name="mode">Индекс - одно из ENUM_ICHIMOKU</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iIchimoku(string symbol, int timeframe, int tenkan_sen, int kijun_sen, int senkou_span_b, int mode, int shift)
        {
            String s = ((int)Commands.iIchimoku).ToString();
            return 0;
        }

        /// <summary>
        /// Вычисляет значение индикатора αReal Volume Index by Bill Williams
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iBWMFI(string symbol, ENUM_TIMEFRAMES timeframe, int shift)
        {
            return iBWMFI(symbol, (int)timeframe, shift);
        }
        /// <summary>
        /// Вычисляет значение индикатора αReal Volume Index by Bill Williams
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iBWMFI(string symbol, int timeframe, int shift)
        {
            String s = ((int)Commands.iBWMFI).ToString();
            return 0;
        }

        /// <summary>
        /// Вычисляет значение индикатора αMomentum
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="period">Количество баров для расчета изменения цены</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE или комбинацией любого из значений handle</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iMomentum(string symbol, ENUM_TIMEFRAMES timeframe, int period, ENUM_APPLIED_PRICE applied_price, int shift)
        {
            return iMomentum(symbol, (int)timeframe, period, applied_price, shift);
        }
        /// <summary>
        /// Вычисляет значение индикатора αMomentum
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="period">Количество баров для расчета изменения цены</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE или комбинацией любого из значений handle</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iMomentum(string symbol, int timeframe, int period, ENUM_APPLIED_PRICE applied_price, int shift)
        {
            String s = ((int)Commands.iMomentum).ToString();
            return 0;
        }

        /// <summary>
        /// Вычисляет значение индикатора αMoney Flow Index
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="period">Количество баров для расчета индикатора</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iMFI(string symbol, ENUM_TIMEFRAMES timeframe, int period, int shift)
        {
            return iMFI(symbol, (int)timeframe, period, shift);
        }
        /// <summary>
        /// Вычисляет значение индикатора αMoney Flow Index
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="period">Количество баров для расчета индикатора</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iMFI(string symbol, int timeframe, int period, int shift)
        {
            String s = ((int)Commands.iMFI).ToString();
            return 0;
        }

        /// <summary>
        /// Вычисляет значение индикатора αMoving Average
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="ma_period">Количество баров/периодов для расчета индикатора</param>
        /// <param name="ma_shift">Сдвиг индикатора по горизонтали относительно ценового графика</param>
        /// <param name="ma_method">Метод усреднения. Может быть любой из значений ENUM_MA_METHOD</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE или комбинацией любого из значений handle</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iMA(string symbol, ENUM_TIMEFRAMES timeframe, int ma_period, int ma_shift, ENUM_MA_METHOD ma_method, ENUM_APPLIED_PRICE applied_price, int shift)
        {
            return iMA(symbol, (int)timeframe, ma_period, ma_shift, ma_method, applied_price, shift);
        }
        /// <summary>
        /// Вычисляет значение индикатора αMoving Average
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="ma_period">Количество баров/периодов для расчета индикатора</param>
        /// <param name="ma_shift">Сдвиг индикатора по горизонтали относительно ценового графика</param>
        /// <param name="ma_method">Метод усреднения. Может быть любой из значений ENUM_MA_METHOD</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE или комбинацией любого из значений handle</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iMA(string symbol, int timeframe, int ma_period, int ma_shift, ENUM_MA_METHOD ma_method, ENUM_APPLIED_PRICE applied_price, int shift)
        {
            String s = ((int)Commands.iMA).ToString();
            return 0;
        }

        /// <summary>
        /// Вычисляет значение индикатора αMoving Average of Oscillator
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="fast_ema_period">Период расчета быстрой EMA</param>
        /// <param name="slow_ema_period">>Период расчета медленной EMA</param>
        /// <param name="signal_period">Период усреднения разности расчета</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE или комбинацией любого из значений handle</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iOsMA(string symbol, ENUM_TIMEFRAMES timeframe, int fast_ema_period, int slow_ema_period, int signal_period, ENUM_APPLIED_PRICE applied_price, int shift)
        {
            return iOsMA(symbol, (int)timeframe, fast_ema_period, slow_ema_period, signal_period, applied_price, shift);
        }
        /// <summary>
        /// Вычисляет значение индикатора αMoving Average of Oscillator
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="fast_ema_period">Период расчета быстрой EMA</param>
        /// <param name="slow_ema_period">>Период расчета медленной EMA</param>
        /// <param name="signal_period">Период усреднения разности расчета</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE или комбинацией любого из значений handle</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iOsMA(string symbol, int timeframe, int fast_ema_period, int slow_ema_period, int signal_period, ENUM_APPLIED_PRICE applied_price, int shift)
        {
            String s = ((int)Commands.iOsMA).ToString();
            return 0;
        }

        /// <summary>
        /// Вычисляет и возвращает значение с указанным сдвигом индикатора αMoving Averages Convergence/Divergence
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="fast_ema_period">Период расчета быстрой EMA</param>
        /// <param name="slow_ema_period">>Период расчета медленной EMA</param>
        /// <param name="signal_period">Период усреднения разности расчета</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE или комбинацией любого из значений handle</param>
        /// <param name="mode">Индекс - одно из ENUM_MACD</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iMACD(string symbol, ENUM_TIMEFRAMES timeframe, int fast_ema_period, int slow_ema_period, int signal_period, ENUM_APPLIED_PRICE applied_price, int mode, int shift)
        {
            return iMACD(symbol, (int)timeframe, fast_ema_period, slow_ema_period, signal_period, applied_price, mode, shift);
        }
        /// <summary>
        /// Вычисляет и возвращает значение с указанным сдвигом индикатора αMoving Averages Convergence/Divergence
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="fast_ema_period">Период расчета быстрой EMA</param>
        /// <param name="slow_ema_period">>Период расчета медленной EMA</param>
        /// <param name="signal_period">Период усреднения разности расчета</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE или комбинацией любого из значений handle</param>
        /// <param name="mode">Индекс - одно из ENUM_MACD</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iMACD(string symbol, int timeframe, int fast_ema_period, int slow_ema_period, int signal_period, ENUM_APPLIED_PRICE applied_price, int mode, int shift)
        {
            String s = ((int)Commands.iMACD).ToString();
            return 0;
        }

        /// <summary>
        /// Вычисляет значение индикатора αOn Balance Volume
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE или комбинацией любого из значений handle</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iOBV(string symbol, ENUM_TIMEFRAMES timeframe, ENUM_APPLIED_PRICE applied_price, int shift)
        {
            return iOBV(symbol, (int)timeframe, applied_price, shift);
        }
        /// <summary>
        /// Вычисляет значение индикатора αOn Balance Volume
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE или комбинацией любого из значений handle</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iOBV(string symbol, int timeframe, ENUM_APPLIED_PRICE applied_price, int shift)
        {
            String s = ((int)Commands.iOBV).ToString();
            return 0;
        }

        /// <summary>
        /// Вычисляет значение индикатора αParabolic Stop And Reverse system
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="step">Шаг увеличения цены, как правило, 0.02</param>
        /// <param name="maximum">Максимальное значение шага, как правило, 0.2</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iSAR(string symbol, ENUM_TIMEFRAMES timeframe, double step, double maximum, int shift)
        {
            return iSAR(symbol, (int)timeframe, step, maximum, shift);
        }
        /// <summary>
        /// Вычисляет значение индикатора αParabolic Stop And Reverse system
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="step">Шаг увеличения цены, как правило, 0.02</param>
        /// <param name="maximum">Максимальное значение шага, как правило, 0.2</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iSAR(string symbol, int timeframe, double step, double maximum, int shift)
        {
            String s = ((int)Commands.iSAR).ToString();
            return 0;
        }

        /// <summary>
        /// Вычисляет значение индикатора αRelative Strength Index
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="period">Количество баров для расчета</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE или комбинацией любого из значений handle</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iRSI(string symbol, ENUM_TIMEFRAMES timeframe, int period, ENUM_APPLIED_PRICE applied_price, int shift)
        {
            return iRSI(symbol, (int)timeframe, period, applied_price, shift);
        }
        /// <summary>
        /// Вычисляет значение индикатора αRelative Strength Index
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="period">Количество баров для расчета</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE или комбинацией любого из значений handle</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iRSI(string symbol, int timeframe, int period, ENUM_APPLIED_PRICE applied_price, int shift)
        {
            String s = ((int)Commands.iRSI).ToString();
            return 0;
        }

        /// <summary>
        /// Вычисляет значение индикатора αRelative Vigor Index
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="period">Количество баров для расчета среднего</param>
        /// <param name="mode">Индекс - одно из ENUM_RVI</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iRVI(string symbol, ENUM_TIMEFRAMES timeframe, int period, int mode, int shift)
        {
            return iRVI(symbol, (int)timeframe, period, mode, shift);
        }
        /// <summary>
        /// Вычисляет значение индикатора αRelative Vigor Index
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="period">Количество баров для расчета среднего</param>
        /// <param name="mode">Индекс - одно из ENUM_RVI</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iRVI(string symbol, int timeframe, int period, int mode, int shift)
        {
            String s = ((int)Commands.iRVI).ToString();
            return 0;
        }

        /// <summary>
        /// Вычисляет значение индикатора αStandard Deviation
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="ma_period">Количество баров/периодов для расчета скользящей средней</param>
        /// <param name="ma_shift">Смещение индикатора относительно ценового графика</param>
        /// <param name="ma_method">Метод усреднения. Может быть любой из значений ENUM_MA_METHOD</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE или комбинацией любого из значений handle</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iStdDev(string symbol, ENUM_TIMEFRAMES timeframe, int ma_period, int ma_shift, ENUM_MA_METHOD ma_method, ENUM_APPLIED_PRICE applied_price, int shift)
        {
            return iStdDev(symbol, (int)timeframe, ma_period, ma_shift, ma_method, applied_price, shift);
        }
        /// <summary>
        /// Вычисляет значение индикатора αStandard Deviation
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="ma_period">Количество баров/периодов для расчета скользящей средней</param>
        /// <param name="ma_shift">Смещение индикатора относительно ценового графика</param>
        /// <param name="ma_method">Метод усреднения. Может быть любой из значений ENUM_MA_METHOD</param>
        /// <param name="applied_price">Используемая цена. Может быть любой из ценовых констант ENUM_APPLIED_PRICE или комбинацией любого из значений handle</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iStdDev(string symbol, int timeframe, int ma_period, int ma_shift, ENUM_MA_METHOD ma_method, ENUM_APPLIED_PRICE applied_price, int shift)
        {
            String s = ((int)Commands.iStdDev).ToString();
            return 0;
        }

        /// <summary>
        /// Вычисляет значение индикатора αStochastic Oscillator
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="Kperiod">K-период (количество баров для расчетов)</param>
        /// <param name="Dperiod">D-период (период первичного сглаживания)</param>
        /// <param name="slowing">Период конечного сглаживания</param>
        /// <param name="method">Метод усреднения. Может быть любой из значений ENUM_MA_METHOD</param>
        /// <param name="price_field">Параметр выбора расчета стохастика. Может быть одной из констант ENUM_STO_PRICE</param>
        /// <param name="mode">Индекс - одно из ENUM_STOCHASTIC</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iStochastic(string symbol, ENUM_TIMEFRAMES timeframe, int Kperiod, int Dperiod, int slowing, ENUM_MA_METHOD method, int price_field, int mode, int shift)
        {
            return iStochastic(symbol, (int)timeframe, Kperiod, Dperiod, slowing, method, price_field, mode, shift);
        }
        /// <summary>
        /// Вычисляет значение индикатора αStochastic Oscillator
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="Kperiod">K-период (количество баров для расчетов)</param>
        /// <param name="Dperiod">D-период (период первичного сглаживания)</param>
        /// <param name="slowing">Период конечного сглаживания</param>
        /// <param name="method">Метод усреднения. Может быть любой из значений ENUM_MA_METHOD</param>
        /// <param name="price_field">Параметр выбора расчета стохастика. Может быть одной из констант ENUM_STO_PRICE</param>
        /// <param name="mode">Индекс - одно из ENUM_STOCHASTIC</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iStochastic(string symbol, int timeframe, int Kperiod, int Dperiod, int slowing, ENUM_MA_METHOD method, int price_field, int mode, int shift)
        {
            String s = ((int)Commands.iStochastic).ToString();
            return 0;
        }

        /// <summary>
        /// Вычисляет значение индикатора αWilliams' Percent Range
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="period">Количество баров для расчетов</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iWPR(string symbol, ENUM_TIMEFRAMES timeframe, int period, int shift)
        {
            return iWPR(symbol, (int)timeframe, period, shift);
        }
        /// <summary>
        /// Вычисляет значение индикатора αWilliams' Percent Range
        /// </summary>
        /// <param name="symbol">Символ ценового инструмента, для которого рассчитывается значение индикатора</param>
        /// <param name="timeframe">Период, в рамках которого рассчитывается значение индикатора. Может быть одним из значений периода проекта</param>
        /// <param name="period">Количество баров для расчетов</param>
        /// <param name="shift">Смещение относительно текущего бара на указанное количество периодов назад</param>
        /// <returns></returns>
        public static double iWPR(string symbol, int timeframe, int period, int shift)
        {
            String s = ((int)Commands.iWPR).ToString();
            return 0;
        }

        /// <summary>
        /// отправка push-уведомления на все мобильные устройства, указанные в настройках
        /// </summary>
        /// <param name="text">Текст сообщения. Строка тектса не должна быть пустой, длина строки не должна превышать 255 символов</param>
        /// <returns></returns>
        public static bool SendNotification(string text)
        {
            String s = ((int)Commands.SendNotification).ToString();
            s += Serialize(text);
            return DeSerializeBool(thePipe.Exchange(s));
        }


        /// <summary>
        /// Получение времени последней известной котировки
        /// </summary>
        /// <returns></returns>
        public static DateTime TimeCurrent()
        {
            var s = ((int)Commands.TimeCurrent).ToString();
            return DeSerializeDateTime(thePipe.Exchange(s));
        }

        /// <summary>
        /// Получить текущий список открытых и отложенных заявок.
        /// </summary>
        /// <param name="arr">Массив для тикетов. Массив переинициализируется</param>
        /// <returns>Количество открытых и отложенных заявок</returns>
        public static int TradesActiveTickets(ref int[] arr)
        {
            var s = ((int)Commands.TradesActiveTickets).ToString();
            // arr is replaced by a new array holding exactly the returned number of tickets.
            return DeSerializeIntArray(thePipe.Exchange(s), ref arr);
        }
        /// <summary>
        /// Получить текущий список открытых и отложенных заявкок по символу.
        /// </summary>
        /// <param name="symbol">Инструмент</param>
        /// <param name="arr">Массив для тикетов. Массив переинициализируется</param>
        /// <returns>Количество открытых и отложенных заявок</returns>
        public static int TradesSymbolTickets(string symbol, ref int[] arr)
        {
            var s = ((int)Commands.TradesSymbolTickets).ToString();
            s += Serialize(symbol);
            return DeSerializeIntArray(thePipe.Exchange(s), ref arr);
        }
        /// <summary>
        /// Получить список изменений заявок 
        /// </summary>
        /// <param name="arr">Массив для тикетов по которым произошли изменения. Массив переинициализируется</param>
        /// <returns>Количество тикетов по которым произошли изменения</returns>
        public static int TradesChangedTickets(ref int[] arr)
        {
            var s = ((int)Commands.TradesChangedTickets).ToString();
            return DeSerializeIntArray(thePipe.Exchange(s), ref arr);
        }
        /// <summary>
        /// Получить значения информации по аккаунту - баланс, эквити, маржа, свободная маржа и доход
        /// </summary>
        /// <returns></returns>
        public static ACCOUNT AccountGet()
        {
            var s = ((int)Commands.AccountGet).ToString();
            // One round trip for five values instead of five separate calls.
            return DeSerializeACCOUNT(thePipe.Exchange(s));
        }
        /// <summary>
        /// Информация по символу
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static SYMBOL MQL_SymbolGet(string name)
        {
            var s = ((int)Commands.MQL_SymbolGet).ToString();
            s += Serialize(name);
            return DeSerializeSYMBOL(thePipe.Exchange(s));
        }
        /// <summary>
        /// Получить список всех доступных символов для текущего пользователя. 
        /// </summary>
        /// <param name="arr">Массив для имен. Массив переинициализируется</param>
        /// <returns>Количество всех доступных символов</returns>
        public static int MQL_SymbolsAllNames(ref string[] arr)
        {
            var s = ((int)Commands.MQL_SymbolsAllNames).ToString();
            return DeSerializeStringArray(thePipe.Exchange(s), ref arr);
        }
        /// <summary>
        /// Обновить все данные по заявке
        /// </summary>
        /// <param name="ticket"></param>
        /// <returns></returns>
        public static TRADE OrderGet(int ticket)
        {
            var s = ((int)Commands.MQL_OrderGet).ToString();
            s += Serialize(ticket);
            return DeSerializeTRADE(thePipe.Exchange(s));
        }
        /// <summary>
        /// Открытие позиции по рыночной цене
        /// </summary>
        /// <param name="symbol">Инструмент</param>
        /// <param name="cmd">Команда на открытие, например, OP_BUY или OP_SELL</param>
        /// <param name="lots">Количество лотов</param>
        /// <param name="magic">Целочисленное значения, ассоциируемое с позицией</param>
        /// <param name="comment">Открывающий комментарий</param>
        /// <returns></returns>
        public static TRADE OpenTrade(string symbol, int cmd, double lots, int magic, string comment)
        {
            var s = ((int)Commands.MQL_OpenTrade).ToString();
            s += Serialize(symbol);
            s += Serialize(cmd);
            s += Serialize(lots);
            s += Serialize(magic);
            s += Serialize(comment);
            return DeSerializeTRADE(thePipe.Exchange(s));
        }
        /// <summary>
        /// Закрыть позициию по рыночной цене
        /// </summary>
        /// <param name="ticket">Тикет позиции</param>
        /// <param name="closeLots">Количество лотов для закрытия. Если 0 - закрытие всей позиции</param>
        /// <returns></returns>
        public static bool CloseTrade(int ticket, double closeLots = 0)
        {
            var s = ((int)Commands.MQL_CloseTrade).ToString();
            s += Serialize(ticket);
            s += Serialize(closeLots);
            return DeSerializeBool(thePipe.Exchange(s));
        }
        /// <summary>
        /// Закрыть все позиции
        /// </summary>
        /// <returns></returns>
        public static bool CloseAllTrade()
        {
            var s = ((int)Commands.MQL_CloseAllTrade).ToString();
            return DeSerializeBool(thePipe.Exchange(s));
        }
        /// <summary>
        /// Закрыть символ
        /// </summary>
        /// <param name="symbol">Инструмент</param>
        /// <param name="percentage">% к закрытию. По умолчанию 100%</param>
        /// <returns></returns>
        public static bool ClosePosition(string symbol, double percentage = 100)
        {
            var s = ((int)Commands.MQL_ClosePosition).ToString();
            s += Serialize(symbol);
            s += Serialize(percentage);
            return DeSerializeBool(thePipe.Exchange(s));
        }
        /// <summary>
        /// Преобразование double время mql в c#
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static DateTime Double2DateTime(double v)
        {
            // The fraction is truncated toward zero, so 1.9 gives 1 second.
            return Long2DateTime((long)v);
        }
        /// <summary>
        /// Преобразование long время mql в c#
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static DateTime Long2DateTime(long v)
        {
            // v counts seconds since MQLZeroTime, with no time-zone shift, and the result's Kind
            // is Unspecified. So 0 gives MQLZeroTime and 86400 gives one day later. Values past
            // DateTime.MaxValue throw ArgumentOutOfRangeException.
            return new DateTime(TimeDisplacement + TicksPerSecond * v);
        }
        /// <summary>
        /// Преобразование long время c# в mql4
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public static long DateTime2Long(DateTime d)
        {
            // Kind is ignored, so a local and a UTC value with the same ticks give the same
            // number. The sub-second part is dropped, and times before MQLZeroTime give negative
            // numbers.
            return (d.Ticks - TimeDisplacement) / TicksPerSecond;
        }
        /// <summary>
        /// Сериализация
        /// </summary>
        /// <param name="v">Строка</param>
        /// <returns></returns>
        static string Serialize(string v)
        {
            // One argument on the wire is ",<length>,<text>", so "EURUSD" becomes ",6,EURUSD". The
            // length, in UTF-16 characters, lets the text contain commas. A null becomes ",-1,"
            // with no text.
            if (v == null) return ",-1,";
            return "," + v.Length + "," + v;
        }
        /// <summary>
        /// Сериализация
        /// </summary>
        /// <param name="v">Целое число</param>
        /// <returns></returns>
        static string Serialize(int v)
        {
            // For example, 25 becomes ",2,25" and -1 becomes ",2,-1".
            return Serialize(v.ToString());
        }
        /// <summary>
        /// Сериализация
        /// </summary>
        /// <param name="v">Целое число</param>
        /// <returns></returns>
        static string Serialize(long v)
        {
            return Serialize(v.ToString());
        }
        /// <summary>
        /// Сериализация
        /// </summary>
        /// <param name="v">Значение с плавающей запятой</param>
        /// <returns></returns>
        static string Serialize(double v)
        {
            // Always ten decimals and a '.' separator, whatever the user's culture, so 1.5 becomes
            // ",12,1.5000000000". Values below 0.00000000005 in magnitude are sent as zero.
            return Serialize(v.ToString("F10", CultureInfo.GetCultureInfo("en-US")));
        }
        /// <summary>
        /// Сериализация
        /// </summary>
        /// <param name="v">Время</param>
        /// <returns></returns>
        static string Serialize(DateTime v)
        {
            // Sent as whole seconds since MQLZeroTime.
            return Serialize(DateTime2Long(v));
        }

        /// <summary>
        /// Сериализация
        /// </summary>
        /// <param name="v">Логическое выражение</param>
        /// <returns></returns>
        static string Serialize(bool v)
        {
            // true is sent as ",1,1" and false as ",1,0".
            return Serialize(v ? "1" : "0");
        }

        /// <summary>
        /// Сериализация
        /// </summary>
        /// <param name="v">Дата и время</param>
        /// <returns></returns>
        static string Serialize(DateTime? v)
        {
            // null is sent as ",1,0", the same as MQLZeroTime.
            if (v.HasValue)
                return Serialize(v.Value);
            else
                return Serialize(0);
        }
        /// <summary>
        /// Проверка ответа от сервера на наличие ошибки
        /// </summary>
        /// <param name="s"></param>
        static void CheckForEmpty(string s)
        {
            // A reply starting with BridgeErrors.RPCErrorPrefix becomes an Exception whose message
            // is the whole reply, so the wrappers throw instead of returning a value. An empty
            // reply passes this check.
            if (s.Length >= BridgeErrors.RPCErrorPrefix.Length && s.Substring(0, BridgeErrors.RPCErrorPrefix.Length) == BridgeErrors.RPCErrorPrefix)
            {
                throw new Exception(s);
            }
        }

        /// <summary>
        /// Десериализация double
        /// </summary>
        /// <param name="s">параметры запроса на сервер</param>
        /// <returns></returns>
        static double DeSerializeDouble(string s)
        {
            CheckForEmpty(s);
            // Uses en-US, so '.' is the decimal point and ',' is accepted as a thousands
            // separator: "1,234.5" gives 1234.5. An empty reply throws FormatException.
            return DoubleParse(s);
        }
        /// <summary>
        /// Десериализация long -> DateTime
        /// </summary>
        /// <param name="s">параметры запроса на сервер</param>
        /// <returns></returns>
        static DateTime DeSerializeDateTime(string s)
        {
            CheckForEmpty(s);
            // An empty or non-numeric reply throws FormatException.
            return Long2DateTime(long.Parse(s));
        }
        /// <summary>
        /// Десериализация int
        /// </summary>
        /// <param name="s">параметры запроса на сервер</param>
        /// <returns></returns>
        static int DeSerializeInt(string s)
        {
            CheckForEmpty(s);
            // Parsed with the current culture. An empty reply throws FormatException.
            return int.Parse(s);
        }
        /// <summary>
        /// Десериализация long
        /// </summary>
        /// <param name="s">параметры запроса на сервер</param>
        /// <returns></returns>
        static long DeSerializeLong(string s)
        {
            CheckForEmpty(s);
            return long.Parse(s);
        }
        /// <summary>
        /// Десериализация string
        /// </summary>
        /// <param name="s">параметры запроса на сервер</param>
        /// <returns></returns>
        static string DeSerializeString(string s)
        {
            CheckForEmpty(s);
            // Returned as is, including an empty string.
            return s;
        }
        /// <summary>
        /// Десериализация bool
        /// </summary>
        /// <param name="s">параметры запроса на сервер</param>
        /// <returns></returns>
        static bool DeSerializeBool(string s)
        {
            // Any nonzero integer is true. A reply such as "true" or an empty one throws
            // FormatException.
            return DeSerializeInt(s) != 0;
        }
        /// <summary>
        /// Превращение строки в число
        /// </summary>
        /// <param name="s">параметры запроса на сервер</param>
        /// <returns></returns>
        private static double DoubleParse(string s)
        {
            return double.Parse(s, CultureInfo.GetCultureInfo("en-US"));
        }
        /// <summary>
        /// Десеарилизация массива int
        /// </summary>
        /// <param name="s">параметры запроса на сервер</param>
        /// <param name="arr">результирующий массив</param>
        /// <returns></returns>
        static int DeSerializeIntArray(string s, ref int[] arr)
        {
            // The reply holds ticket numbers joined by '|'. Tokens that are not integers are
            // skipped, so "101|102|x|103" gives {101, 102, 103} and returns 3. An empty reply
            // gives an empty array and 0.
            CheckForEmpty(s);
            // добавлено, т.к. мог вылететь за пределы arr при неизменности в количестве.
            if (arr == null)
            {
                arr = new int[1024];
            }
            else
            {
                Array.Resize(ref arr, 1024);
            }

            var i = 0;
            if (s.Length > 0)
            {
                string[] d = s.Split(Delimiter);
                if (d.Length > arr.Length)
                    Array.Resize(ref arr, d.Length);
                int st;
                foreach (string token in d)
                {
                    if (int.TryParse(token, out st))
                    {
                        arr[i++] = st;
                    }
                }
            }

            // arr always ends up a new array of exactly i entries.
            Array.Resize(ref arr, i);
            return i;
        }
        /// <summary>
        /// Десериализация массива string
        /// </summary>
        /// <param name="s">параметры запроса на сервер</param>
        /// <param name="arr">результирующий массив</param>
        /// <returns></returns>
        static int DeSerializeStringArray(string s, ref string[] arr)
        {
            CheckForEmpty(s);
            var list = new List<string>();
            if (s.Length > 0)
            {
                // Empty tokens are dropped, so "A||B|" gives {"A", "B"}.
                string[] d = s.Split(Delimiter);
                foreach (string d2 in d)
                {
                    if (d2.Length > 0)
                    {
                        list.Add(d2);
                    }
                }
            }
            arr = list.ToArray();
            list.Clear();
            return arr.Length;
        }
        /// <summary>
        /// Получить всю инф. о счете
        /// </summary>
        /// <param name="s">параметры запроса на сервер</param>
        /// <returns></returns>
        static ACCOUNT DeSerializeACCOUNT(string s)
        {
            CheckForEmpty(s);
            ACCOUNT acc = new ACCOUNT();
            acc.Initialize();
            if (s.Length > 0)
            {
                var d = s.Split(Delimiter);
                // The fields are balance, equity, margin, free margin and profit. With fewer than
                // five, the values set by Initialize are returned instead of an exception.
                if (d.Length >= 5)
                {
                    acc.Balance = DoubleParse(d[0]);
                    acc.Equity = DoubleParse(d[1]);
                    acc.Margine = DoubleParse(d[2]);
                    acc.FreeMargine = DoubleParse(d[3]);
                    acc.Profit = DoubleParse(d[4]);
                }
            }
            return acc;
        }
        /// <summary>
        /// Проинициализировать SYMBOL
        /// </summary>
        /// <param name="s">параметры запроса на сервер</param>
        /// <returns></returns>
        static SYMBOL DeSerializeSYMBOL(string s)
        {
            CheckForEmpty(s);
            SYMBOL sym = new SYMBOL();
            sym.Initialize();
            if (s.Length > 0)
            {
                var d = s.Split(Delimiter);
                // Needs at least four fields and a non-empty name, or the values set by Initialize
                // are returned. Digits is parsed with the current culture, Point and Pip with
                // en-US.
                if (d.Length >= 4 && d[0].Length > 0)
                {
                    sym.Name = d[0];
                    sym.Point = DoubleParse(d[1]);
                    sym.Pip = DoubleParse(d[2]);
                    sym.Digits = int.Parse(d[3]);
                }
            }
            return sym;
        }
        /// <summary>
        /// Проинициализировать TRADE
        /// </summary>
        /// <param name="s">параметры запроса на сервер</param>
        /// <returns></returns>
        static TRADE DeSerializeTRADE(string s)
        {
            CheckForEmpty(s);
            TRADE trd = new TRADE();
            trd.Initialize();
            if (s.Length > 0)
            {
                var d = s.Split(Delimiter);
                // The eleven fields are ticket, symbol, lots, type, stop loss, take profit, open
                // price, open time, close price, close time and profit. Times are seconds since
                // MQLZeroTime. With fewer fields, the values set by Initialize are returned.
                if (d.Length >= 11)
                {
                    trd.Ticket = int.Parse(d[0]);
                    trd.Symbol = d[1];
                    trd.Lots = DoubleParse(d[2]);
                    trd.Type = int.Parse(d[3]);
                    trd.StopLoss = DoubleParse(d[4]);
                    trd.TakeProfit = DoubleParse(d[5]);
                    trd.OpenPrice = DoubleParse(d[6]);
                    trd.OpenTime = Long2DateTime(long.Parse(d[7]));
                    trd.ClosePrice = DoubleParse(d[8]);
                    trd.CloseTime = Long2DateTime(long.Parse(d[9]));
                    trd.Profit = DoubleParse(d[10]);
                }
            }
            return trd;

        }
    }
}
