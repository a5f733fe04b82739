/*
 * Integer codes naming the MQL functions that can be called, plus three plain value structs for a
 * trade, account totals and symbol settings. The NDde imports point to a DDE link with MetaTrader
 * 4. A code picks the function and the structs carry the data. Each struct has an Initialize
 * method that resets its fields in place.
 */
using System;
using NDde;
using NDde.Client;
using ClassLib.Core;

namespace ClassLib.MT4Bridge
{
	/// <summary>
	/// Defines an MQL function that can be called
	/// </summary>
	internal class MQLFunctionIDs
	{
		/// <summary>
		/// Codes 0 to 95 run without gaps in the order listed. Every name needs its own number,
		/// since two names sharing one value would select the same function.
		/// </summary>
		public const Int32 MQL_GetLastError = 0;
		public const Int32 MQL_MarketInfo = 1;
		public const Int32 MQL_SymbolsTotal = 2;
		public const Int32 MQL_SymbolName = 3;
		public const Int32 MQL_SymbolSelect = 4;
		public const Int32 MQL_SymbolInfoDouble = 5;
		public const Int32 MQL_SymbolInfoInteger = 6;
		public const Int32 MQL_SymbolInfoString = 7;
		public const Int32 MQL_OrderClose = 8;
		public const Int32 MQL_OrderCloseBy = 9;
		public const Int32 MQL_OrderClosePrice = 10;
		public const Int32 MQL_OrderCloseTime = 11;
		public const Int32 MQL_OrderComment = 12;
		public const Int32 MQL_OrderCommission = 13;
		public const Int32 MQL_OrderDelete = 14;
		public const Int32 MQL_OrderExpiration = 15;
		public const Int32 MQL_OrderLots = 16;
		public const Int32 MQL_OrderMagicNumber = 17;
		public const Int32 MQL_OrderModify = 18;
		public const Int32 MQL_OrderOpenPrice = 19;
		public const Int32 MQL_OrderOpenTime = 20;
		public const Int32 MQL_OrderPrint = 21;
		public const Int32 MQL_OrderProfit = 22;
		public const Int32 MQL_OrderSelect = 23;
		public const Int32 MQL_OrderSend = 24;
		public const Int32 MQL_OrdersHistoryTotal = 25;
		public const Int32 MQL_OrderStopLoss = 26;
		public const Int32 MQL_OrdersTotal = 27;
		public const Int32 MQL_OrderSwap = 28;
		public const Int32 MQL_OrderSymbol = 29;
		public const Int32 MQL_OrderTakeProfit = 30;
		public const Int32 MQL_OrderTicket = 31;
		public const Int32 MQL_OrderType = 32;
		public const Int32 MQL_AccountInfoDouble = 33;
		public const Int32 MQL_AccountInfoInteger = 34;
		public const Int32 MQL_AccountInfoString = 35;
		public const Int32 MQL_AccountBalance = 36;
		public const Int32 MQL_AccountCredit = 37;
		public const Int32 MQL_AccountCompany = 38;
		public const Int32 MQL_AccountCurrency = 39;
		public const Int32 MQL_AccountEquity = 40;
		public const Int32 MQL_AccountFreeMargin = 41;
		public const Int32 MQL_AccountFreeMarginCheck = 42;
		public const Int32 MQL_AccountFreeMarginMode = 43;
		public const Int32 MQL_AccountLeverage = 44;
		public const Int32 MQL_AccountMargin = 45;
		public const Int32 MQL_AccountName = 46;
		public const Int32 MQL_AccountNumber = 47;
		public const Int32 MQL_AccountProfit = 48;
		public const Int32 MQL_AccountServer = 49;
		public const Int32 MQL_AccountStopoutLevel = 50;
		public const Int32 MQL_AccountStopoutMode = 51;
		public const Int32 MQL_iAC = 52;
		public const Int32 MQL_iAD = 53;
		public const Int32 MQL_iADX = 54;
		public const Int32 MQL_iAlligator = 55;
		public const Int32 MQL_iAO = 56;
		public const Int32 MQL_iATR = 57;
		public const Int32 MQL_iBearsPower = 58;
		public const Int32 MQL_iBands = 59;
		public const Int32 MQL_iBullsPower = 60;
		public const Int32 MQL_iCCI = 61;
		public const Int32 MQL_iDeMarker = 62;
		public const Int32 MQL_iEnvelopes = 63;
		public const Int32 MQL_iForce = 64;
		public const Int32 MQL_iFractals = 65;
		public const Int32 MQL_iGator = 66;
		public const Int32 MQL_iIchimoku = 67;
		public const Int32 MQL_iBWMFI = 68;
		public const Int32 MQL_iMomentum = 69;
		public const Int32 MQL_iMFI = 70;
		public const Int32 MQL_iMA = 71;
		public const Int32 MQL_iOsMA = 72;
		public const Int32 MQL_iMACD = 73;
		public const Int32 MQL_iOBV = 74;
		public const Int32 MQL_iSAR = 75;
		public const Int32 MQL_iRSI = 76;
		public const Int32 MQL_iRVI = 77;
		public const Int32 MQL_iStdDev = 78;
		public const Int32 MQL_iStochastic = 79;
		public const Int32 MQL_iWPR = 80;
		public const Int32 MQL_SendNotification = 81;
		public const Int32 MQL_MQLInfoInteger = 82;
		public const Int32 MQL_MQLInfoString = 83;
		public const Int32 MQL_TerminalInfoInteger = 84;
		public const Int32 MQL_TerminalInfoDouble = 85;
		public const Int32 MQL_TerminalInfoString = 86;
		public const Int32 MQL_IsConnected = 87;
		public const Int32 MQL_IsDemo = 88;
		public const Int32 MQL_IsExpertEnabled = 89;
		public const Int32 MQL_IsLibrariesAllowed = 90;
		public const Int32 MQL_IsTradeAllowed = 91;
		public const Int32 MQL_IsTradeContextBusy = 92;
		public const Int32 MQL_TerminalCompany = 93;
		public const Int32 MQL_TerminalName = 94;
		public const Int32 MQL_TerminalPath = 95;
			
