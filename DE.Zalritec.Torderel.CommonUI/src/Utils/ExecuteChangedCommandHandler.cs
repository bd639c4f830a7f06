/*
 * Adapts the delegate-based CommandHandler to callers. The non-generic form takes parameterless
 * delegates, and the generic form passes both delegates through unchanged.
 */
using System;

namespace DE.Zalritec.Torderel.CommonUI.Utils
{
    public class ExecuteChangedCommandHandler : CommandHandler<object>
    {
        /// <summary>
        /// The command parameter is discarded. A null canExecute stays null instead of being
        /// wrapped, so the base still treats the command as always executable.
        /// </summary>
        public ExecuteChangedCommandHandler(Action execute, Func<bool> canExecute = null)
            : base(obj => execute(), canExecute == null ? (Func<object, bool>)null : (obj) => canExecute())
        {
        }
    }

    /// <summary>
    /// Command whose owner calls RaiseCanExecuteChanged when the state CanExecute reads changes.
    /// </summary>
    public class ExecuteChangedCommandHandler<T> : CommandHandler<T>
    {
        public ExecuteChangedCommandHandler(Action<T> execute, Func<T, bool> canExecute = null)
            : base(execute, canExecute)
        {
        }
    }
}
