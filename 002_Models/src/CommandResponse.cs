/*
 * Describes a command's outcome with two flags and an optional message; three factories build the
 * standard cases, and FromAll folds many sub-results into one.
 */
namespace Models
{
    /// <summary>
    /// Success and WorkDone are independent: UpToDate means success with no work done, while Failed
    /// still sets WorkDone to true.
    /// </summary>
    public class CommandResponse
    {
        public bool Success { get; set; }
        public bool WorkDone { get; set; }
        public string Message { get; set; }

        public static CommandResponse Succeeded() => new CommandResponse { Success = true, WorkDone = true, Message = null };
        public static CommandResponse UpToDate() => new CommandResponse { Success = true, WorkDone = false, Message = null };
        public static CommandResponse Failed(string message) => new CommandResponse { Success = false, WorkDone = true, Message = message };

        /// <summary>
        /// Return a response summarising the results of a set of sub-commands. It
        /// will be "successful" if all subcommands are, and if any did actual work
        /// </summary>
        public static CommandResponse FromAll(params CommandResponse[] resp)
        {
            // For example, three parts where one failed with message "x" yield "1 of 3 parts
            // failed:\n > x". An empty call yields UpToDate because no part did work.
            var failCount = 0;
            var doneWork = false;
            var errMessages = "";
            foreach (var each in resp)
            {
                if (!each.Success)
                {
                    failCount++;
                    errMessages += "\n > " + each.Message;
                }
                doneWork |= each.WorkDone;
            }
            // Failure outranks the work check, so a failed set always reports WorkDone true.
            if (failCount > 0)
            {
                return Failed($"{failCount} of {resp.Length} parts failed:{errMessages}");
            }
            else if (!doneWork)
            {
                return UpToDate();
            }
            else
            {
                return Succeeded();
            }
        }
    }
}
