/*
 * Orders trace depth from none through normal to deep.
 */
namespace GalnoRix
{
    public enum TRACE_LEVEL
    {
        TRACE_NONE,
        TRACE_NORMAL,
        TRACE_DEEP
    }
}
