/*
 * Declares the enumerations shared across the library: numbered action codes, trade rule kinds,
 * the states that CScheduledTasks.State() cycles through, the ways an order's stop and target can
 * be given, and order direction.
 */
using System;

namespace ClassLib.Core
{
    public enum ENUM_ACTION_CODE
    {
        NONE = 0,
        /// <summary>
        /// Members after NONE take consecutive values as the trailing comments show, so inserting a
        /// member shifts every later code.
        /// </summary>
        NEW_TRADE,                 //1
        CLOSE_TRADE,               //2
        CLOSE_POSITION,            //3
        CLOSE_ALL_TRADES,          //4
        DMM_STRATEGY,              //5
        DMM_SETTINGS,              //6
        ADD_CELL_ALERT,            //7
        REMOVE_CELL_ALERT,         //8
        ADD_PIPVALUE_ALERT,        //9
        REMOVE_PIPVALUE_ALERT,     //10
        APPLY_BREAKEVEN,           //11
        EDIT_RULE,                 //12
        REMOVE_RULE,               //13
        ADD_RULE_HALF,             //14
        ADD_RULE_DOUBLE,           //15
        ADD_RULE_3X,               //16
        ADD_RULE_4X,               //17
        ADD_RULE_TRAILING,         //18
        ADD_RULE_EQUAL,            //19
        ADD_RULE_CLOSE,            //20
        ADD_RULE_REVERSE,          //21
        ADD_RULE_REVERSE2X,        //22
        ADD_RULE_REVERSEHALF,      //23
        NEW_STRATEGY_STATS,        //24
        STRATEGY_NAME_CHANGED,     //25
        UPDATE_TRADES_VIEW         //26
    };

    [Serializable]
    public enum ENUM_RULE_TYPE
    {
        /// <summary>
        /// Values are explicit, leaving 13 to 19 unused before NewTimedOrder; the enum is marked
        /// serializable, so existing numbers should stay fixed.
        /// </summary>
        None = 0,
        Close = 1,
        Double = 2,
        Half = 3,
        Reverse = 4,
        Reverse2x = 5,
        ReverseHalf = 6,
        Equal = 7,
        _3x = 8,
        _4x = 9,
        TrailingStart = 10,
        Breakeven = 11,
        TrailingStopLoss = 12,
        NewTimedOrder = 20
    };
    
    public enum ENUM_RUNNIG_STATE
    {
        UNKNOWN = 0,
        /// <summary>
        /// CScheduledTasks.State() moves WAIT_START to START_TIME to WAIT_STOP to STOP_TIME and
        /// back to WAIT_START; UNKNOWN is the state before the first call or while there are no
        /// items.
        /// </summary>
        WAIT_START,
        START_TIME,
        WAIT_STOP,
        STOP_TIME
    };

    public enum EOrderParamType
    {
        Pips = 0,
        Price = 1,
        Risk = 2,
        Profit = 3
    };

    public enum OrderType
    {
        OP_BUY = 0,
        OP_SELL = 1
    };

}
