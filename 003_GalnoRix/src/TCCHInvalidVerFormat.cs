/*
 * Declares an exception type that adds no members or behaviour of its own to Exception.
 */
using System;

namespace GalnoRix
{
    public class TCCHInvalidVerFormat : Exception 
    {
    }
}
