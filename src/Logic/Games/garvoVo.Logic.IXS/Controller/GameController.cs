/*
 * Builds a seeded game and moves it through rounds of three phases: pricing, purchasing and
 * construction. Each public request first stores a full copy of the game in UndoActions, then
 * changes it, and Undo copies the newest copy back. A phase ends only when the last player in
 * AwaitingInputFromPlayers has answered, and that step refills the list from PlayerOrder for the
 * next phase. EndTurn of the last player scores the round, rotates the turn order and starts the
 * next round through BeginRound, until the sixth round ends the game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using garvoVo.BaseLogic.Helpers;
using garvoVo.Logic.IXS.Model;
using garvoVo.Logic.IXS.Model.Actions;

namespace garvoVo.Logic.IXS.Controller
{
    // the game's setup and round, the same for the AI's message manager and the program's
    public static class GameController
    {
        public const int INCOME = 5;

        public static Game NewGame(int numPlayers, int seed)
        {
            var game = new Game() { RandGenerator = new Random(seed) };
            // One tile per line, and the line index becomes the tile id, so LandscapeTiles[id]
            // finds the tile with that id.
            var lines = EmbeddedRessourceReader.ReadAllLinesFromEmbeddedRessource("garvoVo.Logic.IXS.Model.tiles.csv", typeof(Game).Assembly);
            for (int i = 0; i < lines.Length; i++)
            {
                game.LandscapeTiles.Add(new LandscapeTile(i, lines[i]));
            }

            // the castles come first, the others go into the bag
            int castles = game.LandscapeTiles.Count(t => t.LandscapeTypes[(int)Position.Center] == LandscapeType.None);
            // The castle tiles are taken to be ids 0 to castles-1, and only the ids after them are
            // shuffled into the bag; e.g. 4 castles and 80 lines give a bag of ids 4 to 79.
            game.Bag = Shuffled(game, Enumerable.Range(castles, lines.Length - castles));
            for (int i = 0; i < numPlayers; i++)
            {
                // The id bytes come from the seeded generator, so the same seed gives the same
                // player ids and so the same PlayerGuidsSorted order.
                var guid = new byte[16];
                game.RandGenerator.NextBytes(guid);
                var player = new Player() { Id = new Guid(guid), Name = "Player " + (i + 1) };
                game.Players[player.Id] = player;
                game.PlayerOrder.Add(player.Id);
                // Player i gets castle tile i at cell (18, 18), placed directly rather than
                // through an order.
                TileController.PlaceTile(game, player, new ConstructionOrder() { TileId = i, XPos = 18, YPos = 18, Orientation = 0 });
                game.LandscapeTiles[i].ConnectedToCastle = true;
            }
            // Sorted once, so each player's index here stays fixed while PlayerOrder rotates.
            game.PlayerGuidsSorted = game.Players.Keys.OrderBy(id => id).ToList();

            // 4 different scorings, A and B alternating, C and D joining later
            foreach (var type in Shuffled(game, Enumerable.Range(0, 16)).Take(4))
            {
                // Shuffling all 16 types and taking 4 gives four distinct types; Id is the type
                // number, not the position in RoundScorings.
                game.RoundScorings.Add(new RoundScoring() { Id = type, Type = (RoundScoringType)type });
            }
            // The inner lists hold positions in RoundScorings, not types; e.g. the third round
            // (index 2) scores the first and third scorings drawn.
            game.Rounds = new List<List<int>>() { new List<int> { 0 }, new List<int> { 1 }, new List<int> { 0, 2 }, new List<int> { 1, 3 }, new List<int> { 0, 2, 3 }, new List<int> { 1, 2, 3 } };

            int start = game.RandGenerator.Next(numPlayers);
            // Rotates so the drawn player starts: order [a, b, c] with start 1 becomes [b, c, a].
            game.PlayerOrder = game.PlayerOrder.Skip(start).Concat(game.PlayerOrder.Take(start)).ToList();
            BeginRound(game);
            return game;
        }

        private static List<int> Shuffled(Game game, IEnumerable<int> items)
        {
            var list = items.ToList();
            for (int i = list.Count - 1; i > 0; i--)
            {
                // Fisher–Yates: position i swaps with a uniformly drawn position from 0 to i,
                // using the game's one generator so the deal follows the seed.
                int j = game.RandGenerator.Next(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
            return list;
        }

        // income, 3 tiles drawn, every player awaited for prices
        private static void BeginRound(Game game)
        {
            foreach (var id in game.PlayerOrder)
            {
                var player = game.Players[id];
                // Income is 5 plus one gold per whisky object the player owns.
                player.Gold += INCOME + player.LandscapeObjects[(int)LandscapeObjectType.Whisky];
                // Take(3) yields fewer tiles when the bag runs low, and RemoveRange then removes
                // just that many from the front.
                player.AvailableTiles = game.Bag.Take(3).ToList();
                game.Bag.RemoveRange(0, player.AvailableTiles.Count);
                // Last round's prices are cleared so that each round's pricing starts from an
                // empty list.
                player.TilePrices.Clear();
            }
            game.GamePhase = GamePhase.SetPricePhase;
            game.AwaitingInputFromPlayers = new List<Guid>(game.PlayerOrder);
        }

        // the game as it is now, for undo
        private static void Record(Game game)
        {
            var before = new Game();
            game.ValueCopy(before);
            // The copy's UndoActions is the list as it was before this add, so restoring this
            // record also drops it from the list.
            game.UndoActions.Add(before);
        }

        // takes back the newest record exactly
        public static void Undo(Game game)
        {
            // Copies the newest record over every field of the game, including UndoActions.
            game.UndoActions[game.UndoActions.Count - 1].ValueCopy(game);
        }

        // prices: one -1 (discarded); the coins of the others are set beside the tiles when all have priced
        public static void SetPrice(Game game, Guid playerId, List<int> prices)
        {
            Record(game);
            // Copied so later changes to the caller's list do not reach the player.
            game.Players[playerId].TilePrices = new List<int>(prices);
            game.AwaitingInputFromPlayers.Remove(playerId);
            // Until the last player has priced, nothing else changes.
            if (game.AwaitingInputFromPlayers.Count > 0)
            {
                return;
            }

            foreach (var p in game.Players.Values)
            {
                // Each player pays for every positive price now; e.g. prices {-1, 2, 1} cost 3
                // gold, and a price of 0 costs nothing.
                p.Gold -= p.TilePrices.Where(price => price > 0).Sum();
                for (int i = 0; i < p.TilePrices.Count; i++)
                {
                    if (p.TilePrices[i] < 0)
                    {
                        // A tile priced below zero goes back to the end of the bag, so it is drawn
                        // after every tile still in it.
                        game.Bag.Add(p.AvailableTiles[i]);
                    }
                }
            }
            game.GamePhase = GamePhase.PurchasingPhase;
            game.AwaitingInputFromPlayers = new List<Guid>(game.PlayerOrder);
        }

        // (Guid.Empty, -1) buys nothing; the seller gets the price and the coins beside the tile
        public static void Purchase(Game game, Guid buyerId, Guid sellerId, int tileId)
        {
            Record(game);
            if (sellerId != Guid.Empty)
            {
                var buyer = game.Players[buyerId];
                var seller = game.Players[sellerId];
                int index = seller.AvailableTiles.IndexOf(tileId);
                // With a price of 3 the buyer pays 3 and the seller gets 6, which returns the 3
                // paid at pricing and adds the buyer's 3.
                buyer.Gold -= seller.TilePrices[index];
                seller.Gold += 2 * seller.TilePrices[index];
                // Marked -1 so the end of the phase does not also give the tile back to the
                // seller.
                seller.TilePrices[index] = -1;
                buyer.TilesToPlace.Add(tileId);
            }
            // A buyer answers once per phase, and buying nothing counts as its answer.
            game.AwaitingInputFromPlayers.Remove(buyerId);
            if (game.AwaitingInputFromPlayers.Count > 0)
            {
                return;
            }

            // unsold tiles are kept, their coins stay with the bank
            foreach (var p in game.Players.Values)
            {
                for (int i = 0; i < p.TilePrices.Count; i++)
                {
                    // Prices of 0 or more mark tiles nobody bought, so they go to their owner;
                    // sold and discarded tiles are both at -1 and skipped.
                    if (p.TilePrices[i] >= 0)
                    {
                        p.TilesToPlace.Add(p.AvailableTiles[i]);
                    }
                }
            }
            game.GamePhase = GamePhase.ConstructionPhase;
            game.AwaitingInputFromPlayers = new List<Guid>(game.PlayerOrder);
        }

        // an order, carried out at the end of the turn; x -1: the tile leaves the game
        public static void PlaceTile(Game game, Guid playerId, int tileId, int x, int y, int orientation)
        {
            Record(game);
            var player = game.Players[playerId];
            // The tile leaves the hand at once, whether or not it gets an order.
            player.TilesToPlace.Remove(tileId);
            if (x >= 0)
            {
                // The turn is set on the tile now, while its placement waits until the order is
                // carried out.
                game.LandscapeTiles[tileId].Orientation = orientation;
                player.TilePlacementOrders.Add(new ConstructionOrder() { TileId = tileId, XPos = x, YPos = y, Orientation = orientation });
            }
        }

        /// <summary>
        /// Carries out the orders given so far without ending the turn; EndTurn later carries out
        /// only orders given after this.
        /// </summary>
        public static void PlaceOrders(Game game, Guid playerId)
        {
            Record(game);
            CarryOutOrders(game, game.Players[playerId]);
        }

        private static void CarryOutOrders(Game game, Player player)
        {
            foreach (var order in player.TilePlacementOrders)
            {
                TileController.PlaceTile(game, player, order);
            }
            // Cleared so a later PlaceOrders or EndTurn does not place the same tile again.
            player.TilePlacementOrders.Clear();
        }

        // the orders are carried out; after the last player the round is scored and the next begins
        public static void EndTurn(Game game, Guid playerId, IIXSMessageManager messageManager)
        {
            Record(game);
            CarryOutOrders(game, game.Players[playerId]);
            game.AwaitingInputFromPlayers.Remove(playerId);
            if (game.AwaitingInputFromPlayers.Count > 0)
            {
                return;
            }

            // This round's scorings are queued first, and on the last round every player's scroll
            // bonuses after them.
            foreach (int index in game.Rounds[game.CurrentRoundIndex])
            {
                game.RoundDescription.EnqueuedActions.Enqueue(game.RoundScorings[index]);
            }
            bool lastRound = game.CurrentRoundIndex == game.Rounds.Count - 1;
            if (lastRound)
            {
                foreach (var player in game.Players.Values)
                {
                    foreach (var tileId in player.TileList.Where(t => game.LandscapeTiles[t].BonusScore != null))
                    {
                        game.RoundDescription.EnqueuedActions.Enqueue(game.LandscapeTiles[tileId].BonusScore);
                    }
                }
            }
            while (game.RoundDescription.EnqueuedActions.Count > 0)
            {
                // Each call gets a fresh empty action and the player first by sorted id; the loop
                // stops only once the queue is empty.
                ActionController.DoFollowupAction(new IXSActionBase(), game, game.Players[game.PlayerGuidsSorted[0]], messageManager);
            }

            if (lastRound)
            {
                game.MetaGameInfos.GameEnded = true;
                return;
            }
            game.CurrentRoundIndex++;
            // The first player moves to the end, so the start passes to the next player each
            // round.
            game.PlayerOrder.Add(game.PlayerOrder[0]);
            game.PlayerOrder.RemoveAt(0);
            BeginRound(game);
        }
    }
}
