/*
 * Runs each phase decision of IXSHardAI on the seeded 2-player game from Kingdom.NewGame and
 * checks the request it sends through RecordingMessageManager. A choice counts as legal when it is
 * among those IXSBaseAI enumerates for the same state. Where the manager holds no game, requests
 * are only recorded, so comparing the game's state before and after shows whether the decision
 * left it unchanged. Where it holds one, requests are carried out through GameController and the
 * test checks the resulting board.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using garvoVo.Logic.IXS.AI;
using garvoVo.Logic.IXS.Controller;
using garvoVo.Logic.IXS.Model;
using Xunit;
using static garvoVo.Logic.IXS.Tests.Kingdom;

namespace garvoVo.Logic.IXS.Tests
{
    // each decision of IXSHardAI on a set-up 2-player game
    public class DecisionTests
    {
        [Fact]
        public void SetPricePhaseRequestsOneOfItsChoices()
        {
            var game = NewGame();
            // The second player to price; nobody has priced yet.
            var id = game.AwaitingInputFromPlayers[1];
            var messageManager = new RecordingMessageManager();
            new IXSHardAI(game).DoSetPricePhase(game, messageManager, id);
            Assert.Equal(new[] { "price" }, messageManager.Requests);
            // The prices count as legal only if they equal one list among all pricing choices.
            Assert.True(IXSBaseAI.listContainsIntList(IXSBaseAI.GetAllSetPricePhaseChoices(game, id), messageManager.Prices));
        }

        [Fact]
        public void PurchasingPhaseRequestsOneOfItsChoicesAndLeavesTheGame()
        {
            var game = NewGame();
            var ai = new IXSHardAI(game);
            var id = game.AwaitingInputFromPlayers[0];
            // the tiles valued, then cheap prices so that there is something to buy
            ai.DoSetPricePhase(game, new RecordingMessageManager(), id);
            PriceAll(game);
            // Snapshot once pricing has ended, taken before the decision.
            string before = RoundTests.State(game);

            var messageManager = new RecordingMessageManager();
            Assert.Equal(3, IXSBaseAI.GetAllPurchasingPhaseChoices(game, id).Count);
            ai.DoPurchasingPhase(game, messageManager, id);
            Assert.Equal(new[] { "purchase" }, messageManager.Requests);
            Assert.Contains(messageManager.Purchase, IXSBaseAI.GetAllPurchasingPhaseChoices(game, id));
            // The manager holds no game, so the purchase is not carried out, and an equal state
            // shows the search itself changed nothing.
            Assert.Equal(before, RoundTests.State(game));
        }

        [Fact]
        public void ConstructionPhasePlacesBothTilesAndEndsTheTurn()
        {
            var game = NewGame();
            PriceAll(game);
            BuyNothing(game);
            var id = game.AwaitingInputFromPlayers[0];
            var player = game.Players[id];
            var ai = new IXSHardAI(game);
            // With game set, each request is carried out, so TilesToPlace shrinks after every
            // placement.
            var messageManager = new RecordingMessageManager() { game = game };

            // After PriceAll and BuyNothing the player holds its two unsold tiles, priced 2 and 1,
            // to place.
            var choices = IXSBaseAI.GetAllConstructionPhaseChoices(game, id, player.TilesToPlace);
            ai.DoConstructionPhase(game, messageManager, id, player.TilesToPlace);
            Assert.True(IXSBaseAI.listContainsConstructionOrder(choices, messageManager.Places[0]));

            // the second tile: the order kept from the search, legal beside the first
            choices = IXSBaseAI.GetAllConstructionPhaseChoices(game, id, player.TilesToPlace);
            ai.DoConstructionPhase(game, messageManager, id, player.TilesToPlace);
            Assert.True(IXSBaseAI.listContainsConstructionOrder(choices, messageManager.Places[1]));
            Assert.Empty(player.TilesToPlace);

            ai.DoEndTurn(game, messageManager, id);
            Assert.Equal(new[] { "place", "place", "end" }, messageManager.Requests);
            Assert.DoesNotContain(id, game.AwaitingInputFromPlayers);
            // EndTurn carried out the orders, so board cell 37 * y + x now holds each placed tile.
            Assert.All(messageManager.Places, o => Assert.Equal(o.TileId, game.Players[id].Tiles[37 * o.YPos + o.XPos]));
        }

        [Fact]
        public void TilesThatFitNowhereLeaveTheGame()
        {
            var game = NewGame();
            PriceAll(game);
            BuyNothing(game);
            var id = game.AwaitingInputFromPlayers[0];
            var player = game.Players[id];
            // water tiles, and pasture all around the castle
            player.TilesToPlace.ForEach(t => Tile(game, t, "WWWWW,00000,0000,,"));
            // The four cells beside the castle at (18, 18) are taken by pasture tiles, built
            // directly through TileController.
            foreach (var (x, y, tileId) in new[] { (17, 18, 60), (19, 18, 61), (18, 17, 62), (18, 19, 63) })
            {
                Build(game, player, Tile(game, tileId, "PPPPP,00000,0000,,"), x, y);
            }
            var ai = new IXSHardAI(game);
            var messageManager = new RecordingMessageManager() { game = game };
            ai.DoConstructionPhase(game, messageManager, id, player.TilesToPlace);
            ai.DoConstructionPhase(game, messageManager, id, player.TilesToPlace);
            // Each tile is answered with x -1, so PlaceTile drops it without an order.
            Assert.All(messageManager.Places, o => Assert.Equal(-1, o.XPos));
            Assert.Empty(player.TilesToPlace);
            Assert.Empty(player.TilePlacementOrders);
        }

        [Fact]
        public void SimultaneousMonteCarloRequestsOneOfItsChoicesAfterAnotherHasPriced()
        {
            var game = NewGame();
            // The first player's prices are applied, so only the other player is awaited and index
            // 0 now names it.
            GameController.SetPrice(game, game.AwaitingInputFromPlayers[0], new List<int> { 1, -1, 4 });
            var id = game.AwaitingInputFromPlayers[0];
            var messageManager = new RecordingMessageManager();
            // The manager holds no game, so the chosen prices are only recorded.
            new IXSHardAI(game).SimultaneousMonteCarlo(game, messageManager, id);
            Assert.Equal(new[] { "price" }, messageManager.Requests);
            Assert.True(IXSBaseAI.listContainsIntList(IXSBaseAI.GetAllSetPricePhaseChoices(game, id), messageManager.Prices));
        }

        [Fact]
        public void ValuingWithAnOrderGivenLeavesTheGameAsItWas()
        {
            var game = NewGame();
            PriceAll(game);
            BuyNothing(game);
            var id = game.AwaitingInputFromPlayers[0];
            var player = game.Players[id];
            // The first enumerated order is given but not carried out, so it waits in
            // TilePlacementOrders.
            var order = IXSBaseAI.GetAllConstructionPhaseChoices(game, id, player.TilesToPlace)[0];
            GameController.PlaceTile(game, id, order.TileId, order.XPos, order.YPos, order.Orientation);
            int remaining = player.TilesToPlace.Single();
            string before = RoundTests.State(game);

            // One row per player in sorted-id order, one entry per tile id.
            var values = game.PlayerGuidsSorted.Select(p => new double[game.LandscapeTiles.Count]).ToArray();
            var best = game.PlayerGuidsSorted.Select(p => new ConstructionOrder[game.LandscapeTiles.Count]).ToArray();
            IXSBaseAI.calculateValueOfAllPieces(game, ref values, ref best, id, 0, new AIMessageManager() { game = game });

            // Rows follow PlayerGuidsSorted, not PlayerOrder.
            int index = game.PlayerGuidsSorted.IndexOf(id);
            Assert.NotEqual(0, values[index][remaining]);
            // valued with the ordered tile on the board: its cell is taken
            Assert.False(best[index][remaining].XPos == order.XPos && best[index][remaining].YPos == order.YPos);
            // An equal state shows the valuing left hand, board and pending order as they were.
            Assert.Equal(before, RoundTests.State(game));
        }
    }
}
