/*
 * Converts a text readout into event log items. Convert reads lines until the end of the stream or
 * a line that is exactly "!", passes each line to ParseLine and keeps the non-null results. The
 * base ParseLine returns null, so this class alone yields an empty array and a subclass must
 * override it.
 */
using System.Collections.Generic;
using System.IO;
using SOLSALIA.Metering.Base.Data;

namespace SOLSALIA.Metering.DRATEVEX.Dvs74.Conversion
{
    public class EventLogConversionBase
    {
        public virtual EventLogItem[] Convert(MemoryStream stream)
        {
            // CountLines only sizes the list. It sets the stream position to 0 before and after
            // counting, so parsing always starts at the beginning of the stream, whatever the
            // caller's position was.
            List<EventLogItem> list = new List<EventLogItem>(CountLines(stream));
            StreamReader reader = new StreamReader(stream);
            while (true)
            {
                string currentLine = reader.ReadLine();
                if (currentLine == null || currentLine == "!")
                    break;
                var result = ParseLine(currentLine);
                if (result != null)
                    list.Add(result);
            }
            return list.ToArray();
        }

        protected virtual EventLogItem ParseLine(string currentLine)
        {
            return null;
        }

        protected int CountLines(MemoryStream stream)
        {
            stream.Position = 0;
            StreamReader reader = new StreamReader(stream);
            int count = 0;
            while (true)
            {
                string line = reader.ReadLine();
                if (line == null || line == "!")
                {
                    stream.Position = 0;
                    return count;
                }

                count++;
            }
        }
    }
}
