/*
 * Writes plain messages, exceptions and the caller's call chain to the Windows event log under one
 * fixed source, registering that source under its own log on construction if no source by that
 * name exists yet.
 */
using System;
using System.Diagnostics;


namespace UCBioBSP
{

    class log
    {
        const string LOG_NAME = "USBio_LOG";
        const string SOURCE = "USBio";


        public log()
        {

            // A source that is already registered keeps whatever log it was registered to, so
            // entries may not land in LOG_NAME.
            if (!EventLog.SourceExists(SOURCE))
                EventLog.CreateEventSource(SOURCE, LOG_NAME);
        }

        public void WriteEntry(string input, EventLogEntryType entryType)
        {
            EventLog.WriteEntry(SOURCE, input, entryType);
        }

        public void WriteEntry(string input)
        {
            WriteEntry(input, EventLogEntryType.Information);
        }
        public void WriteEntryStack(string inicio)
        {
   
            // Skipping one frame leaves this method out, so the trace starts at its caller.
            System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace(1, true);
            System.Diagnostics.StackFrame[] stackFrames = stackTrace.GetFrames();
            // The header is the time to microseconds plus the marked text, e.g. "14:05:09.123456
            // --->start<---", followed by one indented method signature per frame.
            string log = DateTime.Now.ToString("HH:mm:ss.ffffff") + "  --->"+ inicio + "<---";

            foreach (System.Diagnostics.StackFrame frame in stackFrames)                         
                  log = log + System.Environment.NewLine +"  "+ frame.GetMethod();
            
            WriteEntry(log, EventLogEntryType.Information);
        }

        public void WriteEntry(Exception ex)
        {
            WriteEntry(ex.ToString(), EventLogEntryType.Error);
        }

    }
}
