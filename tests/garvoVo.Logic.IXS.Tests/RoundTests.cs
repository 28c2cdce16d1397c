/*
 * Tests a whole round through GameController: pricing, purchasing, building, ending turns, round
 * and final scoring, and undo. The Kingdom helpers, imported statically, supply the games, the
 * placed tiles and the shortcuts PriceAll and BuyNothing. State turns everything a request may
 * touch into one string. The undo test compares these strings to show each undo restores the exact
 * earlier game.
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
    public class RoundTests
    {
        // what a request may change, as text
        public static string State(Game game)
        {
            // Tiles is a byte grid, so it is written as Base64 to compare as text; each region is
            // written as id, open edges, tile ids and objects.
            var players = game.Players.Values.Select(p => string.Join(" ", p.Gold, p.Score, string.Join(",", p.AvailableTiles), string.Join(",", p.TilePrices),
                string.Join(",", p.TilesToPlace), p.TilePlacementOrders.Count, Convert.ToBase64String(p.Tiles), string.Join(",", p.LandscapeObjects),
                string.Join(",", p.Regions.Values.Select(r => r.Id + ":" + r.OpenEdges + ":" + string.Join("/", r.TileIds) + ":" + string.Join("/", r.LandscapeObjects)))));
            // Orientation, region ids and castle connection can change when a tile is built.
            var tiles = game.LandscapeTiles.Select(t => t.Orientation + ":" + string.Join(",", t.RegionIds) + ":" + t.ConnectedToCastle);
            // The undo action count is part of the state, so an undo must also remove its own
            // entry.
            return string.Join("|", game.CurrentRoundIndex, game.GamePhase, string.Join(",", game.AwaitingInputFromPlayers), string.Join(",", game.PlayerOrder),
                string.Join(",", game.Bag), game.UndoActions.Count, game.MetaGameInfos.GameEnded, string.Join(";", players), string.Join(";", tiles));
        }

        [Fact]
        public void PricesTakeTheCoinsWhenTheLastPlayerHasPriced()
        {
            var game = NewGame();
            var player = First(game);
            var other = game.Players[game.PlayerOrder[1]];
            int gold = player.Gold, otherGold = other.Gold;
            GameController.SetPrice(game, player.Id, new List<int> { -1, 2, 1 });
            // No coins move while another player has still to set prices.
            Assert.Equal(gold, player.Gold);
            // a second price of the same player replaces the first
            GameController.SetPrice(game, player.Id, new List<int> { 1, -1, 1 });
            Assert.Equal(gold, player.Gold);
            Assert.Equal(GamePhase.SetPricePhase, game.GamePhase);

            // Only the last player's prices settle the phase. The first player's kept prices 1 and
            // 1 cost 2, and the other's 3 and 1 cost 4. Each -1 marks a discarded tile.
            GameController.SetPrice(game, other.Id, new List<int> { 3, 1, -1 });
            Assert.Equal(gold - 2, player.Gold);
            Assert.Equal(otherGold - 4, other.Gold);
            // the discarded tiles go back into the bag
            Assert.Equal(new[] { player.AvailableTiles[1], other.AvailableTiles[2] }.OrderBy(t => t), game.Bag.Skip(game.Bag.Count - 2).OrderBy(t => t));
            Assert.Equal(GamePhase.PurchasingPhase, game.GamePhase);
            Assert.Equal(game.PlayerOrder, game.AwaitingInputFromPlayers);
        }

        [Fact]
        public void PurchasesPayTheSellerAndUnsoldTilesAreKept()
        {
            var game = NewGame();
            var buyer = First(game);
            var seller = game.Players[game.PlayerOrder[1]];
            // The buyer pays 2 and 1 for its kept tiles.
            GameController.SetPrice(game, buyer.Id, new List<int> { -1, 2, 1 });
            // a tile priced 0 is kept like any other
            GameController.SetPrice(game, seller.Id, new List<int> { -1, 2, 0 });
            int tileId = seller.AvailableTiles[1];
            // The buyer takes the seller's tile priced 2.
            GameController.Purchase(game, buyer.Id, seller.Id, tileId);
            Assert.Equal(0, buyer.Gold);
            // the price and the coins beside the tile
            Assert.Equal(3 + 4, seller.Gold);
            // After one purchase the buyer's turn ends, leaving only the seller to act.
            Assert.Equal(new[] { seller.Id }, game.AwaitingInputFromPlayers);

            // An empty guid and tile id -1 mean the seller buys nothing, which ends the purchasing
            // phase.
            GameController.Purchase(game, seller.Id, Guid.Empty, -1);
            Assert.Equal(GamePhase.ConstructionPhase, game.GamePhase);
            // The bought tile comes first, then the buyer's own kept tiles at indexes 1 and 2.
            Assert.Equal(new[] { tileId, buyer.AvailableTiles[1], buyer.AvailableTiles[2] }, buyer.TilesToPlace);
            // The seller's tile at index 0 was discarded and the one at index 1 was sold, so only
            // index 2 is left.
            Assert.Equal(new[] { seller.AvailableTiles[2] }, seller.TilesToPlace);
            // Buying nothing costs nothing.
            Assert.Equal(7, seller.Gold);
        }

        [Fact]
        public void OrdersAreCarriedOutAtTheEndOfTheTurnAndTheNextRoundBegins()
        {
            var game = NewGame();
            var player = First(game);
            var order = game.PlayerOrder.ToList();
            PriceAll(game);
            BuyNothing(game);
            var place = IXSBaseAI.GetAllConstructionPhaseChoices(game, player.Id, player.TilesToPlace)[0];
            GameController.PlaceTile(game, player.Id, place.TileId, place.XPos, place.YPos, place.Orientation);
            // The grid is 37 cells wide, indexed 37 * y + x. Placing a tile only records an order,
            // so the cell still reads 255 until the turn ends.
            Assert.Equal(255, player.Tiles[37 * place.YPos + place.XPos]);
            GameController.EndTurn(game, player.Id, null);
            Assert.Equal(place.TileId, player.Tiles[37 * place.YPos + place.XPos]);
            Assert.Empty(player.TilePlacementOrders);

            int bag = game.Bag.Count;
            // The first round scoring is computed now, before the round ends, so it can be
            // compared with the players' scores afterwards.
            var scores = game.Players.Values.Select(p => ActionController.GetScoreForRoundScoring(game.RoundScorings[0].Type, game, p, null)).ToList();
            // The second player ending its turn ends the round.
            GameController.EndTurn(game, order[1], null);
            Assert.Equal(1, game.CurrentRoundIndex);
            Assert.Equal(GamePhase.SetPricePhase, game.GamePhase);
            // The player order for the new round is the reverse of the old one.
            Assert.Equal(new[] { order[1], order[0] }, game.PlayerOrder);
            Assert.Equal(game.PlayerOrder, game.AwaitingInputFromPlayers);
            // Six tiles leave the bag to make the next round's offers.
            Assert.Equal(bag - 6, game.Bag.Count);
            Assert.Equal(scores, game.Players.Values.Select(p => p.Score));
            // the coins beside kept tiles stay with the bank
            Assert.All(game.Players.Values, p => Assert.Equal(2 + 5 + p.LandscapeObjects[(int)LandscapeObjectType.Whisky], p.Gold));
        }

        [Fact]
        public void LastRoundEndsTheGameWithTheScrolls()
        {
            var game = NewGame();
            var player = First(game);
            // A scroll tile built beside the castle before the last round.
            Build(game, player, Tile(game, 40, "PPPPP,00000,0000,Scroll:4 Sheep:0,Sheep:1:1"), 17, 18);
            // Index 5 is the last of the game's six rounds.
            game.CurrentRoundIndex = 5;
            // The scorings are replaced so the final score is known exactly.
            game.RoundScorings[1] = new RoundScoring() { Id = 2, Type = RoundScoringType.Sheep };
            game.RoundScorings[2] = game.RoundScorings[3] = new RoundScoring() { Id = 1, Type = RoundScoringType.RegionCompleted };
            PriceAll(game);
            BuyNothing(game);
            foreach (var id in game.PlayerOrder.ToList())
            {
                GameController.EndTurn(game, id, null);
            }
            Assert.True(game.MetaGameInfos.GameEnded);
            // The round index is not advanced past the last round.
            Assert.Equal(5, game.CurrentRoundIndex);
            // the sheep scoring, the scroll, no completed region
            Assert.Equal(1 + 1, player.Score);
        }

        [Fact]
        public void UndoTakesBackEachRequestExactly()
        {
            var game = NewGame();
            var messageManager = new AIMessageManager() { game = game };
            messageManager.RequestAIStopContinuing();
            // The first state is the game before any request.
            var states = new List<string>() { State(game) };
            foreach (var id in game.PlayerOrder)
            {
                messageManager.RequestSetPrice(id, new List<int> { -1, 2, 1 });
                states.Add(State(game));
            }
            var buyer = game.PlayerOrder[0];
            var seller = game.Players[game.PlayerOrder[1]];
            messageManager.RequestPurchase(buyer, seller.Id, seller.AvailableTiles[1]);
            states.Add(State(game));
            messageManager.RequestPurchase(seller.Id, Guid.Empty, -1);
            states.Add(State(game));
            foreach (var id in game.PlayerOrder.ToList())
            {
                var place = IXSBaseAI.GetAllConstructionPhaseChoices(game, id, game.Players[id].TilesToPlace)[0];
                messageManager.RequestPlaceTile(id, place.TileId, place.XPos, place.YPos, place.Orientation);
                states.Add(State(game));
                messageManager.RequestEndTurn(id);
                states.Add(State(game));
            }
            Assert.Equal(1, game.CurrentRoundIndex);
            // Each request added exactly one undo action, since every request after the first
            // state added one state.
            Assert.Equal(states.Count - 1, game.UndoActions.Count);

            // the end of the round, then each request before it
            for (int i = states.Count - 2; i >= 0; i--)
            {
                messageManager.RequestUndo();
                Assert.Equal(states[i], State(game));
            }
        }
    }
}
