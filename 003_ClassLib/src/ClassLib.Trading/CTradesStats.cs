/*
 * Enumerates last-operation codes, with LAST_OP_NONE as the zero default.
 */
namespace ClassLib.Trading
{
    public enum ENUM_LAST_OP
    {
        LAST_OP_NONE        = 0,
        LAST_OP_X           = 1,
        LAST_OP_REVERSE     = 2,
        LAST_OP_CLOSE_HALF  = 3,
        LAST_OP_CLOSE_ALL   = 4,
        LAST_OP_RESTART     = 5,
    };
}
