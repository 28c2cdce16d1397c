/*
 * Tests how tiles enter a kingdom. It covers new-game setup and the construction choices IXSBaseAI
 * lists, including pending orders and the dummy order for a tile that fits nowhere. It also checks
 * how Build joins regions, counts open edges and objects, and how roads link tiles to the castle
 * through TileController. Positions are x, y cells in a grid 37 wide, with the castle at cell (18,
 * 18). Tiles are made with the Kingdom helper Tile, then built or placed.
 */
using System.Collections.Generic;
using System.Linq;
using garvoVo.Logic.IXS.AI;
using garvoVo.Logic.IXS.Controller;
using garvoVo.Logic.IXS.Model;
using Xunit;
using static garvoVo.Logic.IXS.Tests.Kingdom;

namespace garvoVo.Logic.IXS.Tests
{
    public class TileTests
    {
        [Fact]
        public void SetUpGameGivesEveryPlayerChoicesValuesAndBestPlaces()
        {
            // A two-player game.
            var game = GameController.NewGame(2, 7);
            Assert.Equal(GamePhase.SetPricePhase, game.GamePhase);
            Assert.Equal(game.PlayerOrder, game.AwaitingInputFromPlayers);
            Assert.Equal(6, game.Rounds.Count);
            Assert.Equal(4, game.RoundScorings.Select(s => s.Type).Distinct().Count());
            // The bag holds every landscape tile except the six offered, three to each player, and
            // five more.
            Assert.Equal(game.LandscapeTiles.Count - 5 - 6, game.Bag.Count);
            foreach (var player in game.Players.Values)
            {
                Assert.Equal(5, player.Gold);
                // The castle cell, 37 * 18 + 18, holds a tile connected to the castle.
                Assert.True(game.LandscapeTiles[player.Tiles[37 * 18 + 18]].ConnectedToCastle);
                Assert.Equal(3, player.AvailableTiles.Count);
                foreach (var tileId in player.AvailableTiles)
                {
                    // the four cells beside the castle, each in four turns
                    var choices = IXSBaseAI.GetAllConstructionPhaseChoices(game, player.Id, new List<int> { tileId });
                    Assert.Equal(16, choices.Count);
                    ConstructionOrder best = null;
                    // incrementalTotalValueOfPiece fills best through the ref argument, and the
                    // value it returns must be above -91.
                    Assert.True(IXSBaseAI.incrementalTotalValueOfPiece(game, player, tileId, ref best, 0) > -91);
                    // The best order found must be one of the listed choices.
                    Assert.True(IXSBaseAI.listContainsConstructionOrder(choices, best));
                }
            }
        }

        [Fact]
        public void ChoicesMeetOnlyMatchingSidesBesideTilesAndOrders()
        {
            var game = NewGame();
            var player = First(game);
            Build(game, player, Tile(game, 40, "PPPPP,00000,0000,,"), 17, 18);
            int water = Tile(game, 41, "WWWWW,00000,0000,,");
            // The water tile fits only the three free cells beside the castle. None of the cells
            // beside the pasture tile at (17, 18) is offered.
            var cells = IXSBaseAI.GetAllConstructionPhaseChoices(game, player.Id, new List<int> { water }).Select(c => (c.XPos, c.YPos)).Distinct().OrderBy(c => c);
            Assert.Equal(new[] { (18, 17), (18, 19), (19, 18) }, cells);

            // pasture up and left, water down and right: only turns with pasture on the right meet the pasture tile
            int half = Tile(game, 42, "PPWWP,00110,0000,,");
            var turns = IXSBaseAI.GetAllConstructionPhaseChoices(game, player.Id, new List<int> { half }).Where(c => c.XPos == 16 && c.YPos == 18).Select(c => c.Orientation);
            Assert.Equal(new[] { 2, 3 }, turns);

            // a pending order takes its cell and opens the cells beside it
            GameController.PlaceTile(game, player.Id, water, 19, 18, 0);
            var afterOrder = IXSBaseAI.GetAllConstructionPhaseChoices(game, player.Id, new List<int> { Tile(game, 43, "WWWWW,00000,0000,,") });
            // The cell beyond the order, (20, 18), becomes a choice.
            Assert.Contains(afterOrder, c => c.XPos == 20 && c.YPos == 18);
            Assert.DoesNotContain(afterOrder, c => c.XPos == 19 && c.YPos == 18);
        }

        [Fact]
        public void TileThatFitsNowhereGetsTheDummyOrder()
        {
            var game = NewGame();
            var player = First(game);
            // Four pasture tiles fill every cell beside the castle.
            foreach (var (x, y, id) in new[] { (17, 18, 40), (19, 18, 41), (18, 17, 42), (18, 19, 43) })
            {
                Build(game, player, Tile(game, id, "PPPPP,00000,0000,,"), x, y);
            }
            int water = Tile(game, 44, "WWWWW,00000,0000,,");
            var choices = IXSBaseAI.GetAllConstructionPhaseChoices(game, player.Id, new List<int> { water });
            // The water tile fits nowhere, so a single order is returned for it.
            Assert.Single(choices);
            // An x of -1 marks the dummy order, which keeps the tile id.
            Assert.Equal(-1, choices[0].XPos);
            Assert.Equal(water, choices[0].TileId);

            // restricted: the choices of the first tile that fits
            int pasture = Tile(game, 45, "PPPPP,00000,0000,,");
            // The last argument restricts the search, so the water tile is passed over and the
            // second pasture tile is not reached.
            var restricted = IXSBaseAI.GetAllConstructionPhaseChoices(game, player.Id, new List<int> { water, pasture, Tile(game, 46, "PPPPP,00000,0000,,") }, true);
            Assert.NotEmpty(restricted);
            Assert.All(restricted, c => Assert.Equal(pasture, c.TileId));
        }

