// Stand-in for Xbox Live's GamerServices (Microsoft.Xna.Framework.GamerServices), which is not
// served. Billing and sign-in are not rebuilt: the game is always a trial (unpaid), nothing can
// be bought and nobody signs in. Only the test assembly can change that, through internal setters.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>A plain component: there is no live service to pump.</summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game Game) : base(Game)
        {
        }
    }

    public static class Guide
    {
        /// <summary>Always a trial: the stand-in answers unpaid.</summary>
        public static bool IsTrialMode { get; internal set; } = true;

        /// <summary>No system overlay ever opens.</summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>Nothing can be bought here.</summary>
        public static void ShowMarketplace(PlayerIndex Player)
        {
        }

        /// <summary>Nobody can sign in here.</summary>
        public static void ShowSignIn(int Panes, bool OnlineOnly)
        {
        }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get; }
    }

    public class SignedInGamer
    {
        public string Gamertag { get; internal set; }

        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
    }

    public class SignedInGamerCollection
    {
        readonly Dictionary<PlayerIndex, SignedInGamer> Gamers = new Dictionary<PlayerIndex, SignedInGamer>();

        /// <summary>The gamer signed in on that pad, or null.</summary>
        public SignedInGamer this[PlayerIndex Index]
        {
            get
            {
                SignedInGamer Gamer;
                return Gamers.TryGetValue(Index, out Gamer) ? Gamer : null;
            }
            internal set
            {
                Gamers[Index] = value;
            }
        }
    }

    public static class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();
    }
}
