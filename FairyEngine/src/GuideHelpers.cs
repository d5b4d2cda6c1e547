/*
 * Wraps the XNA Guide for the trial and marketplace features. IsTrialMode reads a cached flag that
 * stays true until CheckTrialMode copies Guide.IsTrialMode into it. ShowMarketplace opens the
 * marketplace for Player, and if that call throws it shows an on-screen confirmation message
 * instead.
 */
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;

namespace FairyEngine
{
    public static class GuideHelpers
    {
        public static bool IsTrialMode { get { return isTrialMode; } }
        private static bool isTrialMode = true;

        private static string[] marketplaceError =
        {
            "You need to be logged in",
            "with an XBox Live gamertag",
            "in order to access",
            "the XBox marketplace."
        };

        public static void CheckTrialMode()
        {
            isTrialMode = Guide.IsTrialMode;
        }

        public static PlayerIndex Player = PlayerIndex.One;
        public static void ShowMarketplace()
        {
            try
            {
                Guide.ShowMarketplace(Player);
            }
            catch
            {
                // Empty callback, because closing the message needs no follow-up.
                ConfirmationCallback marketplaceErrorClosed = delegate(object[] obj) { };
                GameScreenManager.Instance.RequestConfirmation(marketplaceError, null,
                    null, marketplaceErrorClosed, null, null);
            }
        }
    }
}
