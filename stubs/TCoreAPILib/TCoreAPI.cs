// Stand-in for the trading core's base client library (TCoreAPILib): the action codes callers
// pass to the core's DoSomething.
namespace TCoreAPILib
{
    public static class TCoreAPI
    {
        public enum DO_ACTION { OBBERA_DLL = 1 }
    }
}