		/// <summary>
		/// The numbering jumps from 95 to 107 here, so 96 through 106 are unassigned in this class
		/// and free only if nothing else already uses them.
		/// </summary>
		public const Int32 MQL_TimeCurrent = 107;

		/// <summary>
		/// Codes 108 to 110 are named for lists of ticket numbers: active, per symbol and changed.
		/// </summary>
		public const Int32 MQL_TradesActiveTickets = 108;
		public const Int32 MQL_TradesSymbolTickets = 109;
		public const Int32 MQL_TradesChangedTickets = 110;

		/// <summary>
		/// Codes 111 to 118 are named for whole records (account, symbol, order), all symbol names,
		/// and opening or closing trades, not single MQL built-ins.
		/// </summary>
		public const Int32 MQL_AccountGet = 111;
		public const Int32 MQL_SymbolGet = 112;
		public const Int32 MQL_SymbolsAllNames = 113;
		public const Int32 MQL_OrderGet = 114;
		public const Int32 MQL_OpenTrade = 115;	
		public const Int32 MQL_CloseTrade = 116;	
		public const Int32 MQL_CloseAllTrades = 117;
		public const Int32 MQL_ClosePosition = 118;
	}

	/// <summary>
	/// trade in Mt4
	/// </summary>
	public struct TRADE
	{
		/// <summary>
		/// Ticket number identifying the trade. Initialize sets it to 0.
		/// </summary>
		public int Ticket;
		public string Symbol;
		public double Lots;
		/// <summary>
		/// Kept as a raw int. No mapping to named trade types is defined in this struct.
		/// </summary>
		public int Type;
		public double StopLoss;
		public double TakeProfit;
		public double OpenPrice;
		/// <summary>
		/// Initialize sets both OpenTime and CloseTime to DateTime.MinValue, which is also
		/// DateTime's default value.
		/// </summary>
		public DateTime OpenTime;
		public double ClosePrice;
		public DateTime CloseTime;
		public double Profit;

		/// <summary>
		/// Leaves the struct equal to default(TRADE): numbers 0, Symbol null, both times
		/// DateTime.MinValue. TRADE is a value type, so calling this on a copy resets only the
		/// copy. For example, an element read out of a collection and reset does not change the
		/// stored value.
		/// </summary>
		public void Initialize()
		{
			Ticket = 0;
			Symbol = null;
			Lots = 0;
			Type = 0;
			StopLoss = 0;
			TakeProfit = 0;
			OpenPrice = 0;
			OpenTime = DateTime.MinValue;
			ClosePrice = 0;
			CloseTime = DateTime.MinValue;
			Profit = 0;
		}
	}

	/// <summary>
	/// account information in Mt4
	/// </summary>
	public struct ACCOUNT
	{
		public double Balance;
		public double Equity;
		/// <summary>
		/// Margin in use and free margin, kept under these field names. Both are set to 0 by
		/// Initialize along with the other totals.
		/// </summary>
		public double Margine;
		public double FreeMargine;
		public double Profit;

		/// <summary>
		/// Sets all five totals to 0, the same state as default(ACCOUNT). Like TRADE, it acts only
		/// on the instance it is called on.
		/// </summary>
		public void Initialize()
		{
			Balance = 0;
			Equity = 0;
			Margine = 0;
			FreeMargine = 0;
			Profit = 0;
		}
	}

	/// <summary>
	/// symbol information in Mt4
	/// </summary>
	public struct SYMBOL
	{
		public string Name;
		/// <summary>
		/// Point and Pip are separate stored values. Neither is computed from Digits in this
		/// struct, so each must be filled in on its own.
		/// </summary>
		public double Point;
		public double Pip;
		public int Digits;

		/// <summary>
		/// Sets Name to null and all numbers to 0, matching default(SYMBOL).
		/// </summary>
		public void Initialize()
		{
			Name = null;
			Point = 0;
			Pip = 0;
			Digits = 0;
		}
	}
}
