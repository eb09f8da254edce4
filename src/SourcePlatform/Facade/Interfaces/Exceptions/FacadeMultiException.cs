/*
 * An exception that bundles per-key failures under one fixed message. It keeps the dictionary
 * reference it was given rather than a copy, so later changes to that dictionary show through
 * Exceptions.
 */
using System;
using System.Collections.Generic;

namespace Quest.Schema.Common.Facade.Interfaces.Exceptions
{
    public sealed class FacadeMultiException<T> : Exception
    {
        readonly IDictionary<T, Exception> m_exceptions;

        public FacadeMultiException(IDictionary<T, Exception> exceptions)
            : base("The operation failed on some work databases.")
        {
            m_exceptions = exceptions;
        }

        public IDictionary<T, Exception> Exceptions
        {
            get { return m_exceptions; }
        }
    }
}
