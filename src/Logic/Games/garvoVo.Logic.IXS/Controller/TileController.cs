/*
 * Finds legal placements for tiles and carries a chosen placement out on a player's board.
 * GetAllChoices lays pending orders over a copy of the 37-wide board, collects empty cells next to
 * tiles inside the edge, and tests each tile in four orientations with Fits. PlaceTile writes the
 * tile, turns its own region groups into player regions, updates open edges, and merges same-type
 * regions through JoinRegions. It then spreads castle connection along roads. Turning a tile
 * changes the shared LandscapeTile in game.LandscapeTiles, so orientation is game state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using garvoVo.Logic.IXS.AI;
using garvoVo.Logic.IXS.Model;

namespace garvoVo.Logic.IXS.Controller
{
    public static class TileController
    {
        // every legal order for these tiles; with restrictPermutations only those of the first tile that fits somewhere
        public static List<ConstructionOrder> GetAllChoices(Game game, Guid playerId, List<int> tilesToPlace, bool restrictPermutations)
        {
            var player = game.Players[playerId];
            // the board with the pending orders on it
            var board = (byte[])player.Tiles.Clone();
            foreach (var order in player.TilePlacementOrders)
            {
                // The board is row-major with cell = 37 * y + x, so x 3, y 2 is cell 77.
                board[37 * order.YPos + order.XPos] = (byte)order.TileId;
            }

            // the empty cells beside a tile; the board's edge stays empty, so every neighbour is on the board
            var cells = new SortedSet<int>();
            for (int cell = 0; cell < board.Length; cell++)
            {
                if (board[cell] == 255)
                {
                    continue;
                }
                foreach (int offset in IXSBaseAI.OFFSET4)
                {
                    int next = cell + offset;
                    // The row and column checks skip rows and columns 0 and 36, so every offered
                    // cell has all four neighbours inside the array. SortedSet drops a cell
                    // reached from several tiles and yields cells in ascending order.
                    if (board[next] == 255 && next % 37 > 0 && next % 37 < 36 && next / 37 > 0 && next / 37 < 36)
                    {
                        cells.Add(next);
                    }
                }
            }

            var choices = new List<ConstructionOrder>();
            foreach (var tileId in tilesToPlace)
            {
                var tile = game.LandscapeTiles[tileId];
                // Setting Orientation rotates the tile object itself, so the old value is kept and
                // restored after the loop. Without the restore, the tile would stay in the last
                // orientation tried.
                int oldOrientation = tile.Orientation;
                for (int orientation = 0; orientation < 4; orientation++)
                {
                    tile.Orientation = orientation;
                    foreach (int cell in cells)
                    {
                        if (Fits(game, board, cell, tile))
                        {
                            choices.Add(new ConstructionOrder() { TileId = tileId, XPos = cell % 37, YPos = cell / 37, Orientation = orientation });
                        }
                    }
                }
                tile.Orientation = oldOrientation;
                // With restrictPermutations, the first tile that fits anywhere ends the search.
                // For tiles [7, 12], where 7 fits nowhere, only 12's orders are returned.
                if (restrictPermutations && choices.Count > 0)
                {
                    break;
                }
            }
            return choices;
        }

        // every side that meets a tile matching its landscape type
        private static bool Fits(Game game, byte[] board, int cell, LandscapeTile tile)
        {
            // Side i of the tile meets the neighbour's opposite side. Empty neighbours are
            // ignored, and None on either side matches every type, so water against the castle
            // fits but water against pasture does not.
            for (int i = 0; i < 4; i++)
            {
                int neighbour = board[cell + IXSBaseAI.OFFSET4[i]];
                if (neighbour != 255)
                {
                    var mine = tile.LandscapeTypes[i];
                    var theirs = game.LandscapeTiles[neighbour].LandscapeTypes[(int)GetOppositePosition((Position)i)];
                    if (mine != theirs && mine != LandscapeType.None && theirs != LandscapeType.None)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public static int GetRegionId(LandscapeTile tile, Position position)
        {
            return tile.RegionIds[(int)position];
        }

        public static Position GetOppositePosition(Position position)
        {
            // Adding 2 of the 4 sides turns Up into Down and Left into Right, and back again.
            return (Position)(((int)position + 2) % 4);
        }

        public static bool GetRoadConnection(LandscapeTile tile, Position position)
        {
            // The diagonal entry Roads[p][p] tells whether a road leaves side p.
            return tile.Roads[(int)position][(int)position];
        }

        public static bool HasAnyRoads(LandscapeTile tile)
        {
            for (int i = 0; i < 4; i++)
            {
                if (tile.Roads[i][i])
                {
                    return true;
                }
            }
            return false;
        }

        public static LandscapeType GetLandscapeType(LandscapeTile tile, Position position)
        {
            return tile.LandscapeTypes[(int)position];
        }

        public static bool HasLandscapeType(LandscapeTile tile, LandscapeType type)
        {
            return tile.LandscapeTypes.Contains(type);
        }

        // a road of the tile meets a road of a neighbour connected to the castle
        public static bool WillConnectToCastle(Game game, Player player, int cell, LandscapeTile tile)
        {
            for (int i = 0; i < 4; i++)
            {
                // Reads player.Tiles, not the board with pending orders, so only tiles already
                // placed count as neighbours.
                int neighbour = player.Tiles[cell + IXSBaseAI.OFFSET4[i]];
                if (tile.Roads[i][i] && neighbour != 255 && game.LandscapeTiles[neighbour].ConnectedToCastle
                    && GetRoadConnection(game.LandscapeTiles[neighbour], GetOppositePosition((Position)i)))
                {
                    return true;
                }
            }
            return false;
        }

        // carries an order out onto the player's board
        public static void PlaceTile(Game game, Player player, ConstructionOrder order)
        {
            var tile = game.LandscapeTiles[order.TileId];
            // Orientation is set first, so LandscapeTypes, RegionIds and Roads read as placed for
            // the rest of the method.
            tile.Orientation = order.Orientation;
            int cell = 37 * order.YPos + order.XPos;
            player.Tiles[cell] = (byte)order.TileId;
            player.TileList.Add(order.TileId);

            // the tile's own regions become regions of the player
            var newIds = new Dictionary<int, int>();
            for (int pos = 0; pos < 5; pos++)
            {
                // Positions sharing a group digit share one new region: groups 0,0,1,1,0 make two
                // regions. Each position's entry is then overwritten with the player's region id.
                if (!newIds.ContainsKey(tile.RegionIds[pos]))
                {
                    // A new id is one above the largest key rather than the count, because
                    // JoinRegions removes regions. With keys {0, 2}, the count 2 is already taken,
                    // while max + 1 gives 3.
                    int id = player.Regions.Count == 0 ? 0 : player.Regions.Keys.Max() + 1;
                    player.Regions[id] = new Region() { Id = id, LandscapeType = tile.LandscapeTypes[pos], TileIds = { order.TileId } };
                    newIds[tile.RegionIds[pos]] = id;
                }
                tile.RegionIds[pos] = newIds[tile.RegionIds[pos]];
            }
            foreach (var item in tile.Objects)
            {
                // Objects store their position as in orientation 0. CurrentPosition turns it to
                // where the object now stands, so it is added to the right region as well as to
                // the player's totals.
                player.Regions[tile.RegionIds[(int)tile.CurrentPosition(item.Value)]].LandscapeObjects[(int)item.Key]++;
                player.LandscapeObjects[(int)item.Key]++;
            }

            // close the edges it meets, join the regions of its type
            for (int i = 0; i < 4; i++)
            {
                int neighbour = player.Tiles[cell + IXSBaseAI.OFFSET4[i]];
                // Looked up again for each side, because a join on an earlier side rewrites
                // tile.RegionIds to the kept region.
                var mine = player.Regions[tile.RegionIds[i]];
                // An empty neighbour leaves this side open. A filled one closes the edge that the
                // neighbour's region had counted as open.
                if (neighbour == 255)
                {
                    mine.OpenEdges++;
                    continue;
                }
                var theirs = player.Regions[GetRegionId(game.LandscapeTiles[neighbour], GetOppositePosition((Position)i))];
                theirs.OpenEdges--;
                // theirs can already equal mine when one region meets the tile on two sides, as
                // after a join on an earlier side. It is then only closed, not joined with itself.
                if (theirs != mine && theirs.LandscapeType == mine.LandscapeType)
                {
                    JoinRegions(game, player, theirs, mine);
                }
            }

            // Checked after the tile is written; only a new road link to a connected neighbour
            // starts the spread.
            if (WillConnectToCastle(game, player, cell, tile))
            {
                ConnectAlongRoads(game, player, cell);
            }
        }

        private static void JoinRegions(Game game, Player player, Region kept, Region joined)
        {
            foreach (var tileId in joined.TileIds)
            {
                // The check keeps a tile that is already in kept from being listed twice.
                if (!kept.TileIds.Contains(tileId))
                {
                    kept.TileIds.Add(tileId);
                }
                var regionIds = game.LandscapeTiles[tileId].RegionIds;
                for (int pos = 0; pos < 5; pos++)
                {
                    // All five positions of each moved tile are rewritten, so no tile keeps the
                    // removed region's id.
                    if (regionIds[pos] == joined.Id)
                    {
                        regionIds[pos] = kept.Id;
                    }
                }
            }
            kept.OpenEdges += joined.OpenEdges;
            for (int i = 0; i < kept.LandscapeObjects.Length; i++)
            {
                kept.LandscapeObjects[i] += joined.LandscapeObjects[i];
            }
            // Removed last, after its tiles, edges and objects are moved to kept. kept and joined
            // must differ, or the region would be emptied into itself and then removed.
            player.Regions.Remove(joined.Id);
        }

        // the tile at cell is connected: so is every tile its roads reach
        private static void ConnectAlongRoads(Game game, Player player, int cell)
        {
            // Walks depth-first with a stack. Each tile is marked before it is pushed, so it is
            // pushed at most once and loops of roads end.
            var cells = new Stack<int>();
            game.LandscapeTiles[player.Tiles[cell]].ConnectedToCastle = true;
            cells.Push(cell);
            while (cells.Count > 0)
            {
                int current = cells.Pop();
                var tile = game.LandscapeTiles[player.Tiles[current]];
                for (int i = 0; i < 4; i++)
                {
                    int next = current + IXSBaseAI.OFFSET4[i];
                    if (tile.Roads[i][i] && player.Tiles[next] != 255)
                    {
                        var nextTile = game.LandscapeTiles[player.Tiles[next]];
                        // A link needs a road leaving this side and one leaving the facing side of
                        // the neighbour.
                        if (!nextTile.ConnectedToCastle && GetRoadConnection(nextTile, GetOppositePosition((Position)i)))
                        {
                            nextTile.ConnectedToCastle = true;
                            cells.Push(next);
                        }
                    }
                }
            }
        }
    }
}
