using System;

namespace DE.Zalritec.Torderel.CommonUI.Utils
{
    /// <summary>
    /// Adapts parameterless delegates to CommandHandler&lt;object&gt; by ignoring the parameter; a
    /// null canExecute is passed through as null.
    /// </summary>
    public class ExecuteChangedCommandHandler : CommandHandler<object>
    {
        public ExecuteChangedCommandHandler(Action execute, Func<bool> canExecute = null)
            : base(obj => execute(), canExecute == null ? (Func<object, bool>)null : (obj) => canExecute())
        {
        }
    }
}
