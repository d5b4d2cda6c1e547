using System;

namespace PuzzleMaster
{
#if WINDOWS || XBOX
    static class Program
    {
        static void Main(string[] args)
        {
            try
            {
                string name = FairyEngine.FileHelpers.NewFilename("", "JigsawGuru", ".log");

                FairyEngine.MultiLogger.Instance.Add(new FairyEngine.TextLogger(name));


                using (var game = new PuzzleMaster())
                    game.Run();
            }
            catch (Exception e)
            {
                FairyEngine.MultiLogger.Instance.LogMessage(
                    new FairyEngine.LogMessage(
                        FairyEngine.LogLevel.Error, e.Message));

                string stackTrace = e.StackTrace;

                string[] stack = stackTrace.Split(Environment.NewLine.ToCharArray(), 
                    StringSplitOptions.RemoveEmptyEntries);

                foreach (var line in stack)
                {
                    FairyEngine.MultiLogger.Instance.LogMessage(
                        new FairyEngine.LogMessage(
                            FairyEngine.LogLevel.Stack, line));
                }

                throw;
            }

            FairyEngine.MultiLogger.Instance.Dispose();
        }
    }
#endif
}
