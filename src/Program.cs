/*
 * Terminates every running process named EnduranceGamingProcess or EnduranceGamingProcess-UR and
 * logs entry, each kill attempt and exit. Main first reads an optional -logfile path from the
 * arguments. Each message then goes through LogToFileAndETW, which appends a timestamped line to
 * that file when a path was given and writes the same text as an ETW message event.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Diagnostics.Eventing;
using System.ComponentModel;

namespace CloseEnduranceGamingProcess
{
    class Program
    {
        static EventProvider ETW = new EventProvider(new Guid(@"{402955b8-0543-48f0-852d-c71c439bcf23}"));

        /// <summary>
        /// Stays empty unless -logfile supplies a path, and empty means file logging is skipped.
        /// </summary>
        static string LogFileName = "";

        public static void LogToFileAndETW(string msg)
        {
            if (LogFileName != "") { 
                // The file is opened and disposed per message, so each line is written out before
                // the next kill attempt.
                using (StreamWriter sw = File.Exists(LogFileName) ? File.AppendText(LogFileName) : File.CreateText(LogFileName))
                {
                    sw.WriteLine($"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")} : {msg}");
                }
            }

            if(ETW != null)
            {
                ETW.WriteMessageEvent(msg, 0, 0);
            }
        }

        static void Main(string[] args)
        {
            if(args.Length > 0)
            {
                for (int i = 0; i < args.Length; i++) { 
                    if (args[i] == "-logfile")
                    {
                        // Takes the argument after -logfile. A trailing -logfile is ignored, and
                        // with "-logfile a.log -logfile b.log" the last one, b.log, wins.
                        ++i;
                        if (i < args.Length)
                        {
                            LogFileName = args[i];
                        }
                    }
                }
            }

            LogToFileAndETW($"CloseEnduranceGamingProcess : ENTER");
            Process[] localByName = Process.GetProcessesByName("EnduranceGamingProcess");
            foreach (Process p in localByName)
            {
                LogToFileAndETW($"CloseEnduranceGamingProcess : attempting to kill {p.Id}");
                // Kill is not awaited; a process that exits between enumeration and this call
                // or one that cannot be accessed makes Kill throw; that is caught and the loop goes on.
                try { p.Kill(); } catch (InvalidOperationException) { } catch (Win32Exception) { }
            }
            // The same kill loop runs for the -UR process name.
            localByName = Process.GetProcessesByName("EnduranceGamingProcess-UR");
            foreach (Process p in localByName)
            {
                LogToFileAndETW($"CloseEnduranceGamingProcess : attempting to kill {p.Id}");
                try { p.Kill(); } catch (InvalidOperationException) { } catch (Win32Exception) { }
            }
            LogToFileAndETW($"CloseEnduranceGamingProcess : EXIT");
        }
    }
}
