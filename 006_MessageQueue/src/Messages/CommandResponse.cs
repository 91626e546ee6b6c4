namespace MessageQueue.Messages {
    /// <summary>
    /// Represents the result of a command done by the GalvodexServer or Pps3. 
    /// Is consumed primarily by the WebUI to display any command failures
    /// </summary>
    public struct CommandResponse {
        /// <summary>
        /// True if the command was successfull
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// True if an action was taken, false if the new value was the same as the old value (e.g ConfigState)
        /// </summary>
        public bool WorkDone { get; set; }
        /// <summary>
        /// Message to be displayed to the user if the command fails (success == false)
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// WorkDone is true for both success and failure; only UpToDate reports no work.
        /// </summary>
        public static CommandResponse Succeeded() {
            return new CommandResponse {
                Success = true,
                WorkDone = true,
                Message = null
            };
        }
        public static CommandResponse UpToDate() {
            return new CommandResponse {
                Success = true,
                WorkDone = false,
                Message = null
            };
        }
        public static CommandResponse Failed(string message) {
            return new CommandResponse {
                Success = false,
                WorkDone = true,
                Message = message
            };
        }
        /// <summary>
        /// Combines several results: any failure gives Failed; otherwise UpToDate only if no part
        /// did work. For example, 1 failure of 3 gives "1 of 3 parts failed:\n &gt; msg".
        /// </summary>
        public static CommandResponse FromAll(params CommandResponse[] resp) {
            int failedCount = 0;
            bool doneWork = false;
            string message = "";
            foreach(var command in resp) {
                if (!command.Success) {
                    failedCount++;
                    message += "\n > " + command.Message;
                }
                doneWork = doneWork || command.WorkDone;
            }
            // With an empty array nothing did work, so the result is UpToDate.
            if (failedCount > 0) {
                return Failed(failedCount + " of " + resp.Length + " parts failed:" + message);
            } else if (!doneWork) {
                return UpToDate();
            } else {
                return Succeeded();
            }
        }
    }
}
