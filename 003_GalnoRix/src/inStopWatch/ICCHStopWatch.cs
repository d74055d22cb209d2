/*
 * Declares a timing contract: millisecond readings, a restart, and elapsed or total time tracing,
 * with Windows user names passed per call or once through SetTraceUsers.
 */
namespace inStopWatch
{
    public interface ICCHStopWatch
    {
        int TotalMilliseconds { get; }
        int ElapsedMilliseconds { get; }

	    void ReStart();
	    void TraceElapsedTime(string AText);
	    void TraceElapsedTime(string[] WindowsUsers, string AText);
	    void TraceTotalTime(string AText);
	    void TraceTotalTime(string[] WindowsUsers, string AText);
	    void SetTraceUsers(string[] WindowsUsers);
    }
}
