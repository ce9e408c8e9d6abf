using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace XLstatLicenseManager.Utils
{
    /// <summary>
    /// Runs programs and waits for them without blocking the caller.
    /// </summary>
    public static class CommandLine
    {

        public class Output
        {
            public int ExitCode { get; set; }
            public string Stdout { get; set; }
        }


        /// <summary>
        /// Runs the program without a window and collects its standard output.
        /// </summary>
        public static Task<Output> RunAsync(string executable, params string[] args)
        {
            return Task.Run(() =>
            {
                var info = new ProcessStartInfo(executable, JoinArguments(args))
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true
                };
                using (var process = Process.Start(info))
                {
                    var stdout = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return new Output { ExitCode = process.ExitCode, Stdout = stdout };
                }
            });
        }

        /// <summary>
        /// Runs the program through the shell, which asks Windows for elevation when elevate is
        /// set, and returns its exit code.
        /// </summary>
        public static Task<int> RunViaShellAsync(string executable, string[] args, bool elevate = false)
        {
            return Task.Run(() =>
            {
                var info = new ProcessStartInfo(executable, JoinArguments(args))
                {
                    UseShellExecute = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                if (elevate)
                {
                    info.Verb = "runas";
                }
                using (var process = Process.Start(info))
                {
                    process.WaitForExit();
                    return process.ExitCode;
                }
            });
        }

        /// <summary>
        /// Quotes each argument the way Windows programs split their command line, so that one
        /// with spaces or quotes arrives whole.
        /// </summary>
        public static string JoinArguments(params string[] args)
        {
            return string.Join(" ", args.Select(Quote));
        }

        static string Quote(string arg)
        {
            if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '\n', '"' }) < 0)
            {
                return arg;
            }

            var quoted = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in arg)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Backslashes are doubled only where a quote follows them
                quoted.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                quoted.Append(c);
                backslashes = 0;
            }
            quoted.Append('\\', backslashes * 2);
            return quoted.Append('"').ToString();
        }

    }

}
