/*
 * Exception types for warnings, errors and script runs, each built from a message and an inner
 * exception, plus MultiException, which carries several exceptions together.
 */
using System;
using System.Collections.Generic;

namespace Quest.Schema.Common.Interfaces.Exceptions
{
    public class WarningException : Exception
    {
        public WarningException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    public class ErrorException : Exception
    {
        public ErrorException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    public class RunScriptException : Exception
    {
        public RunScriptException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    public class MultiException : Exception
    {
        readonly IList<Exception> m_exceptions;

        /// <summary>
        /// The base constructor gets no message, so Message holds the framework's default text. The
        /// details live only in Exceptions, and the list passed in is kept by reference, not
        /// copied.
        /// </summary>
        public MultiException(IList<Exception> exceptions)
        {
            m_exceptions = exceptions;
        }

        public IList<Exception> Exceptions
        {
            get { return m_exceptions; }
        }
    }
}
