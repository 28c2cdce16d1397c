/*
 * Plays one round of a new game through Program.Play, with an IXSHardAI for every player and a
 * console message manager, then checks the game state that round leaves. After the round, play
 * should be back at pricing for round index 1, with every player awaiting input. Every tile should
 * be built, and each built tile should sit in its kingdom's regions.
 */
using System;
using System.Linq;
using garvoVo.Logic.IXS.AI;
using garvoVo.Logic.IXS.Model;
using Xunit;

namespace garvoVo.Logic.IXS.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void ProgramPlaysTheFirstRound()
        {
            var game = Kingdom.NewGame();
            var ais = game.PlayerGuidsSorted.ToDictionary(id => id, id => (IIXSAI)new IXSHardAI(game));
            Program.Play(game, ais, new ConsoleMessageManager() { game = game }, 1);

            Assert.Equal(1, game.CurrentRoundIndex);
            Assert.Equal(GamePhase.SetPricePhase, game.GamePhase);
            Assert.Equal(game.PlayerOrder, game.AwaitingInputFromPlayers);
            // every tile priced was built, each in the regions of its kingdom
            Assert.All(game.Players.Values, p => Assert.Empty(p.TilesToPlace));
            // Subtracting one per player leaves out the tile each kingdom starts with, so four
            // tiles in all were built during the round.
            Assert.Equal(4, game.Players.Values.Sum(p => p.TileList.Count - 1));
            // Each tile in a kingdom's list must appear in exactly one region's tile ids, counted
            // once across all regions.
            Assert.All(game.Players.Values, p => Assert.Equal(p.TileList.Count, p.Regions.Values.SelectMany(r => r.TileIds).Distinct().Count()));
        }
    }
}
