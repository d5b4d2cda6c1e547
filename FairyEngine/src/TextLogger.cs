using System;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Audio;

namespace FairyEngine
{
  /// <summary>
  /// Logger writing messages to a text writer
  /// </summary>
  public class TextLogger : ILogger, IDisposable
  {
    private TextWriter writer;
    private bool disposed = false;

    /// <summary>
    /// Log to the given writer
    /// </summary>
    /// <param name="writer"></param>
    public TextLogger(TextWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException("writer");
      this.writer = writer;
      // The caller owns the writer, so no finalizer may flush or close it.
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Log to the given file
    /// </summary>
    /// <param name="filename"></param>
    public TextLogger(string filename)
    {
      if (String.IsNullOrEmpty(filename))
        throw new ArgumentException("'filename' can not be null or empty");
      var streamWriter = new StreamWriter(filename);
      // Finalization order between objects is not defined, so the stream and writer finalizers are
      // suppressed; this keeps the file open until this logger's finalizer has flushed and closed
      // it.
      GC.SuppressFinalize(streamWriter.BaseStream);
      GC.SuppressFinalize(streamWriter);
      this.writer = streamWriter;
    }

    ~TextLogger()
    {
      Dispose(true);
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Dispose 
    /// </summary>
    /// <param name="disposing"></param>
    protected virtual void Dispose(bool disposing)
    {
      // Repeated Dispose calls do nothing after the first.
      if (!this.disposed)
      {
        if (disposing)
        {
          if (this.writer != null)
          {
            this.writer.Flush();
            this.writer.Close();
            this.writer.Dispose();
          }
        }
        // Once disposed, the writer is null, so LogMessage and LogEmptyLine throw.
        this.writer = null;

        disposed = true;
      }
    }

    public void LogMessage(LogMessage message)
    {
      writer.WriteLine(message.TextString);
      // Flushing every message gets it to the file even if the logger is never disposed.
      writer.Flush();

    }

    public void LogEmptyLine()
    {
      writer.WriteLine("");
      writer.Flush();

    }
  }
}
