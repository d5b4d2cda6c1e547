// Stand-in for Microsoft.Xna.Framework.GamerServices (Xbox Live: sign-in, marketplace, trial),
// which MonoGame does not have. Only the members the games call. Nobody can sign in here: the
// game runs as an unpaid trial, and the marketplace can't be reached.
using System;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Tests")]

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }

    public class GamerPrivilegeException : Exception
    {
        public GamerPrivilegeException(string message)
            : base(message)
        {
        }
    }

    public static class Guide
    {
        private static bool isTrialMode = true;

        /// <summary>
        /// True: the game is not bought. Only a test may set it.
        /// </summary>
        public static bool IsTrialMode
        {
            get { return isTrialMode; }
            internal set { isTrialMode = value; }
        }

        public static bool IsVisible
        {
            get { return false; }
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            throw new GamerPrivilegeException("No gamer profile is signed in on " + player + ".");
        }
    }
}
