/*
 * Holds one log record: a text message or an exception, the method it came from, an optional
 * description and a category. One constructor takes an exception and the other takes a message;
 * whichever is not given stays null until its setter is used.
 */
using System;

namespace Zaldalin.Solsavan.Logger {
	public class LogInfo
	{
        /// <summary>
        /// Aliases share their target's value, so LogType.Error == LogType.Exception and LOG_INFO
        /// == Info; code comparing types cannot tell aliases apart.
        /// </summary>
        public enum LogType {
            Debug, Exception, Information,
            Warning, Start, Initialization, Performance, Web, ErrorLink, None,
            DEBUG = Debug, Verbose = Debug,
            Error = Exception, ERROR = Exception,
            Info = Information, INFO = Information, LOG = Information, Message = Information,
            WARNING = Warning,
            LOG_DEBUG = Debug, LOG_ERROR = Exception, LOG_INFO = Information
        }

        private String _message;

        public String Message
        {
            get { return _message; }
            set { _message = value; }
        }

        private String _method;

        public String Method
        {
            get { return _method; }
            set { _method = value; }
        }

        private String _description;

        public String Description
        {
            get { return _description; }
            set { _description = value; }
        }

        private LogType _type;

        public LogType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        private Exception _exception;

        public Exception Exception
        {
            get
            {
                return _exception;
            }
            set
            {
                _exception = value;
            }
        }

        /// <summary>
        /// Message stays null here, and Type is Information unless a type is passed, even though an
        /// exception is recorded.
        /// </summary>
        public LogInfo(Exception e, String method, LogType type = LogType.Information, String description = "") {
            Method = method;
            Type = type;
            Exception = e;
            Description = description;
        }

        /// <summary>
        /// Exception stays null for message records.
        /// </summary>
        public LogInfo(String message, String method, LogType type = LogType.Information, String description = "") {
            Type = type;
            Message = message;
            Method = method;
            Description = description;
        }
    }
}
