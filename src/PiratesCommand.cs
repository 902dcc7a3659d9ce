/*
 * Adds two console commands that spawn pirates on demand through the local player's SeaThreats
 * component. One class serves both: the constructor flag picks name, help text and ship count, and
 * Register adds one instance of each.
 */
using Jotunn.Entities;
using Jotunn.Managers;

namespace Corvette
{
    /// <summary>corvette_pirates / corvette_invasion: manual trigger for testing the sea threats.</summary>
    public class PiratesCommand : ConsoleCommand
    {
        private readonly bool m_invasion;
        public PiratesCommand(bool invasion) { m_invasion = invasion; }

        public override string Name => m_invasion ? "corvette_invasion" : "corvette_pirates";
        public override string Help => m_invasion
            ? "Spawn a pirate invasion around you (needs deep water nearby)."
            : "Spawn one pirate longship near you (needs deep water nearby).";
        public override bool IsCheat => true;

        /// <summary>
        /// The message says "requested" even when no deep water is found, because ForcePirates
        /// reports that result on screen itself. When InvasionShips is 1 or less, the invasion
        /// command takes the single-ship path.
        /// </summary>
        public override void Run(string[] args)
        {
            Player player = Player.m_localPlayer;
            SeaThreats st = player != null ? player.GetComponent<SeaThreats>() : null;
            if (st == null)
            {
                Console.instance.Print("Corvette: no local player.");
                return;
            }
            st.ForcePirates(m_invasion ? CorvettePlugin.InvasionShips.Value : 1);
            Console.instance.Print("Corvette: " + (m_invasion ? "pirate invasion" : "pirate longship") + " requested.");
        }

        public static void Register()
        {
            CommandManager.Instance.AddConsoleCommand(new PiratesCommand(false));
            CommandManager.Instance.AddConsoleCommand(new PiratesCommand(true));
        }
    }
}
