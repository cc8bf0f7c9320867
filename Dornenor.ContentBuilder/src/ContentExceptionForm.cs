/*
 * Shows an exception in the inherited exception form, but first unwraps nested AggregateExceptions
 * so the message box, type label and detail box all describe the innermost exception rather than
 * the wrapper.
 */
using System;
using Lansatia.Base;
using Dornenor.Modding;

namespace Dornenor.ContentBuilder {
    public class ContentExceptionForm : ExceptionForm {

        public ContentExceptionForm(Exception exception) : base(exception) {

            // Descends while the current exception is an aggregate; an aggregate with no inner
            // exception is kept and shown as-is.
            while (exception is AggregateException) {
                if (exception.InnerException == null) {
                    break;
                }
                exception = exception.InnerException;
            }

            if (exception is ContentBuildException) {
                if (exception.InnerException != null) {
                    exceptionMessageBox.Text = exception.Message;
                } else {
                    exceptionMessageBox.Text = exception.Message;
                }
            } else {
                exceptionMessageBox.Text = exception.Message;
            }
            exceptionTypeLabel.Text = exception.GetType().ToString();
            exceptionBox.Text = exception.ToString();

        }
    }
}
