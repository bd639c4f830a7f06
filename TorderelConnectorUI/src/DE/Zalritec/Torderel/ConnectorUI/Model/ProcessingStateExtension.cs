/*
 * Convenience mutators for ProcessingState. The message and error variants first Reset the state,
 * then set their text, then pass the nullable flags to the flag-only SetStatus, which writes only
 * those that have a value. So a status call clears any earlier error, an error call clears the
 * status message, and null flags keep their previous values.
 */
using DE.Zalritec.Torderel.CommonLib;

namespace DE.Zalritec.Torderel.ConnectorUI.Model
{
    public static class ProcessingStateExtension
    {
        /// <summary>
        /// Does not Reset, so the error text and the flags stay as they were.
        /// </summary>
        public static void SetMessage(this ProcessingState processingState, string message)
        {
            processingState.Message = message;
        }

        public static void SetStatus(
            this ProcessingState processingState,
            string message,
            bool? loading = null,
            bool? selectionFinished = null,
            bool? processingFinished = null)
        {
            // Reset also sets Loading to false. SetStatus("msg") without a loading argument
            // therefore leaves Loading false, not unchanged.
            processingState.Reset();
            processingState.Message = message;

            // Example: SetStatus("msg", loading: true) sets Loading false in Reset and then true
            // here; SelectionFinished is untouched.
            SetStatus(processingState, loading, selectionFinished, processingFinished);
        }

        public static void SetErrorMessage(
            this ProcessingState processingState,
            string errorMessage,
            ErrorContext? errorContext = null,
            bool? loading = null,
            bool? selectionFinished = null,
            bool? processingFinished = null)
        {
            processingState.Reset();
            processingState.ErrorMessage = errorMessage;

            // When no context is given, the IGNORE value set by Reset remains.
            if (errorContext.HasValue)
            {
                processingState.ErrorContext = errorContext.Value;
            }

            SetStatus(processingState, loading, selectionFinished,processingFinished);
        }

        public static void SetStatus(
            this ProcessingState processingState,
            bool? loading = null,
            bool? selectionFinished = null,
            bool? processingFinished = null)
        {
            // Each flag is written only when a value was supplied, so null means keep the current
            // value.
            if (loading.HasValue)
            {
                processingState.Loading = loading.Value;
            }

            if (selectionFinished.HasValue)
            {
                processingState.SelectionFinished = selectionFinished.Value;
            }

            if (processingFinished.HasValue)
            {
                processingState.ProcessingFinished = processingFinished.Value;
            }
        }
    }
}
