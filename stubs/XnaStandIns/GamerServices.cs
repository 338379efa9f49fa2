// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices (sign-in, trial, marketplace), which
// MonoGame does not have. It is a billing service stand-in: it answers unpaid. Trial mode is on,
// the marketplace sells nothing, and only a test's own call to SimulateTrialMode turns the trial
// off.
using System;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }

    public static class Guide
    {
        static bool simulateTrialMode = true;

        public static bool IsTrialMode { get { return simulateTrialMode; } }

        /// <summary>
        /// For tests only: no start, setting or part of the game sets it.
        /// </summary>
        public static bool SimulateTrialMode
        {
            get { return simulateTrialMode; }
            set { simulateTrialMode = value; }
        }

        /// <summary>
        /// No guide overlay exists here, so it never shows.
        /// </summary>
        public static bool IsVisible { get { return false; } }

        /// <summary>
        /// There is no marketplace here: nothing is shown and nothing is bought.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Marketplace stand-in: nothing can be bought here (player " + player + ").");
        }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get { return true; } }
    }

    public class SignedInGamer
    {
        public readonly GamerPrivileges Privileges = new GamerPrivileges();
    }

    public class SignedInGamerCollection
    {
        static readonly SignedInGamer playerOne = new SignedInGamer();

        /// <summary>
        /// Player one is signed in; no other player is.
        /// </summary>
        public SignedInGamer this[PlayerIndex index] { get { return index == PlayerIndex.One ? playerOne : null; } }
    }

    public static class Gamer
    {
        public static readonly SignedInGamerCollection SignedInGamers = new SignedInGamerCollection();
    }
}
