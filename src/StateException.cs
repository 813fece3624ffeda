/*
 * An exception that carries a State, so a catch block can read the error code and description. The
 * shorter constructors chain to the three-argument one, taking the message from the state and
 * passing no inner exception.
 */
using System;

namespace BraroLin.TSC.Exceptions
{
    public class StateException : Exception
    {
        #region Свойства

        public State State { get; private set; }

        #endregion

        #region Конструкторы и методы

        /// <summary>
        /// The state must not be null, because its description is read before the base constructor
        /// runs.
        /// </summary>
        public StateException(State state)
            : this(state, state.ErrorDescription)
        {
        }

        public StateException(State state, string message)
            : this(state, message, null)
        {
        }

        public StateException(State state, string message, Exception inner)
            : base(message, inner)
        {
            State = state;
        }

        #endregion
    }
}
