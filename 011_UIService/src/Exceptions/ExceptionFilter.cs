/*
 * Catches exceptions thrown from MVC actions, logs each one with its message and stack trace, and
 * answers with the shared generic 500 JSON reply.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using UIService.Utils;

namespace UIService.Exceptions
{
    public class ExceptionFilter : IExceptionFilter
    {
        private readonly ILogger<ExceptionFilter> _logger;

        public ExceptionFilter(ILogger<ExceptionFilter> logger)
        {
            _logger = logger;
        }

        public void OnException(ExceptionContext context)
        {
            _logger.LogError(context.Exception, "EXCEPTION catch by ExceptionFilter: {0}\n{1}", context.Exception.Message, context.Exception.StackTrace);
            // Assigning a Result makes MVC treat the exception as handled, so the client gets only
            // this generic text.
            context.Result = JsonResponses.InternalException();
        }
    }
}
