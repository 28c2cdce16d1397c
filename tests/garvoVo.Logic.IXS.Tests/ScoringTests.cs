/*
 * Builds small kingdoms with the Kingdom helpers and checks the points ActionController gives
 * under each round scoring type. It covers region, object and road scorings, and the majority
 * scorings that compare players. It also covers scroll bonuses, and scorings that are enqueued and
 * carried out by DoFollowupAction. The last test checks that the hard AI's player evaluation stays
 * within a range under every scoring type.
 */
using System.Linq;
using garvoVo.Logic.IXS.AI;
using garvoVo.Logic.IXS.Controller;
using garvoVo.Logic.IXS.Model;
using garvoVo.Logic.IXS.Model.Actions;
using Xunit;
using static garvoVo.Logic.IXS.Tests.Kingdom;

namespace garvoVo.Logic.IXS.Tests
{
    public class ScoringTests
    {
        /// <summary>
        /// Scores one scoring type for one player, passing null as the last argument.
        /// </summary>
        private static int Score(RoundScoringType type, Game game, Player player)
        {
            return ActionController.GetScoreForRoundScoring(type, game, player, null);
        }

        [Fact]
        public void RegionScorings()
        {
            var game = NewGame();
            var player = First(game);
            // a mountain column of three, closed, beside the castle, holding two brochs
            Build(game, player, Tile(game, 40, "PPMPP,00100,0000,Broch:2,"), 17, 17);
            Build(game, player, Tile(game, 41, "MPMMM,01000,0000,Broch:4,"), 17, 18);
            Build(game, player, Tile(game, 42, "MPPPP,01111,0000,,"), 17, 19);
            // a lake with a ship and a lighthouse
            Build(game, player, Tile(game, 43, "PPPPW,00001,0000,Ship:4 Lighthouse:4,"), 19, 18);

            Assert.Equal(2, Score(RoundScoringType.RegionCompleted, game, player));
            Assert.Equal(3, Score(RoundScoringType.Points3, game, player));
            Assert.Equal(2, Score(RoundScoringType.CastleGroup, game, player));
            Assert.Equal(2, Score(RoundScoringType.Points2, game, player));
            Assert.Equal(3, Score(RoundScoringType.BrochsSet, game, player));
            Assert.Equal(3, Score(RoundScoringType.LongestLighthouseShip2, game, player));
        }

        [Fact]
        public void ObjectAndShapeScorings()
        {
            var game = NewGame();
            var player = First(game);
            Build(game, player, Tile(game, 40, "PPPPP,00000,0000,Sheep:4 Sheep:0,"), 19, 18);
            Build(game, player, Tile(game, 41, "PPPPP,00000,0000,Lighthouse:4 Broch:4,"), 18, 19);
            Build(game, player, Tile(game, 42, "PPPPP,00000,0000,Farm:4,"), 19, 19);
            Build(game, player, Tile(game, 43, "PPPPP,00000,0000,Cattle:4,"), 19, 20);
            // a sheep two cells from the farm
            Build(game, player, Tile(game, 44, "PPPPP,00000,0000,Sheep:4,"), 17, 18);

            Assert.Equal(2, Score(RoundScoringType.Squares, game, player));
            Assert.Equal(3, Score(RoundScoringType.Sheep, game, player));
            Assert.Equal(3, Score(RoundScoringType.FarmAnimals, game, player));
            Assert.Equal(5, Score(RoundScoringType.SetOfBuildings, game, player));
            // a line of three, a line of two, a lone tile
            Assert.Equal(3, Score(RoundScoringType.VirticalLines, game, player));
            // The extra argument is added once to the line score: 3 plus 1.9 is expected, compared
            // to six decimal places.
            Assert.Equal(3 + 1.9, ActionController.GetScoreForVerticalLines(game, player, null, 1.9), 6);
        }

        [Fact]
        public void RoadScorings()
        {
            var game = NewGame();
            var player = First(game);
            Build(game, player, Tile(game, 40, "PPPPP,00000,0101,Cattle:4 Cattle:0,"), 17, 18);
            Build(game, player, Tile(game, 41, "PPPPP,00000,0101,,"), 16, 18);
            Build(game, player, Tile(game, 42, "PPPPP,00000,0000,Cattle:4,"), 18, 17);

            Assert.Equal(4, Score(RoundScoringType.ConnectedCow, game, player));
            Assert.Equal(2, Score(RoundScoringType.NumberOfConnectedRoadTiles, game, player));
        }

