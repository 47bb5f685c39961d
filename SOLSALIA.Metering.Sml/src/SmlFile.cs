using System.Collections.Generic;
using System.IO;
using System.Linq;
using SOLSALIA.Metering.Sml.Messages;
using SOLSALIA.Metering.Sml.Streams;

namespace SOLSALIA.Metering.Sml
{
    /// <summary>
    /// Class for reading and writing SML files.
    /// </summary>
    public static class SmlFile
    {
        /// <summary>
        /// Reads the given SML files and all its messages.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static List<Message> Read(string filename)
        {
            // The whole file is loaded into memory before any message is parsed.
            return Read(new MemoryStream(File.ReadAllBytes(filename)));
        }

        /// <summary>
        /// Reads the data from the list and all its messages.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static List<Message> Read(IList<byte> data)
        {
            // The list is copied into a new array, so later changes to it do not affect parsing.
            return Read(new MemoryStream(data.ToArray()));
        }

        /// <summary>
        /// Reads the data from the stream and all its SML messages.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static List<Message> Read(MemoryStream stream)
        {
            SmlFileInputStream fileInput = new SmlFileInputStream(stream, true);
            List<Message> messages = new List<Message>();
            // Each pass reads one message, so the result keeps the messages in file order.
            while (!fileInput.EndOfFile)
            {
                Message inputMessage = new Message();
                inputMessage.Read(fileInput);
                messages.Add(inputMessage);
            }

            return messages;
        }

        /// <summary>
        /// Writes the given SML messages to the given SML file.
        /// </summary>
        /// <param name="messages"></param>
        /// <param name="filename"></param>
        /// <param name="optimizedTypeSize"></param>
        public static void Write(IList<Message> messages, string filename, bool optimizedTypeSize = true)
        {
            // An empty list returns early, so no file is created or overwritten.
            if (messages.Count == 0)
            {
                return;
            }

            // The file is built in memory first, so if encoding throws, the target file is left
            // untouched.
            MemoryStream buffer = new MemoryStream();
            Write(messages, buffer, optimizedTypeSize);
            File.WriteAllBytes(filename, buffer.ToArray());
        }

        /// <summary>
        /// Writes the given SML messages to the given SML file.
        /// </summary>
        /// <param name="messages"></param>
        /// <param name="optimizedTypeSize"></param>
        public static byte[] Write(IList<Message> messages, bool optimizedTypeSize = true)
        {
            if (messages.Count == 0)
            {
                // An empty list gives null, not an empty array, and callers must check for it.
                return null;
            }

            MemoryStream buffer = new MemoryStream();
            Write(messages, buffer, optimizedTypeSize);
            return buffer.ToArray();
        }

        /// <summary>
        /// Writes the given SML messages to the given SML file.
        /// </summary>
        /// <param name="messages"></param>
        /// <param name="stream"></param>
        /// <param name="optimizedTypeSize"></param>
        public static void Write(IList<Message> messages, Stream stream, bool optimizedTypeSize = true)
        {
            // An empty list writes nothing to the stream, not even the BeginFile and EndFile
            // framing.
            if (messages.Count == 0)
            {
                return;
            }

            SmlFileOutputStream outputFile = new SmlFileOutputStream(stream);
            // The messages are framed between BeginFile and EndFile, so this order must be kept.
            outputFile.BeginFile();
            foreach (Message message in messages)
            {
                message.Write(outputFile, optimizedTypeSize);
            }

            outputFile.EndFile();
        }
    }
}
