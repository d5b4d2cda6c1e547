/*
 * Checks the logging classes against real files and against a writer the caller owns: MultiLogger
 * passing each message on to every logger added, a TextLogger that refuses messages once disposed,
 * and a TextLogger that is never disposed yet leaves the caller's writer usable.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using FairyEngine;
using Xunit;

namespace FairyEngine.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void MultiLoggerWritesALineToTheTextLogAndAnElementToTheXmlLog()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            string textFile = Path.Combine(folder, "game.log");
            string xmlFile = Path.Combine(folder, "game.xml");
            // MultiLogger is a singleton, so it is cleared first and cleared again after Dispose,
            // leaving no loggers behind for other tests.
            MultiLogger.Instance.Clear();
            MultiLogger.Instance.Add(new TextLogger(textFile));
            MultiLogger.Instance.Add(new XmlLogger(xmlFile));
            MultiLogger.Instance.Add(new NullLogger());

            MultiLogger.Instance.LogMessage(new LogMessage(LogLevel.Error, "disk full"));
            MultiLogger.Instance.LogMessage(new LogMessage(LogLevel.Stack, "at Main()"));
            // Dispose runs before the files are read, so anything the loggers still held is on
            // disk by then.
            MultiLogger.Instance.Dispose();
            MultiLogger.Instance.Clear();

            string[] lines = File.ReadAllLines(textFile);
            Assert.Equal(2, lines.Length);
            Assert.Contains("Error", lines[0]);
            Assert.EndsWith("disk full", lines[0]);
            XElement root = XDocument.Load(xmlFile).Root;
            Assert.Equal(new[] { "Error", "Stack" }, new[] { root.Elements().First().Name.LocalName, root.Elements().Last().Name.LocalName });
            Assert.Equal("at Main()", root.Element("Stack").Value);
            Assert.False(string.IsNullOrEmpty(root.Element("Error").Attribute("time").Value));
        }

        [Fact]
        public void ADisposedTextLoggerRefusesMoreMessages()
        {
            string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "game.log");
            TextLogger logger = new TextLogger(file);
            logger.Dispose();

            Assert.ThrowsAny<System.Exception>(() => logger.LogMessage(new LogMessage(LogLevel.Info, "late")));
        }

        [Fact]
        public void ATextLoggerLeftUndisposedLeavesTheCallersWriterOpen()
        {
            StringWriter writer = new StringWriter();
            // LogOnce is kept out of line, so the TextLogger is unreachable once it returns. The
            // collection and the finalizers can then run on it before the writer is used again,
            // and writing to a closed StringWriter would throw.
            LogOnce(writer);
            GC.Collect();
            GC.WaitForPendingFinalizers();

            writer.Write("more");
            Assert.EndsWith("first" + Environment.NewLine + "more", writer.ToString());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LogOnce(TextWriter writer)
        {
            new TextLogger(writer).LogMessage(new LogMessage(LogLevel.Info, "first"));
        }
    }
}