        [Fact]
        public void MostScoringsGiveFiveAndTwoToEveryPlayer()
        {
            // Three players, so the majority scorings can give first, second and no place.
            var game = GameController.NewGame(3, 3);
            var players = game.PlayerOrder.Select(id => game.Players[id]).ToList();
            // The first player holds two whisky, the second one and the third none.
            Build(game, players[0], Tile(game, 40, "PPPPP,00000,0000,Whisky:4 Whisky:0,"), 17, 18);
            Build(game, players[1], Tile(game, 41, "PPPPP,00000,0000,Whisky:4,"), 17, 18);
            players[0].Gold = players[1].Gold = 7;
            players[2].Gold = 3;

            // The most whisky gives 5 and the second most gives 2.
            Assert.Equal(new[] { 5, 2, 0 }, players.Select(p => Score(RoundScoringType.MostWhisky, game, p)));
            // Tied first places each get 5, and the next player still gets 2.
            Assert.Equal(new[] { 5, 5, 2 }, players.Select(p => Score(RoundScoringType.MostGold, game, p)));
            // With no lighthouses or ships anywhere, all three tie and each gets 5.
            Assert.Equal(new[] { 5, 5, 5 }, players.Select(p => Score(RoundScoringType.LongestLighthouseShip, game, p)));

            // enqueued, it is carried out for every player
            game.RoundDescription.EnqueuedActions.Enqueue(new RoundScoring() { Id = 6, Type = RoundScoringType.MostWhisky });
            // The follow-up action takes the queued scoring and scores it for all players, not
            // only the one passed in.
            ActionController.DoFollowupAction(new IXSActionBase(), game, players[0], null);
            Assert.Empty(game.RoundDescription.EnqueuedActions);
            Assert.Equal(new[] { 5, 2, 0 }, players.Select(p => p.Score));
        }

        [Fact]
        public void ScrollsScoreTwiceInACompletedRegion()
        {
            var game = NewGame();
            var player = First(game);
            // two points a sheep on a lake, complete; one a sheep in an open pasture
            Build(game, player, Tile(game, 40, "PPPPW,00001,0000,Scroll:4 Sheep:0,Sheep:1:2"), 17, 18);
            Build(game, player, Tile(game, 41, "PPPPP,00000,0000,Scroll:4 Sheep:0 Sheep:1,Sheep:1:1"), 19, 18);
            // The two tiles' scroll bonuses differ, 12 against 3, as the comment above says.
            Assert.Equal(12, ActionController.GetScoreForScroll(game, player, 40));
            Assert.Equal(3, ActionController.GetScoreForScroll(game, player, 41));

            game.RoundDescription.EnqueuedActions.Enqueue(game.LandscapeTiles[40].BonusScore);
            game.RoundDescription.EnqueuedActions.Enqueue(game.LandscapeTiles[41].BonusScore);
            ActionController.DoFollowupAction(new IXSActionBase(), game, player, null);
            ActionController.DoFollowupAction(new IXSActionBase(), game, player, null);
            // Both queued bonuses, 12 and 3, go to the building player only, for 15.
            Assert.Equal(15, player.Score);
            Assert.Equal(0, game.Players[game.PlayerOrder[1]].Score);
        }

        [Fact]
        public void EvaluatePlayerAfterSetPricePhaseForAllScorings()
        {
            // Four sets of four consecutive ids cover scoring types 0 to 15, with each type's id
            // equal to its value.
            for (int set = 0; set < 4; set++)
            {
                var game = NewGame();
                game.RoundScorings = Enumerable.Range(4 * set, 4).Select(t => new RoundScoring() { Id = t, Type = (RoundScoringType)t }).ToList();
                var ai = new IXSHardAI(game);
                var messageManager = new RecordingMessageManager();
                // The AI should answer the pricing phase with exactly one price request.
                ai.DoSetPricePhase(game, messageManager, game.AwaitingInputFromPlayers[0]);
                Assert.Equal(new[] { "price" }, messageManager.Requests);
                foreach (var player in game.Players.Values)
                {
                    // After pricing, every player's evaluation must stay between -50 and 100 under
                    // each set of scorings.
                    Assert.InRange(ai.EvaluatePlayer(player), -50, 100);
                }
            }
        }
    }
}
