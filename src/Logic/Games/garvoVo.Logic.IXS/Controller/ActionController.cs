/*
 * Computes scores from each player's board. DoFollowupAction takes the next queued action and
 * adds, for every player, either a round scoring's points or the points of each scroll tile tied
 * to that action. GetScoreForRoundScoring chooses a counting rule per RoundScoringType. The rules
 * read the player's 37-wide board array (255 marks an empty cell), TileList, Regions and object
 * totals, all of which tile placement keeps up to date. The farm and road scorers can also report
 * the tiles that scored through a list argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using garvoVo.Logic.IXS.AI;
using garvoVo.Logic.IXS.Model;
using garvoVo.Logic.IXS.Model.Actions;

namespace garvoVo.Logic.IXS.Controller
{
    public static class ActionController
    {
        // carries out the next enqueued action: a round scoring or a scroll, for every player
        public static void DoFollowupAction(IXSActionBase action, Game game, Player player, IIXSMessageManager messageManager)
        {
            // Precondition: the queue holds at least one action, since Queue.Dequeue throws on an
            // empty queue. Each call consumes exactly one action, so calls and queued actions pair
            // up in order.
            var next = game.RoundDescription.EnqueuedActions.Dequeue();
            foreach (var p in game.Players.Values)
            {
                // The type test gives the same branch for every player, so either all players get
                // the round scoring or all get scroll points.
                if (next is RoundScoring scoring)
                {
                    p.Score += GetScoreForRoundScoring(scoring.Type, game, p, messageManager);
                }
                else
                {
                    foreach (var tileId in p.TileList)
                    {
                        // A tile scores when its BonusScore is this very dequeued action, so a
                        // scroll only pays the players holding its tile. A player with no such
                        // tile gains nothing.
                        if (game.LandscapeTiles[tileId].BonusScore == next)
                        {
                            p.Score += GetScoreForScroll(game, p, tileId);
                        }
                    }
                }
            }
        }

        public static int GetScoreForRoundScoring(RoundScoringType type, Game game, Player player, IIXSMessageManager messageManager)
        {
            // Each case returns points for this player alone, except the GetScoreForMost cases,
            // which rank the player against everyone in game.
            switch (type)
            {
                case RoundScoringType.Squares:
                    // Overlapping blocks count separately: a filled 3 x 2 area holds 2 squares and
                    // scores 4.
                    return 2 * NumSquaresOnMap(player, messageManager);
                case RoundScoringType.RegionCompleted:
                    return GetCompletedRegions(player, 0, LandscapeType.None).Count;
                case RoundScoringType.Sheep:
                    return player.LandscapeObjects[(int)LandscapeObjectType.Sheep];
                case RoundScoringType.Points3:
                    return 3 * GetCompletedRegions(player, 3, LandscapeType.None).Count;
                case RoundScoringType.BrochsSet:
                    int brochsScore = 0;
                    foreach (var region in player.Regions.Values.Where(r => r.LandscapeType == LandscapeType.Mountain))
                    {
                        // Brochs per mountain region are capped at 3 and mapped through the table,
                        // so a region with 2 brochs gives 3 and one with 5 gives 6.
                        brochsScore += new[] { 0, 1, 3, 6 }[Math.Min(3, region.LandscapeObjects[(int)LandscapeObjectType.Broch])];
                    }
                    return brochsScore;
                case RoundScoringType.SetOfBuildings:
                    // Scores 5 per full set of farm, lighthouse and broch. With 3 farms, 2
                    // lighthouses and 4 brochs the minimum is 2, giving 10.
                    return 5 * Math.Min(player.LandscapeObjects[(int)LandscapeObjectType.Farm],
                        Math.Min(player.LandscapeObjects[(int)LandscapeObjectType.Lighthouse], player.LandscapeObjects[(int)LandscapeObjectType.Broch]));
                case RoundScoringType.MostWhisky:
                    return GetScoreForMost(game, player, p => p.LandscapeObjects[(int)LandscapeObjectType.Whisky]);
                case RoundScoringType.LongestLighthouseShip:
                    return GetScoreForMost(game, player, p => p.LandscapeObjects[(int)LandscapeObjectType.Ship]);
                case RoundScoringType.MostGold:
                    return GetScoreForMost(game, player, p => p.Gold);
                case RoundScoringType.FarmAnimals:
                    // The list only collects the tiles that scored and is then dropped. It must
                    // not be null here, because GetScoreForAnimalsNextToFarms adds to it without a
                    // null check.
                    return GetScoreForAnimalsNextToFarms(player, game, new List<int>());
                case RoundScoringType.ConnectedCow:
                    // Null is accepted: the road scorers skip recording tiles when the list is
                    // null.
                    return GetScoreForCattleOnCastleRoad(game, player, null);
                case RoundScoringType.LongestLighthouseShip2:
                    // Scores 3 per water region holding at least one lighthouse and at least one
                    // ship, whether or not the region is complete.
                    return 3 * player.Regions.Values.Count(r => r.LandscapeType == LandscapeType.Water
                        && r.LandscapeObjects[(int)LandscapeObjectType.Lighthouse] > 0 && r.LandscapeObjects[(int)LandscapeObjectType.Ship] > 0);
                case RoundScoringType.NumberOfConnectedRoadTiles:
                    return GetScoreForCastleRoadTile(game, player, null);
                case RoundScoringType.VirticalLines:
                    // With 0 for a line of 2, only lines of exactly 3 tiles count, so the double
                    // result is whole and the cast loses nothing.
                    return (int)GetScoreForVerticalLines(game, player, messageManager, 0);
                case RoundScoringType.Points2:
                    // Twice the tile count of the largest complete water region. DefaultIfEmpty(0)
                    // gives 0 when there is none, where Max would throw on an empty sequence.
                    return 2 * GetCompletedRegions(player, 0, LandscapeType.Water).Select(r => r.TileIds.Count).DefaultIfEmpty(0).Max();
                case RoundScoringType.CastleGroup:
                    return 2 * GetCompletedRegions(player, 0, LandscapeType.Mountain).Count;
                default:
                    // Reached for a RoundScoringType value with no case, such as a number cast to
                    // the enum.
                    throw new Exception("Unknown score tile");
            }
        }

        // 5 for the most, 2 for the second most
        private static int GetScoreForMost(Game game, Player player, Func<Player, int> count)
        {
            // Distinct makes tied players share a rank. Counts 4, 4 and 2 become [4, 2], so both
            // players with 4 get 5 and the one with 2 gets 2. If all players tie, each gets 5.
            var counts = game.Players.Values.Select(count).Distinct().OrderByDescending(c => c).ToList();
            if (count(player) == counts[0])
            {
                return 5;
            }
            // counts[1] is only read when the player is below the top, so at least two distinct
            // values exist and the index is in range.
            return count(player) == counts[1] ? 2 : 0;
        }

        // per RequiredRessourceAmount objects on the board, twice when the region at the scroll is complete
        public static int GetScoreForScroll(Game game, Player player, int tileId)
        {
            var tile = game.LandscapeTiles[tileId];
            // The cast throws unless the tile's BonusScore is an EarnScorePerRessourcesAction.
            var scroll = (EarnScorePerRessourcesAction)tile.BonusScore;
            // Integer division drops partial sets: 7 sheep with RequiredRessourceAmount 3 and
            // GainedScore 2 gives 7 / 3 = 2, times 2 = 4.
            int score = player.LandscapeObjects[(int)scroll.RessourceType] / scroll.RequiredRessourceAmount * scroll.GainedScore;
            // On a placed tile the centre's region id is one of the player's regions, so the 4
            // above becomes 8 when that region reports complete.
            return player.Regions[tile.RegionIds[(int)Position.Center]].IsComplete() ? 2 * score : score;
        }

        private static int CellOf(Player player, int tileId)
        {
            // Finds the tile's cell by searching the byte board. Array.IndexOf returns -1 when the
            // tile is not on the board.
            return Array.IndexOf(player.Tiles, (byte)tileId);
        }

        // a farm on that tile or one of the 8 around it
        public static bool AnyFarmsNearby(Game game, Player player, int cell)
        {
            // OFFSET8 with 0 appended covers the tile's own cell and its 8 neighbours. The 255
            // check keeps empty cells from indexing LandscapeTiles.
            foreach (int offset in IXSBaseAI.OFFSET8.Append(0))
            {
                int tileId = player.Tiles[cell + offset];
                if (tileId != 255 && game.LandscapeTiles[tileId].GetAllLandscapeObjects(LandscapeObjectType.Farm) > 0)
                {
                    return true;
                }
            }
            return false;
        }

        // walk the column upwards from that tile, counting the tiles above it and collecting all met
        public static void VisitUpTile(int tileId, ref int count, List<int> tiles, List<int> neighbours, Player player, Game game)
        {
            neighbours.Add(tileId);
            tiles.Remove(tileId);
            // Subtracting 37, the board width, moves one row up. Each visited tile is removed from
            // tiles, so the caller's loop never starts a new line from it.
            int up = CellOf(player, tileId) - 37;
            if (up >= 0 && player.Tiles[up] != 255)
            {
                count++;
                VisitUpTile(player.Tiles[up], ref count, tiles, neighbours, player, game);
            }
        }

        public static void VisitDownTile(int tileId, ref int count, List<int> tiles, List<int> neighbours, Player player, Game game)
        {
            neighbours.Add(tileId);
            tiles.Remove(tileId);
            // Mirrors VisitUpTile: adding 37 moves one row down, and the Length check keeps the
            // index on the board.
            int down = CellOf(player, tileId) + 37;
            if (down < player.Tiles.Length && player.Tiles[down] != 255)
            {
                count++;
                VisitDownTile(player.Tiles[down], ref count, tiles, neighbours, player, game);
            }
        }

        // 3 per vertical line of exactly 3 tiles, valueOfLineOf2 per line of exactly 2
        public static double GetScoreForVerticalLines(Game game, Player player, IIXSMessageManager messageManager, double valueOfLineOf2)
        {
            double score = 0;
            var tiles = new List<int>(player.TileList);
            // Each pass takes any unvisited tile, walks up and down to the ends of its column run,
            // and removes every tile of that run, so each run is scored once. Example: tiles at
            // rows 4, 5 and 6 of one column, entered at row 5, give count 1 + 1 up + 1 down = 3
            // and score 3. Runs of 1 or 4 add nothing.
            while (tiles.Count > 0)
            {
                int count = 1;
                int tileId = tiles[0];
                var neighbours = new List<int>();
                VisitUpTile(tileId, ref count, tiles, neighbours, player, game);
                // The walk down starts from the first tile, since VisitUpTile only went upwards
                // from it.
                int down = CellOf(player, tileId) + 37;
                if (player.Tiles[down] != 255)
                {
                    count++;
                    VisitDownTile(player.Tiles[down], ref count, tiles, neighbours, player, game);
                }
                if (count == 3)
                {
                    score += 3;
                }
                else if (count == 2)
                {
                    score += valueOfLineOf2;
                }
            }
            return score;
        }

        // the 2 x 2 blocks of tiles
        public static int NumSquaresOnMap(Player player, IIXSMessageManager messageManager)
        {
            int squares = 0;
            // Stopping 38 short keeps cell + 38, the lower right of the block whose upper left is
            // cell, inside the array.
            for (int cell = 0; cell < player.Tiles.Length - 38; cell++)
            {
                if (player.Tiles[cell] != 255 && player.Tiles[cell + 1] != 255 && player.Tiles[cell + 37] != 255 && player.Tiles[cell + 38] != 255)
                {
                    squares++;
                }
            }
            return squares;
        }

        // LandscapeType.None: of any type
        public static List<Region> GetCompletedRegions(Player player, int minSize, LandscapeType type)
        {
            // A minSize of 0 accepts regions of any size.
            return player.Regions.Values.Where(r => r.IsComplete() && r.TileIds.Count >= minSize && (type == LandscapeType.None || r.LandscapeType == type)).ToList();
        }

        // 1 per sheep or cattle on or beside a farm's tile; the scoring tiles are added to tiles
        public static int GetScoreForAnimalsNextToFarms(Player player, Game game, List<int> tiles)
        {
            int score = 0;
            foreach (var tileId in player.TileList)
            {
                var tile = game.LandscapeTiles[tileId];
                // Animals are counted over the whole tile, and they score only when a farm stands
                // on this tile or on one of its 8 neighbours.
                int animals = tile.GetAllLandscapeObjects(LandscapeObjectType.Sheep) + tile.GetAllLandscapeObjects(LandscapeObjectType.Cattle);
                if (animals > 0 && AnyFarmsNearby(game, player, CellOf(player, tileId)))
                {
                    score += animals;
                    tiles.Add(tileId);
                }
            }
            return score;
        }

        // 2 per cattle on a tile connected to the castle by road
        public static int GetScoreForCattleOnCastleRoad(Game game, Player player, List<int> tiles)
        {
            int score = 0;
            // ConnectedToCastle is the flag TileController spreads along roads from the castle.
            foreach (var tileId in player.TileList.Where(t => game.LandscapeTiles[t].ConnectedToCastle))
            {
                int cattle = game.LandscapeTiles[tileId].GetAllLandscapeObjects(LandscapeObjectType.Cattle);
                if (cattle > 0)
                {
                    score += 2 * cattle;
                    // tiles may be null; the null-conditional call then skips recording.
                    tiles?.Add(tileId);
                }
            }
            return score;
        }

        // 1 per tile but the castle connected to it by road
        public static int GetScoreForCastleRoadTile(Game game, Player player, List<int> tiles)
        {
            int score = 0;
            foreach (var tileId in player.TileList)
            {
                var tile = game.LandscapeTiles[tileId];
                // The castle tile has centre type None, so it is excluded and never counts itself.
                if (tile.ConnectedToCastle && tile.LandscapeTypes[(int)Position.Center] != LandscapeType.None)
                {
                    score++;
                    tiles?.Add(tileId);
                }
            }
            return score;
        }
    }
}