        [Fact]
        public void BuildingJoinsRegionsCountsEdgesAndObjects()
        {
            var game = NewGame();
            var player = First(game);
            int a = Tile(game, 40, "PPPPP,00000,0000,Sheep:4,");
            int b = Tile(game, 41, "PPPPP,00000,0000,Sheep:4,");
            int c = Tile(game, 42, "PPPPP,00000,0000,Cattle:4,");
            Build(game, player, a, 17, 18);
            // Tile b at (17, 16) is not beside tile a at (17, 18), so each forms its own pasture
            // region.
            Build(game, player, b, 17, 16);
            Assert.Equal(2, player.Regions.Values.Count(r => r.LandscapeType == LandscapeType.Pasture));

            // the tile between them joins the two
            Build(game, player, c, 17, 17);
            var region = Assert.Single(player.Regions.Values, r => r.LandscapeType == LandscapeType.Pasture);
            Assert.Equal(new[] { a, b, c }, region.TileIds.OrderBy(t => t));
            // Every region id of the three tiles now points at the joined region.
            Assert.All(new[] { a, b, c }, t => Assert.All(game.LandscapeTiles[t].RegionIds, id => Assert.Equal(region.Id, id)));
            Assert.Equal(2, region.LandscapeObjects[(int)LandscapeObjectType.Sheep]);
            Assert.Equal(1, region.LandscapeObjects[(int)LandscapeObjectType.Cattle]);
            // The player's totals count the objects of all regions.
            Assert.Equal(2, player.LandscapeObjects[(int)LandscapeObjectType.Sheep]);
            // a: left and down open; b: up, left, right; c: left, right
            Assert.Equal(7, region.OpenEdges);
            // The castle's first region keeps three open edges with tile a beside it.
            Assert.Equal(3, player.Regions[game.LandscapeTiles[player.Tiles[37 * 18 + 18]].RegionIds[0]].OpenEdges);

            // a lake in a pasture: a central region, complete at once
            int lake = Tile(game, 43, "PPPPW,00001,0000,Ship:4,");
            Build(game, player, lake, 19, 18);
            // The lake makes the tile's centre a region of its own, found through the Center index
            // of RegionIds.
            Assert.True(game.LandscapeTiles[lake].hasCentralRegion());
            var lakeRegion = player.Regions[game.LandscapeTiles[lake].RegionIds[(int)Position.Center]];
            Assert.True(lakeRegion.IsComplete());
            Assert.Equal(1, lakeRegion.LandscapeObjects[(int)LandscapeObjectType.Ship]);
            // The pasture around the lake, the tile's region at index 0, stays open.
            Assert.False(player.Regions[game.LandscapeTiles[lake].RegionIds[0]].IsComplete());
        }

        [Fact]
        public void RoadsConnectTilesToTheCastle()
        {
            var game = NewGame();
            var player = First(game);
            // a road up and down, turned to run left and right, meets the castle's road
            int road = Tile(game, 40, "PPPPP,00000,1010,,");
            // WillConnectToCastle is asked about cell (17, 18) with the tile already turned.
            Assert.True(TileController.WillConnectToCastle(game, player, 37 * 18 + 17, RoadTurned(game, road)));
            Build(game, player, road, 17, 18, 1);
            Assert.True(game.LandscapeTiles[road].ConnectedToCastle);
            Build(game, player, Tile(game, 41, "PPPPP,00000,0000,,"), 18, 17);
            // A tile without a road is not connected, even though it is beside the castle.
            Assert.False(game.LandscapeTiles[41].ConnectedToCastle);

            // a road apart from the castle's is connected once a tile joins them
            int far = Tile(game, 42, "PPPPP,00000,0101,,");
            // Tile far at (15, 18) is not beside any road, so it is not connected.
            Build(game, player, far, 15, 18);
            Assert.False(game.LandscapeTiles[far].ConnectedToCastle);
            // The tile at (16, 18) links far's road to the road at (17, 18).
            Build(game, player, Tile(game, 43, "PPPPP,00000,0101,,"), 16, 18);
            Assert.True(game.LandscapeTiles[43].ConnectedToCastle);
            // The connection also reaches far, which was built earlier.
            Assert.True(game.LandscapeTiles[far].ConnectedToCastle);
        }

        /// <summary>
        /// Sets the tile's orientation to 1 and returns it. The assertion checks that Roads now
        /// gives the turned road, joining sides 1 and 3 and no longer touching side 0.
        /// </summary>
        private static LandscapeTile RoadTurned(Game game, int tileId)
        {
            var tile = game.LandscapeTiles[tileId];
            tile.Orientation = 1;
            Assert.True(tile.Roads[1][1] && tile.Roads[3][3] && tile.Roads[1][3] && !tile.Roads[0][0]);
            return tile;
        }
    }
}
