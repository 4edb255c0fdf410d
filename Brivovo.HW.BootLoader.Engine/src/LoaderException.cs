/*
 * Carries a boot loader failure cause as an enum alongside the usual message and inner exception.
 * It keeps that cause across binary serialization: GetObjectData writes it under the "_reason" key
 * and the private deserialization constructor reads it back.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Brivovo.HW.BootLoader.Engine
{
    [Serializable]
    public sealed class LoaderException : Exception
    {
        #region Classes, enums

        public enum ExceptionReason
        {
            None,
            UnexpectedException,
            NoResponse,
            BadCRC,
            Aborted,
            BadSignature
        }

        #endregion

        #region Fields, properties

        /// <summary>
        /// Stays None, the enum's zero value, when the parameterless or message-only constructors
        /// are used.
        /// </summary>
        private LoaderException.ExceptionReason _reason;

        public LoaderException.ExceptionReason Reason
        {
            get { return _reason; }
        }

        #endregion

        #region Constructor

        public LoaderException() {}

        public LoaderException(string message)
            : base(message) {}

        public LoaderException(string message, Exception exceptionInner)
            : base(message, exceptionInner) {}

        /// <summary>
        /// The reason's enum name becomes the message, so BadCRC gives the message "BadCRC".
        /// </summary>
        public LoaderException(LoaderException.ExceptionReason reason)
            : base(reason.ToString()) 
        {
            _reason = reason;
        }

        private LoaderException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _reason = (LoaderException.ExceptionReason)info.GetValue("_reason", typeof(LoaderException.ExceptionReason));
        }

        public LoaderException(LoaderException.ExceptionReason reason, Exception exceptionInner)
            : base(reason.ToString(), exceptionInner) 
        {
            _reason = reason;
        }

        /// <summary>
        /// The reason is added before the base data, and its key must match the one read in the
        /// deserialization constructor.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            info.AddValue("_reason", _reason);
            base.GetObjectData(info, context);
        }

        #endregion
    }
}
