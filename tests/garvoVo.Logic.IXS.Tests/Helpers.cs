/*
 * Test doubles and shortcuts for driving a seeded game. RecordingMessageManager logs the kind of
 * each request in order together with its arguments, and when it holds a game it also hands the
 * request to GameController. Kingdom answers whole phases for every player at once, or swaps in
 * and builds tiles directly.
 */
using System;
using System.Collections.Generic;
using garvoVo.Logic.IXS.Controller;
using garvoVo.Logic.IXS.Model;

namespace garvoVo.Logic.IXS.Tests
{
    // records each request, and carries it out on game when one is given
    public class RecordingMessageManager : IIXSMessageManager
    {
        /// <summary>
        /// Null means requests are only recorded.
        /// </summary>
        public Game game;
        public List<string> Requests = new List<string>();
        /// <summary>
        /// Only the latest request of each kind is kept here, while Places keeps every placement.
        /// </summary>
        public List<int> Prices;
        public KeyValuePair<Guid, int> Purchase;
        public List<ConstructionOrder> Places = new List<ConstructionOrder>();

        public void RequestSetPrice(Guid playerId, List<int> prices)
        {
            Requests.Add("price");
            Prices = prices;
            if (game != null) GameController.SetPrice(game, playerId, prices);
        }

        public void RequestPurchase(Guid buyerId, Guid sellerId, int tileId)
        {
            Requests.Add("purchase");
            Purchase = new KeyValuePair<Guid, int>(sellerId, tileId);
            if (game != null) GameController.Purchase(game, buyerId, sellerId, tileId);
        }

        public void RequestPlaceTile(Guid playerId, int tileId, int x, int y, int orientation)
        {
            Requests.Add("place");
            Places.Add(new ConstructionOrder() { TileId = tileId, XPos = x, YPos = y, Orientation = orientation });
            if (game != null) GameController.PlaceTile(game, playerId, tileId, x, y, orientation);
        }

        public void RequestEndTurn(Guid playerId)
        {
            Requests.Add("end");
            // Passes itself on, so round scoring after the last turn goes through this manager
            // too.
            if (game != null) GameController.EndTurn(game, playerId, this);
        }

        public void DisplayAIThinking(string text)
        {
        }
    }

    public static class Kingdom
    {
        // a set-up 2-player game in its first round
        public static Game NewGame()
        {
            // Seed 3 makes the deal, player ids and turn order the same on every run.
            return GameController.NewGame(2, 3);
        }

        public static Player First(Game game)
        {
            return game.Players[game.PlayerOrder[0]];
        }

        // tile id of the bag taken over by a tile of the test's own
        public static int Tile(Game game, int id, string line)
        {
            // The id stays the same, so bag, hands and board still point at the replaced tile.
            game.LandscapeTiles[id] = new LandscapeTile(id, line);
            return id;
        }

        // every player discards its first tile and prices the others 2 and 1
        public static void PriceAll(Game game)
        {
            foreach (var id in game.PlayerOrder)
            {
                // Each player pays 3 gold and its first tile returns to the bag; after the last
                // player, the purchasing phase begins.
                GameController.SetPrice(game, id, new List<int> { -1, 2, 1 });
            }
        }

        public static void BuyNothing(Game game)
        {
            foreach (var id in game.PlayerOrder)
            {
                // Guid.Empty buys nothing; after PriceAll, the last answer moves every player's
                // tiles priced 2 and 1 into its hand.
                GameController.Purchase(game, id, Guid.Empty, -1);
            }
        }

        public static void Build(Game game, Player player, int tileId, int x, int y, int orientation = 0)
        {
            // Places the tile at once, with no order and no undo record.
            TileController.PlaceTile(game, player, new ConstructionOrder() { TileId = tileId, XPos = x, YPos = y, Orientation = orientation });
        }
    }
}
