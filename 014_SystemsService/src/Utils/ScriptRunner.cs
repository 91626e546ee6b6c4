/*
 * Starts external programs and waits for them on a thread-pool task. Each public entry builds a
 * Process with MakeProcess, hands it to the private Run, and then reads the result its own way:
 * nothing, the exit code, collected standard output, or a CommandResponse comparing the exit code
 * with an expected one. RunRootScript runs the command through sudo, and the DotNet helpers run a
 * dll through a fixed dotnet path.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Models;

namespace SystemsService.Utils
{
    public static class ScriptRunner
    {
        private const string DotNetExe = "/opt/dotnet/dotnet";

        /// <summary>
        /// Exceptions from starting the process pass to the caller.
        /// </summary>
        public static async Task Run(string path, string args, ILogger logger = null)
        {
            using (var process = MakeProcess(path, args))
            {
                await Run(process, logger);
            }
        }

        /// <summary>
        /// Returns -1 when the process cannot start or its exit code cannot be read, which a caller
        /// cannot tell apart from a program that itself exits with -1.
        /// </summary>
        public static async Task<int> ExitCode(string path, string args = null, ILogger logger = null)
        {
            using (var process = MakeProcess(path, args))
            {
                try
                {
                    await Run(process, logger);
                    return process.ExitCode;
                }
                catch (System.Exception)
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Lines are appended with no separator, so lines "a", "b" and "c" give "abc". A failure to
        /// start is swallowed, and the method returns what was collected, which is then empty.
        /// </summary>
        public static async Task<string> StandardOut(string path, string args, ILogger logger = null)
        {
            var output = new StringBuilder();

            using (var process = MakeProcess(path, args))
            {
                process.OutputDataReceived += (sender, e) => output.Append(e.Data);

                try
                {
                    // Only standard output is redirected and read through events. The
                    // parameterless WaitForExit in Run also waits for the redirected output to
                    // reach its end, so the text is complete when this returns.
                    await Run(process, logger, true, false);
                }
                catch (System.Exception)
                {
                }
            }

            return output.ToString();
        }

        /// <summary>
        /// Start failures and exit code read errors become Failed with the exception message. A
        /// mismatching exit code, for example 1 when 0 is expected, becomes Failed with both codes.
        /// </summary>
        public static async Task<CommandResponse> RunScript(string path, string args = null, ILogger logger = null, int expectedExitCode = 0)
        {
            using (var process = MakeProcess(path, args))
            {
                try
                {
                    await Run(process, logger);

                    if (process.ExitCode == expectedExitCode)
                    {
                        logger?.LogInformation("Script '{0} {1}' finished successfully!", path, args);
                        return CommandResponse.Succeeded();
                    }

                    logger?.LogError($"Script \"{path} {args}\" returned exit code {process.ExitCode} instead of {expectedExitCode}");
                    return CommandResponse.Failed($"Script \"{path} {args}\" returned exit code {process.ExitCode} instead of {expectedExitCode}");
                }
                catch (Exception e)
                {
                    logger?.LogError("Exception while running script \"" + path + " " + args + "\": " + e.Message);
                    return CommandResponse.Failed("Exception while running script \"" + path + " " + args + "\": " + e.Message);
                }
            }
        }

        public static Task<CommandResponse> RunRootScript(string path, string args, ILogger logger = null, int expectedExitCode = 0)
        {
            // The path is wrapped in double quotes so a path with spaces stays one argument; args
            // are appended unquoted.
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

        /// <summary>
        /// Shell execution is off, so the file is started directly. With null args, Arguments keeps
        /// its default.
        /// </summary>
        private static Process MakeProcess(string path, string args)
        {
            var process = new Process()
            {
                StartInfo = new ProcessStartInfo()
                {
                    FileName = path,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };

            if (args != null)
                process.StartInfo.Arguments = args;

            return process;
        }

        /// <summary>
        /// Events are enabled only when a stream is read, and the redirect flags are set before
        /// Start so they take effect. Exit codes other than 0 are logged only as warnings, and
        /// callers decide what counts as failure.
        /// </summary>
        private static Task Run(Process process, ILogger logger, bool readStdOut = false, bool readStdErr = false)
        {
            return Task.Run(() =>
            {
                try
                {
                    process.EnableRaisingEvents = readStdOut || readStdErr;
                    process.StartInfo.RedirectStandardOutput = readStdOut;
                    process.StartInfo.RedirectStandardError = readStdErr;
                    process.Start();

                    if (readStdOut)
                    {
                        process.BeginOutputReadLine();
                    }

                    if (readStdErr)
                    {
                        process.BeginErrorReadLine();
                    }
                }
                catch (Exception e)
                {
                    logger?.LogInformation(e, "Script \"" + process.StartInfo.FileName + " " + process.StartInfo.Arguments + "\" could not start");
                    throw;
                }
                logger?.LogInformation("Script \"" + process.StartInfo.FileName + " " + process.StartInfo.Arguments + "\" has started");
                process.WaitForExit();
                try
                {
                    int code = process.ExitCode;
                    var message = string.Format("Script \"{0} {1}\" exited with code {2}",
                        process.StartInfo.FileName,
                        process.StartInfo.Arguments,
                        code);

                    if (code != 0)
                        logger?.LogWarning(message);
                    else
                        logger?.LogInformation(message);

                }
                catch (Exception e)
                {
                    logger?.LogError(e, "Exception raised getting process exit code");
                    throw;
                }
            });
        }
    }
}
