/*
 * Exception types that carry only a message, so callers can catch bad configuration, failed sends
 * and the two failure kinds separately; ConfigurationException derives from nothing and has no
 * members, so it cannot be thrown.
 */
using System;

namespace IO.Exceptions
{
    public class ConfigurationException
    {

    }

    public class BadConfigurationException : Exception
    {
        public BadConfigurationException(string message) : base(message)
        {
        }
    }

    public class FailedSafeException : Exception
    {
        public FailedSafeException(string message) : base(message)
        {
        }
    }

    public class FailedDeadlyException : Exception
    {
        public FailedDeadlyException(string message) : base(message)
        {
        }
    }

    public class SendMessageException : Exception
    {
        public SendMessageException(string message) : base(message)
        {
        }
    }
}
