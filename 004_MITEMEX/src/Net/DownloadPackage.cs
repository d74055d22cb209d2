using NLog;
using System;

namespace MITEMEX.Net {
    /// <summary>
    /// Version Check Delegate
    /// </summary>
    /// <returns></returns>
    public delegate bool CanUpdateHandler();
    /// <summary>
    /// Update Done Delegate
    /// </summary>
    /// <returns></returns>
    public delegate bool UpdateDoneHandler();
    /// <summary>
    /// Format Update Failed
    /// </summary>
    /// <returns></returns>
    public delegate bool UpdateFailedHandler();
}
