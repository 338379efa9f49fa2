// Replacement of the maker's library (Maximinus): trial state and purchase rights, read from
// the GamerServices stand-in.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Maximinus
{
    public static class Trial
    {
        public static bool IsTrial { get { return Guide.IsTrialMode; } }

        public static bool UserCanPurchase(PlayerIndex player)
        {
            SignedInGamer gamer = Gamer.SignedInGamers[player];
            return gamer != null && gamer.Privileges.AllowPurchaseContent;
        }

        public static bool IsTrialAndCanPurchase(PlayerIndex player)
        {
            return IsTrial && UserCanPurchase(player);
        }
    }
}
