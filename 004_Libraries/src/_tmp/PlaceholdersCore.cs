// TEMPORARY placeholder for CProtection (comes with step 4); never on main.
namespace ClassLib.Core
{
    public static class CProtection
    {
        public static int Register(string f, string l, string e, string p) { return -2; }
        public static int ValidateClient() { return -1; }
    }
}
