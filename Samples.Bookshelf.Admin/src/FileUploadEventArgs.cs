/*
 * Event data for the end of a file upload: success with a FileName, or failure with an
 * ErrorMessage and, when one is given, the Exception behind it.
 */
using System;

namespace Samples.Bookshelf.Admin
{
    internal class FileUploadEventArgs : EventArgs
    {
        /// <summary>
        /// Private setters mean only the factory methods fill these; members a factory does not set
        /// keep their defaults, such as a null FileName on failure.
        /// </summary>
        public bool Success { get; private set; }
        public Exception Error { get; private set; }
        public string ErrorMessage { get; private set; }
        public string FileName { get; private set; }

        public static FileUploadEventArgs CreateUploadSucceded(string fileName)
        {
            return new FileUploadEventArgs
            {
                Success = true,
                FileName = fileName
            };
        }

        public static FileUploadEventArgs CreateUploadFailed(string errorMessage)
        {
            return new FileUploadEventArgs
            {
                Success = false,
                ErrorMessage = errorMessage
            };
        }

        public static FileUploadEventArgs CreateUploadFailed(Exception exception)
        {
            // Reuses the string overload, so ErrorMessage is the exception's Message.
            FileUploadEventArgs eventArgs = CreateUploadFailed(exception.Message);
            eventArgs.Error = exception;

            return eventArgs;
        }
    }
}
