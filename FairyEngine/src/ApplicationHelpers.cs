namespace FairyEngine
{
    /// <summary>
    /// Helper methods for e.g. application paths and names.
    /// </summary>
    public static class ApplicationHelpers
    {
        /// <summary>
        /// The short name of the application.
        /// </summary>
        public static string ApplicationShortName = "JigsawGuru";

        /// <summary>
        /// The long name of the application.
        /// </summary>
        public static string ApplicationLongName = "Jigsaw Guru";
    }
}
