/*
 * Authorization failure carrying a Type and a Display text, which also becomes Message, with no
 * inner exception.
 */
using System;

namespace VelroLor.Core.CustomException
{
    public class AuthorizationException : ALDENORException
    {
        /// <summary>
        /// Leaves Display null and Type at its default value.
        /// </summary>
        public AuthorizationException()
        {
        }

        public AuthorizationException(AuthorizationExceptionType type, string display) : base(display, null)
        {
            _type = type;
            _display = display;
        }

        private string _display;
        private AuthorizationExceptionType _type;

        #region Properties
        /// <summary>
        /// Setting Display afterwards leaves Message unchanged, since Message was fixed at
        /// construction.
        /// </summary>
        public string Display { get { return _display; } set { _display = value; } }
        public AuthorizationExceptionType Type { get { return _type; } set { _type = value; } }
        #endregion Properties
    }
}
