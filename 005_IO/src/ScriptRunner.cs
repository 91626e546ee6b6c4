/*
 * Runs external programs and scripts as child processes without a shell. Each goes through one
 * private Run, which starts the process on a pool thread, waits for exit and logs the start, any
 * failure and the exit code. The public methods differ only in what they hand back: nothing, the
 * exit code, captured standard output, or a CommandResponse judged against an expected exit code.
 * The sudo and dotnet variants are built on these. Each process is created in a using block and
 * disposed once the wait ends.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Linq;
using System.Text;
using Microsoft.Extensions.Logging;
using Models;

namespace IO
{
    public static class ScriptRunner
    {
        private const string DotNetExe = "/opt/dotnet/dotnet";

        /// <summary>
        /// Start failures and exit-code read errors propagate; a non-zero exit code is only logged.
        /// </summary>
        public static async Task Run(string path, string args, ILogger logger = null)
        {
            using(var process = MakeProcess(path, args))
            {
                await Run(process, logger);
            }
        }

        /// <summary>
        /// Returns -1 when the process cannot start or its exit code cannot be read.
        /// </summary>
        public static async Task<int> ExitCode(string path, string args = null, ILogger logger = null)
        {
            using(var process = MakeProcess(path, args))
            {
                try
                {
                    await Run(process, logger);
                    return process.ExitCode;
                }
                catch(Exception)
                {
                    return -1;
                }
            }
        }

        public static async Task<string> StandardOut(string path, string args, ILogger logger = null)
        {
            var output = new StringBuilder();

            using(var process = MakeProcess(path, args))
            {
                // Lines arrive without their newlines and are joined with no separator, so output
                // a then b gives ab; the final null Data appends nothing.
                process.OutputDataReceived += (sender, e) => output.Append(e.Data);

                try
                {
                    await Run(process, logger, readStdOut: true);
                }
                catch(Exception) { }
            }

            // Any failure is swallowed, so the result is whatever was read, possibly empty.
            return output.ToString();
        }

        /// <summary>
        /// Never throws for a failed run: a start failure or an exit code other than
        /// expectedExitCode becomes a failed response carrying the same text that is logged.
        /// </summary>
        public static async Task<CommandResponse> RunScript(string path, string args = null, ILogger logger = null, int expectedExitCode = 0)
        {
            using(var process = MakeProcess(path, args))
            {
                try
                {
                    await Run(process, logger);

                    if(process.ExitCode == expectedExitCode)
                        return CommandResponse.Succeeded();

                    logger?.LogError($"Script \"{path} {args}\" returned exit code {process.ExitCode} instead of {expectedExitCode}");
                    return CommandResponse.Failed($"Script \"{path} {args}\" returned exit code {process.ExitCode} instead of {expectedExitCode}");
                }
                catch(Exception error)
                {
                    logger?.LogError("Exception while running script \"" + path + " " + args + "\": " + error.Message);
                    return CommandResponse.Failed("Exception while running script \"" + path + " " + args + "\": " + error.Message);
                }
            }
        }

        public static Task<CommandResponse> RunRootScript(string path, string args, ILogger logger = null, int expectedExitCode = 0)
        {
            // Only path is quoted, so spaces in args still split them: path /a b.sh with args x y
            // runs sudo with the arguments /a b.sh, x and y.
            return RunScript("sudo", "\"" + path + "\" " + args, logger, expectedExitCode);
        }

        public static Task DotNetRun(string dll, ILogger logger = null)
        {
            return Run(DotNetExe, dll, logger);
        }

        public static Task<int> DotNetExitCode(string dll, ILogger logger = null)
        {
            return ExitCode(DotNetExe, dll, logger);
        }

        private static Process MakeProcess(string path, string args)
        {
            var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = path,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                },
            };

            if(args != null)
                process.StartInfo.Arguments = args;

            return process;
        }

        private static Task Run(Process process, ILogger logger, bool readStdOut = false, bool readStdErr = false)
        {
            return Task.Run(() =>
            {
                try
                {
                    // Output events are raised only for redirected streams, which needs the
                    // UseShellExecute false set in MakeProcess.
                    process.EnableRaisingEvents = readStdOut | readStdErr;
                    process.StartInfo.RedirectStandardOutput = readStdOut;
                    process.StartInfo.RedirectStandardError = readStdErr;

                    process.Start();

                    // Asynchronous reading can begin only after Start, and the parameterless
                    // WaitForExit below also waits for redirected output to end, so StandardOut
                    // has every line when this task completes.
                    if(readStdOut)
                        process.BeginOutputReadLine();

                    if(readStdErr)
                        process.BeginErrorReadLine();
                }
                catch(Exception error)
                {
                    logger?.LogInformation(error, "Script \"" + process.StartInfo.FileName + " " + process.StartInfo.Arguments + "\" could not start");
                    throw;
                }

                logger?.LogInformation("Script \"" + process.StartInfo.FileName + " " + process.StartInfo.Arguments + "\" has started");

                // Blocks the pool thread until the child exits, with no timeout.
                process.WaitForExit();

                try
                {
                    var exitCode = process.ExitCode;
                    var message = $"Script \"{process.StartInfo.FileName} {process.StartInfo.Arguments}\" exited with code {exitCode}";

                    if(exitCode != 0)
                        logger?.LogWarning(message);
                    else
                        logger?.LogInformation(message);
                }
                catch(Exception error)
                {
                    logger?.LogError(error, "Exception raised getting process exit code");
                    throw;
                }
            });
        }
    }
}
