/*
 * Starts the built Host.dll with dotnet as a child process, using redirected input and output and
 * a fresh HOTFIX_DATA folder. It sends text commands (tree, click, quit) and collects everything
 * the process prints. RunHost finds the folder holding Hotfix.sln and keeps asking for the tree
 * until the consent popup shows. It then sends the commands, a last tree and quit, checks for a
 * clean exit and deletes the data folder. Tests read the part of the output after the last "GRoot
 * [GRoot]", which is the state after their commands.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>The start: the host runs Entry.Initialize and Entry.Startup to the login screen, which takes touches.</summary>
    public class StartupTests
    {
        /// <summary>
        /// Starts the host on fresh data, waits for the login screen's consent popup, then types
        /// <paramref name="commands"/> and quits; gives back all it printed.
        /// </summary>
        private static string RunHost(params string[] commands)
        {
            string root = AppContext.BaseDirectory;
            // Walks up from the test's output folder one directory at a time until it reaches the
            // folder holding Hotfix.sln.
            while (!File.Exists(Path.Combine(root, "Hotfix.sln")))
            {
                // BaseDirectory ends in a separator, and GetDirectoryName would return the same
                // folder without the trim.
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            // The configuration name comes from two folders up, for example bin/Debug/net10.0/
            // gives Debug. That name is used to build the path to the host's own build output.
            string configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            string host = Path.Combine(root, "host", "bin", configuration, "net10.0", "Host.dll");
            // On failure, the assertion message is the missing path.
            Assert.True(File.Exists(host), host);
            // A new folder for every run, so no run reads data left by another.
            string data = Path.Combine(Path.GetTempPath(), "hotfix-start-" + Guid.NewGuid().ToString("N"));

            // The path is quoted so that a space in it still reaches dotnet as one argument.
            var start = new ProcessStartInfo("dotnet", "\"" + host + "\"")
            {
                WorkingDirectory = root,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            start.Environment["HOTFIX_DATA"] = data;
            var output = new StringBuilder();
            // Output is read by the test thread while OutputDataReceived appends on another
            // thread, so both sides take the same lock.
            string Output()
            {
                lock (output)
                {
                    return output.ToString();
                }
            }
            using (Process process = Process.Start(start))
            {
                process.OutputDataReceived += (sender, e) =>
                {
                    lock (output)
                    {
                        output.AppendLine(e.Data);
                    }
                };
                // Output events fire only after asynchronous reading has started.
                process.BeginOutputReadLine();
                // The consent popup opens a moment after the login screen; the tree is asked for
                // until it shows.
                for (int i = 0; i < 100 && !Output().Contains("  PopupProtocol.Common [PopupWindow]"); i++)
                {
                    // Up to 100 tries 200 ms apart, about 20 s.
                    process.StandardInput.WriteLine("tree");
                    Thread.Sleep(200);
                }
                foreach (string command in commands)
                {
                    process.StandardInput.WriteLine(command);
                }
                // This last tree shows the state after the commands, which is why tests read from
                // the last "GRoot [GRoot]".
                process.StandardInput.WriteLine("tree");
                process.StandardInput.WriteLine("quit");
                // The host gets 60 s to exit and must return 0.
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
            }
            Directory.Delete(data, true);
            return Output();
        }

        [Fact]
        public void StartOpensTheLoginScreenAndItsConsentPopupClosesOnAgree()
        {
            string text = RunHost("click PopupProtocol.Common/PopupProtocol/agreeButton");

            Assert.Contains("  Login.Universal [GComponent]", text);
            Assert.Contains("      btnLoginWithCode [GButton]", text);
            // The popup appeared in one of the earlier trees; the last tree must not have it.
            Assert.Contains("  PopupProtocol.Common [PopupWindow]", text);
            string last = text.Substring(text.LastIndexOf("GRoot [GRoot]", StringComparison.Ordinal));
            Assert.Contains("  Login.Universal [GComponent]", last);
            Assert.DoesNotContain("PopupProtocol.Common", last);
        }

        [Fact]
        public void PasswordModeShowsThePasswordInputInPlaceOfTheCode()
        {
            string text = RunHost(
                "click PopupProtocol.Common/PopupProtocol/agreeButton",
                "click Login.Universal/loginInput/btnPasswordMode");

            string last = text.Substring(text.LastIndexOf("GRoot [GRoot]", StringComparison.Ordinal));
            // Carriage returns are removed so the match works with either line ending. The newline
            // straight after the type means no "hidden" marker follows inputPassword.
            Assert.Contains("      inputPassword [GTextInput]\n", last.Replace("\r", ""));
            Assert.Contains("      inputVeryfyCode [GTextInput] hidden", last);
            Assert.Contains("      btnLoginWithPwd [GButton] \"", last);
            Assert.Contains("      btnLoginWithCode [GButton] hidden", last);
        }
    }
}
