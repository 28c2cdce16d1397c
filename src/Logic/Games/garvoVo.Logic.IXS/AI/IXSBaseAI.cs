/*
 * Scores candidate moves for computer players in a tile-laying game. It lists the legal price,
 * purchase and placement choices, estimates how many points each tile is worth to each player, and
 * turns those values into gold prices. A static constructor fills the shared aiParameters table,
 * with one row per personality, before any other member runs, and the scoring methods read their
 * weights from that table by personality index. calculateValueOfAllPieces drives the valuation:
 * for each candidate tile and player, incrementalTotalValueOfPiece adds a placement-independent
 * part (incrementalFixedValueOfPiece) to the best placement-dependent part
 * (incrementalVariableValueOfPiece) found over the legal spots. CalculateQuickPricesAndDeltas then
 * turns those per-player values into price estimates, and RequestAppropriateAction sends the
 * chosen move for the current phase. Boards are flat arrays 37 cells wide, and 255 marks an empty
 * cell.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using garvoVo.BaseLogic;
using garvoVo.Logic.IXS.Controller;
using garvoVo.Logic.IXS.Model;
using garvoVo.Logic.IXS.Model.Actions;
using System.Reflection;
using garvoVo.BaseLogic.Helpers;

namespace garvoVo.Logic.IXS.AI
{
    /// <summary>
    /// Holds no instance state: all data is the static offset tables and the aiParameters matrix.
    /// The matrix is written once by the static constructor and then read by every valuation call.
    /// </summary>
    public static class IXSBaseAI
    {
        // base offsets for using a tile in an X by X layout - for looking
        public static readonly double[] averageObjectsPerTile = { 0.34, 0.37, 0.37, 0.20, 0.18, 0.18, 0.19, 0.09 };
        /// <summary>
        /// Cell offsets for up (y-1), left (x-1), down (y+1) and right (x+1) on a board 37 cells
        /// wide, where a cell index is 37*y + x. The order matches the side index i that the
        /// callers cast to Position and pass to GetOppositePosition.
        /// </summary>
        public static readonly int[] OFFSET4 = { -37, -1, 37, 1 };
        /// <summary>
        /// The four orthogonal offsets, then the diagonals: up-left (-38), up-right (-36),
        /// down-left (36) and down-right (38). The farm bonus in incrementalVariableValueOfPiece
        /// walks all eight of them.
        /// </summary>
        public static readonly int[] OFFSET8 = { -37, -1, 37, 1, -38, -36, 36, 38 };
        /// <summary>
        /// Row count of aiParameters. loadParameters consumes values from the CSV until exactly
        /// this many rows are filled.
        /// </summary>
        public static readonly int NUM_PERSONALITIES = 20;

        /// <summary>
        /// aiParameters[personality, (int)AI_PARAMETER] holds the weights. It is a single static
        /// table shared by every AI that uses this class.
        /// </summary>
        public static double[, ] aiParameters; 

        /// <summary>
        /// Each member doubles as a column index into aiParameters. The explicit values 22, 28 and
        /// 29 leave room for unnamed columns: 15-21 are per-object copies derived from
        /// BASE_VALUE_OBJECTS_PER_ROUND_SHEEP (14), and 22-27 are the six cumulative whisky values.
        /// Both ranges are computed by loadParameters, not read from the file.
        /// </summary>
        public enum AI_PARAMETER
        {
            POINTS_PER_GOLD_INT, // base intercept for points per gold conversion
            POINTS_PER_GOLD_SLOPE, // points per gold is slopeXrounds + intercept 
            BASE_TILE_VALUE, // base value of a place an open tile
            NEW_L_SHAPE, // discount factor for new l piece shapes
            NEW_LONE_TILE, // discount for new lone tile pieces
            REDUCE_OPEN_EDGES, // discount for using a tile to reduce it's number of open edges
            PROGRESSIVE_BROCHS,
            CONTRIBUTE_SET_OF_3,
            LOGISTIC_SLOPE_WHISKY_SHIPS,
            LOGISTIC_SLOPE_GOLD,
            LOGISTIC_INT,
            ANIMAL_WITHOUT_FARM,
            UNCONNECTED_FACTOR,
            INCREASED_SIZE_FROM_INCOMPLETE,
            BASE_VALUE_OBJECTS_PER_ROUND_SHEEP,
            // Cumulative value for all but the next round, rounds 0-5
            CUMULATIVE_VALUE_OF_WHISKY_0_ROUNDS_TO_GO = 22,
            /// <summary>
            /// The value 28 follows the six cumulative columns 22-27. Changing it shifts every
            /// later column against the CSV order that loadParameters reads.
            /// </summary>
            ACTIVELY_SEEKING_OBJECT_FACTOR = 28,
            NEW_COLUMN_OF_2=29,
            DEAD_END_INT,
            DEAD_END_SLOPE,
            SIZE_2_REGION_FACTOR,
            PRICE_FACTOR_ME,
            PRICE_FACTOR_OPP,
            TOTAL_VAL_THRESH_INT,
            TOTAL_VAL_THRESH_SLOPE,
            EXPENSIVE_FACTOR,
            POSITION_FACTOR,
            ONE_OPEN_EDGE,
            BASE_PER_ROUND,
            GOLD_THRESHOLD,
            GOLD_EXPONENT,
            /// <summary>
            /// Not a parameter. It is the column count (43), used to size aiParameters and to bound
            /// the loop in loadParameters.
            /// </summary>
            NUM_AI_PARAMETERS
        };

        /// <summary>
        /// The static constructor runs before the first use of any member, so aiParameters is
        /// filled before any scoring. If the resource is missing or a value is malformed, the type
        /// initializer fails and every later access to the class throws.
        /// </summary>
        static IXSBaseAI()
        {
            // Selects between the embedded resource name and a file path relative to the working
            // directory. loadParameters receives the same flag to choose its reader and parser.
            var loadPathFromEmbedded = true;
            aiParameters = new double[IXSBaseAI.NUM_PERSONALITIES, (int)IXSBaseAI.AI_PARAMETER.NUM_AI_PARAMETERS];
            var loadPath = "garvoVo.Logic.IXS.AI.aiParams.csv";
            if (loadPathFromEmbedded == false)
            {
                loadPath = @"..\..\..\..\Logic\Games\garvoVo.Logic.IXS\AI\aiParams.csv";
            }

            loadParameters(loadPath, loadPathFromEmbedded);
        }

        /// <summary>
        /// Builds every price assignment for the seller's three tiles. One tile gets -1, meaning
        /// not offered, and the other two get positive prices whose sum runs from 2 up to the
        /// player's gold. With gold 3, the splits are (1,1), (2,1) and (1,2), and each is expanded
        /// over the three positions for -1, giving 9 lists. With gold below 2, the result is empty.
        /// </summary>
        public static List<List<int>> GetAllSetPricePhaseChoices(Model.Game game, Guid playerId)
        {
            var allChoices = new List<List<int>>();
            //  add all combinations of price possibilities
            var choices2Tiles = new List<KeyValuePair<int, int>>();
            // i is the total of the two prices, and j the second price. The inner loop stops while
            // i - j is still at least 1, so neither price is 0.
            for (int i = 2; i <= game.Players[playerId].Gold; i++)
            {
                for (int j = 1; i - j > 0; j++)
                {
                    choices2Tiles.Add(new KeyValuePair<int, int>(i - j, j));
                }
            }
            
            for (int i = 0; i < 3; i++)
            {
                foreach (var item in choices2Tiles)
                {
                    var prices = new List<int>() {item.Key, item.Value};
                    // Inserting -1 at index 0, 1 or 2 shifts the pair to the right, so each list
                    // has exactly three entries aligned with the tile slots.
                    prices.Insert(i, -1);
                    allChoices.Add(prices);
                }
            }

            return allChoices;
        }

        /// <summary>
        /// Lists the (seller id, tile id) pairs the player can afford from other players' offers. A
        /// slot priced -1 is not on sale, and one priced above the player's gold is left out.
        /// </summary>
        public static List<KeyValuePair<Guid, int>> GetAllPurchasingPhaseChoices(Model.Game game, Guid playerId)
        {
            var allChoices = new List<KeyValuePair<Guid, int>>();
            //  add all combinations of price possibilities
            var thinkingPlayer = game.Players[playerId];
            foreach (var item in game.Players)
            {
                if (item.Key == playerId) continue;
                for (int i = 0; i < 3; i++)
                {
                    if (item.Value.TilePrices[i] > -1 && item.Value.TilePrices[i] <= thinkingPlayer.Gold)
                    {
                        allChoices.Add(new KeyValuePair<Guid, int>(item.Key, item.Value.AvailableTiles[i]));
                    }
                }
            }

            // The (Guid.Empty, -1) pair is the pass option. It is appended last, so the list is
            // never empty even when nothing is affordable.
            allChoices.Add(new KeyValuePair<Guid, int>(Guid.Empty, -1));
            return allChoices;
        }
       
        /// <summary>
        /// Asks TileController for every placement of the given tiles. tilesToPlace must hold at
        /// least one id, because the fallback reads tilesToPlace[0].
        /// </summary>
        public static List<ConstructionOrder> GetAllConstructionPhaseChoices(Model.Game game, Guid playerId, List<int> tilesToPlace, bool restrictPermutations = false)
        {
            var allChoices = TileController.GetAllChoices(game, playerId, tilesToPlace, restrictPermutations);

            // special case: if we are out of room on our board, return the 'dummy' piece/location combo:
            if (allChoices.Count == 0)
            {
                // The -1 coordinates mark "no legal spot". incrementalTotalValueOfPiece tests XPos
                // < 0 to detect this dummy entry.
                allChoices.Add(new ConstructionOrder() { Orientation = -1, TileId = tilesToPlace[0], XPos = -1, YPos = -1 });
            }
            return allChoices;
        }

        /// <summary>
        /// Reads only the field of move that belongs to the current phase and forwards it to the
        /// message manager. Any other phase throws.
        /// </summary>
        public static void RequestAppropriateAction(Model.Game game, Move move, Guid playerId, IIXSMessageManager messageManager)
        {
            switch (game.GamePhase)
            {
                case GamePhase.SetPricePhase:
                    messageManager.RequestSetPrice(playerId, move.pricingChoices);
                    break;
                case GamePhase.PurchasingPhase:
                    messageManager.RequestPurchase(playerId, move.buyingChoice.Key, move.buyingChoice.Value);
                    break;
                case GamePhase.ConstructionPhase:
                    messageManager.RequestPlaceTile(playerId, move.placingChoice.TileId, move.placingChoice.XPos,
                        move.placingChoice.YPos, move.placingChoice.Orientation);
                    break;
                default:
                    throw new Exception("Don't recognize game phase");
            }
        }

        /// <summary>
        /// valueToEachPlayer is indexed [player row][tile id], and myIndex is the row of the player
        /// setting prices. For each of that player's three available tiles, it compares that
        /// player's value with the highest value to anyone else. It fills valueDelta (the advantage
        /// in gold), estimatedGoldValues (a suggested price) and lowestValueDeltaIndex (the tile
        /// with the smallest advantage). The caller must pass arrays of length 3 or more.
        /// </summary>
        public static void CalculateQuickPricesAndDeltas(Model.Game game, Guid playerId, int myIndex, double[][] valueToEachPlayer, ref double[] valueDelta, ref int[] estimatedGoldValues, ref int lowestValueDeltaIndex, double pointsPerGold, double averageGold, int aiPersonality)
        {
            var maxOtherValueVect = new double[3];
            var myValueVect = new double[3];
            // Any real delta is below this starting value, so the first tile always sets
            // lowestValueDeltaIndex. A strict comparison later keeps the earliest tile on ties.
            var minValueDelta = 999999999.0;
            
            double goldDampener = 1.0;
            // The dampener stays 1 unless the player's gold exceeds the average by more than
            // GOLD_THRESHOLD. In that case it becomes (gold / average) ^ GOLD_EXPONENT. Gold is an
            // int but averageGold is a double, so the division is not truncated.
            if (game.Players[playerId].Gold - averageGold > aiParameters[aiPersonality, (int)(AI_PARAMETER.GOLD_THRESHOLD)])
            {
                goldDampener = Math.Pow(game.Players[playerId].Gold/averageGold, aiParameters[aiPersonality, (int)(AI_PARAMETER.GOLD_EXPONENT)]);
            }

            // Scales POSITION_FACTOR by the player's seat in turn order: 0 for the first player
            // and the full factor for the last. With 4 players, seat 2 gets 2/3 of it. The same
            // amount is added to both weights below.
            double othersDiscount = game.PlayerOrder.IndexOf(playerId)/(game.Players.Count-1.0)*aiParameters[aiPersonality, (int)(AI_PARAMETER.POSITION_FACTOR)];

            double currentValPredWeight = aiParameters[aiPersonality, (int) (AI_PARAMETER.PRICE_FACTOR_ME)] + othersDiscount;
            double maxValPredWeight = aiParameters[aiPersonality, (int) (AI_PARAMETER.PRICE_FACTOR_OPP)] + othersDiscount;

            // From round index 4 on, 0.1 of weight moves from the opponents' valuation to the
            // player's own.
            if (game.CurrentRoundIndex > 3)
            {
                currentValPredWeight += 0.1;
                maxValPredWeight -= 0.1;
            }

            // go through all three tiles to see how many points each is worth
            for (int tileIterator = 0; tileIterator < 3; tileIterator++)
            {
                // get largest value and the id of this value
                for (int i = 0; i < valueToEachPlayer.Length; i++)
                {
                    // The tile id is looked up again for each player row, but it depends only on
                    // tileIterator.
                    var pieceId = game.Players[playerId].AvailableTiles[tileIterator];
                    //  record the value of playing the piece for the desired player
                    if (i == myIndex)
                    {
                        myValueVect[tileIterator] = valueToEachPlayer[i][pieceId];
                    }
                        //  if the value is worth more to this player, add it
                    else if (valueToEachPlayer[i][pieceId] > maxOtherValueVect[tileIterator])
                    {
                        maxOtherValueVect[tileIterator] = valueToEachPlayer[i][pieceId];
                    }
                }

                // worth relatively speaking
                valueDelta[tileIterator] = (myValueVect[tileIterator] - maxOtherValueVect[tileIterator]*0.999)/pointsPerGold;
                

                // adjust this fake price for wealthy AI's
                var goldAboveAverage = game.Players[playerId].Gold - averageGold;
                var slopeValue = 0.15;
                // if you are above averages gold, you are considered worth more
                if (goldAboveAverage > 0)
                    valueDelta[tileIterator] += goldAboveAverage*myValueVect[tileIterator]*slopeValue/pointsPerGold;
                    // if you are below averages gold, you are considered worth less
                else
                    valueDelta[tileIterator] += goldAboveAverage * maxOtherValueVect[tileIterator] * slopeValue /
                                                pointsPerGold;

                
                // record the lowest delta and it's index
                if (valueDelta[tileIterator] < minValueDelta)
                {
                    minValueDelta = valueDelta[tileIterator];
                    lowestValueDeltaIndex = tileIterator;
                }

                // calculate what we think the tile should be worth
                estimatedGoldValues[tileIterator] = (int)(goldDampener * (currentValPredWeight * myValueVect[tileIterator] + maxValPredWeight * maxOtherValueVect[tileIterator]) / pointsPerGold + 0.5);
            }
        }

        /// <summary>
        /// Estimates the chance that a region with openEdges open edges closes within turnsToGo
        /// turns. A closed region returns 1, and no turns left returns 0. Otherwise the result is 1
        /// - exp(-0.4 + slope*turns/(openEdges - 0.525)), with a slope chosen by landscape type.
        /// Example: 2 edges, 3 turns and the default slope give 1 - exp(-0.6226), about 0.46.
        /// </summary>
        public static double estimateCompletionPercentage(Model.Game game, int openEdges, LandscapeType regionType, int turnsToGo, int personality)
        {
            if (openEdges == 0)
                return 1.0;
            if (turnsToGo == 0)
                return 0.0;
            double slope = -0.10944; // based on 100000 runs of random placement

            if (regionType == LandscapeType.Pasture)
                slope = -0.14544;
            else if (regionType == LandscapeType.Farmland)
                slope = -0.06726;

            // For positive edge counts, the exponent stays below -0.4, so the estimate is at least
            // about 0.33. Math.Max clamps the cases where a non-positive edge count flips the sign
            // and would push the value below zero.
            return Math.Max(0.0, 1.0 - Math.Exp(-0.4 + slope * turnsToGo / (openEdges - 0.525)));
        }

        public static double estimateCompletionPercentage(Model.Game game, Region region, int turnsToGo, int personality)
        {
            return estimateCompletionPercentage(game, region.OpenEdges, region.LandscapeType, turnsToGo, personality);
        }
        /// <summary>
        /// Compares the player with the two highest holdings of a resource across all players,
        /// including the player. It returns the player's amount minus the mean of the top two.
        /// LandscapeObjectType.COUNT is a sentinel meaning gold. Example: holdings 5, 3 and 2 with
        /// the player at 3 give 3 - (5+3)/2 = -1.
        /// </summary>
        public static double DifferenceFromTop2OfResource(Model.Game game, Player player, LandscapeObjectType resource)
        {
            int topOfTwo = 0, topOfOne = 0;
            foreach (var opp in game.Players.Values)
            {
                if (resource == LandscapeObjectType.COUNT)
                {
                    // topOfTwo is the highest value seen and topOfOne the second highest. The >=
                    // lets two equal leaders fill both slots, so holdings 5 and 5 average to 5.
                    // Both start at 0, so an empty player set gives a mean of 0.
                    if (opp.Gold >= topOfTwo)
                    {
                        topOfOne = topOfTwo;
                        topOfTwo = opp.Gold;
                    }
                    else if (opp.Gold > topOfOne)
                    {
                        topOfOne = opp.Gold;
                    }
                }
                else
                {
                    if (opp.LandscapeObjects[(int) resource] >= topOfTwo)
                    {
                        topOfOne = topOfTwo;
                        topOfTwo = opp.LandscapeObjects[(int) resource];
                    }
                    else if (opp.LandscapeObjects[(int) resource] > topOfOne)
                    {
                        topOfOne = opp.LandscapeObjects[(int) resource];
                    }
                }
            }

            // for gold, return in received precision
            if (resource == LandscapeObjectType.COUNT)
            {
                return player.Gold - (topOfTwo + topOfOne) * 0.5;
            }
            else
            {
                return player.LandscapeObjects[(int) resource] - (topOfTwo + topOfOne)*0.5;
            }
        }

        /// <summary>
        /// Predicts the largest region of a landscape type if the tile goes at location. Each side
        /// of the tile that has that type is scored as its merged size plus open edges times
        /// INCREASED_SIZE_FROM_INCOMPLETE, then weighted by the completion estimate. The result is
        /// the larger of that and the best existing region.
        /// </summary>
        private static double LargestPredictedRegionOfTypeIfPlaced(Model.Game game, Player player, LandscapeType type, int turnsToGo, int tileId, int location, int personality)
        {
            double value = LargestPredictedRegionOfType(game, player, type, turnsToGo, personality);
            // if this is the first tile of a region not yet in the map
            if (value < 1 && game.LandscapeTiles[tileId].LandscapeTypes[4] == type)
            {
                value = 1;
            }

            for (int pos = 0; pos < 4; pos++)
            {
                // consider value of the central region too
                if (game.LandscapeTiles[tileId].LandscapeTypes[pos] == type)
                {
                    int newOpenEdges = NumOpenEdgesInRegionIfPlaced(game, player, game.LandscapeTiles[tileId], location, (Position)pos);

                    double thisValue = SizeOfRegionIfPlaced(game, player, game.LandscapeTiles[tileId], location, (Position)pos) + newOpenEdges * aiParameters[personality, (int)AI_PARAMETER.INCREASED_SIZE_FROM_INCOMPLETE];
                    double completionPerc = estimateCompletionPercentage(game, newOpenEdges, type, turnsToGo, personality);

                    if (thisValue * completionPerc > value)
                    {
                        value = thisValue * completionPerc;
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Returns the best weighted size over the player's regions of the given type, or 0 if the
        /// player has none. The weighted size is (tiles + open edges *
        /// INCREASED_SIZE_FROM_INCOMPLETE) times the completion estimate.
        /// </summary>
        public static double LargestPredictedRegionOfType(Model.Game game, Player player, LandscapeType type, int turnsToGo, int personality)
        {
            double value = 0;
            foreach (var reg in player.Regions.Values)
            {
                if (reg.LandscapeType == type)
                {
                    double thisValue = reg.TileIds.Count + reg.OpenEdges*aiParameters[personality,(int)AI_PARAMETER.INCREASED_SIZE_FROM_INCOMPLETE];
                    double completionPerc = estimateCompletionPercentage(game, reg, turnsToGo, personality);
                    if (thisValue * completionPerc > value)
                    {
                        value = thisValue * completionPerc;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Same weighting as LargestPredictedRegionOfType, applied to one region.
        /// </summary>
        public static double WeightedCompletedRegionSize(Model.Game game, Region region, int turnsToGo, int personality)
        {
            return (region.TileIds.Count + region.OpenEdges * aiParameters[personality, (int)AI_PARAMETER.INCREASED_SIZE_FROM_INCOMPLETE]) * estimateCompletionPercentage(game, region, turnsToGo, personality);
        }

        /// <summary>
        /// Counts the open edges the region at regionPos would have after placing the tile. Each
        /// tile side in that region adds 1. The first contact with a neighbouring region adds that
        /// region's open edges minus 2, which closes both the new side and the neighbour's matching
        /// side. A further contact with the same region subtracts 2. Example: two sides both
        /// touching a region with 3 open edges give (1 + 1) + (1 - 2) = 1.
        /// </summary>
        private static int NumOpenEdgesInRegionIfPlaced(Model.Game game, Player player, LandscapeTile tile, int location, Position regionPos)
        {
            // A central region contained in the tile has no edge on the board, so it counts as
            // already closed.
            if (regionPos == Position.Center && tile.hasCentralRegion())
            {
                return 0;
            }

            // tile.RegionIds holds the tile's own region numbers. Neighbours are mapped to
            // player-level region ids through GetRegionId, which are the keys of player.Regions.
            int regionId = tile.RegionIds[(int) regionPos];
            var touchedRegions = new List<int>();
            int total = 0;
            for (int i = 0; i < 4; i++)
            {
                if (tile.RegionIds[i] == regionId)
                {
                    // one open edge so far
                    total++;
                    // check if there is a connecting tile NESW directions
                    int neighbourLocation = location + OFFSET4[i];
                    if (player.Tiles[neighbourLocation] != 255)
                    {
                        int neighbourRegionId =
                            TileController.GetRegionId(game.LandscapeTiles[player.Tiles[neighbourLocation]],
                                TileController.GetOppositePosition((Position)i));
                        if (touchedRegions.IndexOf(neighbourRegionId) >= 0)
                        {
                            total -= 2; 
                        }
                        else
                        {
                            touchedRegions.Add(neighbourRegionId);
                            total += player.Regions[neighbourRegionId].OpenEdges - 2;
                        }
                    }
                }
            }

            return total;
        }

        /// <summary>
        /// Returns 1 for the new tile plus the tile counts of each distinct player region it joins
        /// through sides in the chosen region. Touching the same neighbour region twice counts it
        /// once.
        /// </summary>
        private static int SizeOfRegionIfPlaced(Model.Game game, Player player, LandscapeTile tile, int location, Position regionPos)
        {
            if (regionPos == Position.Center && tile.hasCentralRegion())
            {
                return 1;
            }

            int regionId = tile.RegionIds[(int)regionPos];
            var touchedRegions = new List<int>();
            int total = 1; // we are adding a tile
            for (int i = 0; i < 4; i++)
            {
                if (tile.RegionIds[i] == regionId)
                {
                    
                    int neighbourLocation = location + OFFSET4[i];
                    if (player.Tiles[neighbourLocation] != 255)
                    {
                        int neighbourRegionId =
                            TileController.GetRegionId(game.LandscapeTiles[player.Tiles[neighbourLocation]],
                                TileController.GetOppositePosition((Position)i));
                        if (!touchedRegions.Contains(neighbourRegionId))
                        {
                            touchedRegions.Add(neighbourRegionId);
                            total += player.Regions[neighbourRegionId].TileIds.Count;
                        }
                    }
                }
            }

            return total;
        }

        /// <summary>
        /// Counts the tile's four sides whose joined region would have exactly 2 tiles. The Points3
        /// scoring uses this count as a penalty.
        /// </summary>
        private static int numSize2RegionsCreated(Model.Game game, Player player, LandscapeTile tile, int location)
        {
            int total = 0;
            for (int i = 0; i < 4; i++)
            {
                if (SizeOfRegionIfPlaced(game, player, tile, location, (Position)i) == 2)
                {
                    total++;
                }
            }

            return total;
        }

        /// <summary>
        /// Adds to increasedValue, by resource type, the expected gain in bonus-tile scoring from
        /// placing pieceId at (x, y). It returns whether anything was added. For each occupied
        /// neighbour, bonus tiles in the touched region add (completion after placing - completion
        /// now) * GainedScore / RequiredRessourceAmount, but only if placing reduces that region's
        /// open edges. increasedValue must be indexable by the resource types used.
        /// </summary>
        private static bool helpedIncreaseScrollValue(Model.Game game, Player player, int pieceId, int x, int y, 
             ref double[] increasedValue, int personality)
        {
            // only relevant until we reach earning points from multiples each turn
            bool increased = false;
            // Keeps a bonus tile that sits in a region reached from two sides from being counted
            // twice.
            var scoredTiles = new List<int>();
            // On the final round this is 0, so estimateCompletionPercentage returns 1 only for
            // closed regions and 0 otherwise.
            int roundsToGo = game.Rounds.Count - game.CurrentRoundIndex - 1;
            // for each tile to explore;
            int location = 37 * y + x;
            for (int j = 0; j < 4; j++)
            {
                // only relevant for certain objects
                int neighbourLocation = location + IXSBaseAI.OFFSET4[j];
                if (player.Tiles[neighbourLocation] != 255)
                {
                    int regionId =
                        garvoVo.Logic.IXS.Controller.TileController.GetRegionId(
                            game.LandscapeTiles[player.Tiles[neighbourLocation]],
                            garvoVo.Logic.IXS.Controller.TileController.GetOppositePosition((Position)j));
                    // for each tile in the region
                    foreach (int tileId in player.Regions[regionId].TileIds)
                    {
                        // is a specific scoring tile
                        if (game.LandscapeTiles[tileId].BonusScore != null && !scoredTiles.Contains(tileId))
                        {
                            scoredTiles.Add(tileId);
                            // how many open edges there would be if this came to be
                            int newOpenEdges = NumOpenEdgesInRegionIfPlaced(game, player, game.LandscapeTiles[pieceId], location, (Position)j);
                            // if the number of edges would be decreased
                            if (newOpenEdges < player.Regions[regionId].OpenEdges)
                            {
                                increased = true;
                                double increasedCompletionPerc = estimateCompletionPercentage(game, newOpenEdges, player.Regions[regionId].LandscapeType, roundsToGo, personality);
                                increasedCompletionPerc -= estimateCompletionPercentage(game, player.Regions[regionId], roundsToGo, personality);

                                // The cast assumes every BonusScore here is an
                                // EarnScorePerRessourcesAction. Any other action type throws
                                // InvalidCastException.
                                var scoring = (EarnScorePerRessourcesAction)game.LandscapeTiles[tileId].BonusScore;

                                increasedValue[(int) (scoring.RessourceType)] += increasedCompletionPerc * scoring.GainedScore / scoring.RequiredRessourceAmount;
                            }
                        }
                    }
                }
            }

            // A bonus on the placed tile itself counts with a base of 1 plus its completion
            // estimate, the same weighting incrementalFixedValueOfPiece uses for bonus tiles
            // already owned.
            if (game.LandscapeTiles[pieceId].BonusScore != null)
            {
                increased = true;
                int newOpenEdges = NumOpenEdgesInRegionIfPlaced(game, player, game.LandscapeTiles[pieceId], location, Position.Center);
                double newCompletionPerc = estimateCompletionPercentage(game, newOpenEdges, game.LandscapeTiles[pieceId].LandscapeTypes[(int) Position.Center], roundsToGo, personality);
                var thisScoring = (EarnScorePerRessourcesAction) game.LandscapeTiles[pieceId].BonusScore;
                increasedValue[(int) (thisScoring.RessourceType)] += (1.0 + newCompletionPerc) * thisScoring.GainedScore / thisScoring.RequiredRessourceAmount;
            }

            return increased;
        }

        /// <summary>
        /// Counts distinct empty cells next to castle-connected tiles, where the tile has road
        /// entry [d][d] for the side d facing the cell. The cellTouched array (37*37 = 1369 cells)
        /// keeps an empty cell reached from two tiles from being counted twice.
        /// </summary>
        public static int numOpenAreasConnected(Model.Game game, Player player)
        {
            bool[] cellTouched = new bool[1369];
            int total = 0;
            for (int location = 0; location < player.Tiles.Length; location++)
            {
                if (player.Tiles[location] != 255)
                {
                    int tileId = player.Tiles[location];
                    if (game.LandscapeTiles[tileId].ConnectedToCastle)
                    {
                        int neighbourLocation = location + IXSBaseAI.OFFSET4[0];
                        if (player.Tiles[neighbourLocation] == 255 && cellTouched[neighbourLocation] == false && game.LandscapeTiles[tileId].Roads[0][0])
                        {
                            total++;
                            cellTouched[neighbourLocation] = true;
                        }
                        neighbourLocation = location + IXSBaseAI.OFFSET4[1];
                        if (player.Tiles[neighbourLocation] == 255 && cellTouched[neighbourLocation] == false && game.LandscapeTiles[tileId].Roads[1][1])
                        {
                            total++;
                            cellTouched[neighbourLocation] = true;
                        }
                        neighbourLocation = location + IXSBaseAI.OFFSET4[2];
                        if (player.Tiles[neighbourLocation] == 255 && cellTouched[neighbourLocation] == false && game.LandscapeTiles[tileId].Roads[2][2])
                        {
                            total++;
                            cellTouched[neighbourLocation] = true;
                        }
                        neighbourLocation = location + IXSBaseAI.OFFSET4[3];
                        if (player.Tiles[neighbourLocation] == 255 && cellTouched[neighbourLocation] == false && game.LandscapeTiles[tileId].Roads[3][3])
                        {
                            total++;
                            cellTouched[neighbourLocation] = true;
                        }
                    }
                }
            }
            return total;
        }

        //  how many new dead ends does a tile create?
        private static int numDeadEndsCreated(Model.Game game, Player player, int pieceId, int x, int y)
        {
            int total = 0;
            int location = 37 * y + x;
            // first we consider the roads from the new tile:
            for (int j = 0; j < 4; j++)
            {
                if (garvoVo.Logic.IXS.Controller.TileController.GetRoadConnection(game.LandscapeTiles[pieceId], (Position)j))
                {
                    int neighbourLocation = location + IXSBaseAI.OFFSET4[j];
                    int neighbourPiece = player.Tiles[neighbourLocation];
                    if (neighbourPiece != 255 
                                && !garvoVo.Logic.IXS.Controller.TileController.GetRoadConnection(game.LandscapeTiles[neighbourPiece], 
                                                        garvoVo.Logic.IXS.Controller.TileController.GetOppositePosition((Position)j)))
                    {
                        total++;
                    }
                }
                //  now we count the number of  removed dead ends
                else
                {
                    int neighbourLocation = location + IXSBaseAI.OFFSET4[j];
                    int neighbourPiece = player.Tiles[neighbourLocation];
                    if (neighbourPiece != 255
                                && garvoVo.Logic.IXS.Controller.TileController.GetRoadConnection(game.LandscapeTiles[neighbourPiece], 
                                                         garvoVo.Logic.IXS.Controller.TileController.GetOppositePosition((Position)j)))
                    {
                        total++;
                    }
                }
            }
            return total;
        }

        /// <summary>
        /// Returns how many regions the tile would close, counting only regions of onlyType (None
        /// means any type) with at least minSize tiles. numImprovedRegions receives how many
        /// regions lose open edges without closing. Per side, globalRegionsTouched holds the
        /// neighbour's region id or a marker: -97 for a skipped type, -98 for a region merged into
        /// an earlier side, -99 for an empty cell. openEdges and accumTileSize collect merged edge
        /// and size totals on the first side of each tile region.
        /// </summary>
        private static int NumRegionsThisTileCompletes(Model.Game game, Player player, int pieceId, int x, int y, 
                ref int numImprovedRegions, LandscapeType onlyType, int minSize)
        {
            int total = 0;
            int location = 37 * y + x;
            numImprovedRegions = 0;
            // A central region closes as soon as it is placed, so it counts as completed when
            // minSize allows a single tile.
            if (minSize <= 1 && game.LandscapeTiles[pieceId].hasCentralRegion())
            {
                if (onlyType == LandscapeType.None || game.LandscapeTiles[pieceId].LandscapeTypes[(int) Position.Center] == onlyType)
                {
                    total++;
                }
            }
            var globalRegionsTouched = new int[4];
            var touchedBefore = new int[4];
            var openEdges = new int[4];
            var accumTileSize = new int[4];
            var touchedRegions = new int[4];
            for(int i = 0; i < 4; i++)
            {
                touchedRegions[i] = game.LandscapeTiles[pieceId].RegionIds[i];
                int neighbourLocation = location + OFFSET4[i];
                if (player.Tiles[neighbourLocation] != 255)
                {
                    var neighbourTile = game.LandscapeTiles[player.Tiles[neighbourLocation]];
                    globalRegionsTouched[i] = garvoVo.Logic.IXS.Controller.TileController.GetRegionId(neighbourTile,
                                garvoVo.Logic.IXS.Controller.TileController.GetOppositePosition(
                                    (Position)i));
                    // jump this region 
                    if (onlyType != LandscapeType.None && player.Regions[globalRegionsTouched[i]].LandscapeType != onlyType)
                    {
                        globalRegionsTouched[i] = -97;
                        continue;
                    }
                    //one open edge for this because for now we don't know
                    openEdges[i]--;
                    // see if we've touched these regions before for an improved count
                    var skip = false;
                    // Earlier sides that belong to the same tile region decide whether this side's
                    // neighbour is a repeat, a merge into the earlier record, or a fresh region.
                    for (int j = 0; j < i; j++)
                    {
                        //  if we have already touched a global region, we must consider the number of touches
                        if (touchedRegions[j] == touchedRegions[i])
                        {
                            // if already touched, disregard completely
                            if (globalRegionsTouched[j] == globalRegionsTouched[i])
                            {
                                globalRegionsTouched[i] = -98;
                                openEdges[i] = 0;
                                accumTileSize[i] = 0;
                                skip = true;
                                break;
                            }
                            // if the earlier found piece is empty, do not propogate this empty piece here
                            if (globalRegionsTouched[j] == -99)
                            {
                                openEdges[i] += 1;
                                break;
                            }
                            // if the earlier found piece is also empty, it has already been counted
                            if (globalRegionsTouched[j] < 0)
                            {
                                break;
                            }
                            // this is a new region to this piece
                            numImprovedRegions++;
                            //open edges and size will need to be adjusted with this new region
                            openEdges[j] += player.Regions[globalRegionsTouched[i]].OpenEdges;
                            accumTileSize[j] += player.Regions[globalRegionsTouched[i]].TileIds.Count;
                            globalRegionsTouched[i] = -98;
                            openEdges[i] = 0;
                            accumTileSize[i] = 0;
                            skip = true;
                            break;
                        }
                    }
                    // if we haven't touched this region before:
                    if (!skip)
                    {
                        openEdges[i] += player.Regions[globalRegionsTouched[i]].OpenEdges;
                        accumTileSize[i] += player.Regions[globalRegionsTouched[i]].TileIds.Count;
                    }
                }
                // no tile in this position
                else
                {
                    // The new tile's side faces an empty cell, so it stays open. If an earlier
                    // side of the same tile region already holds a real region, that record gains
                    // the open edge. Example: one side joins a region with 1 open edge and 2 tiles
                    // (openEdges 0), and the other side is empty, raising it to 1. Nothing is
                    // completed and, since 1 is not below 1, nothing is improved.
                    globalRegionsTouched[i] = -99;
                    // is this an empty space that has been touchene reviously
                    for (int j = 0; j < i; j++)
                    {
                        if (touchedRegions[j] == touchedRegions[i] && globalRegionsTouched[j] >= 0)
                        {
                            openEdges[j] += 1;
                            break;
                        }
                    }
                }
            }

            // consolidate info on tile completion info.
            for (int i = 0; i < 4; i++)
            {
                // Only sides holding a real region id are judged. A record at 0 open edges is a
                // completed region if its tiles plus the new one reach minSize. Otherwise, it
                // counts as improved when its open edges fall below the region's current count.
                if (globalRegionsTouched[i] >= 0)
                {
                    if (openEdges[i] == 0)
                    {
                        //add one accumulated tilesize for this piece
                        if (accumTileSize[i] + 1 >= minSize)
                        {
                            total++;
                        }
                    }
                    // open edges are reduced by playing this piece
                    else if (openEdges[i] < player.Regions[globalRegionsTouched[i]].OpenEdges)
                    {
                        numImprovedRegions++;
                    }
                }

            }
            return total;
        }

        /// <summary>
        /// Fills valueToEachPlayer[row][tileId] and bestLocation[row][tileId] for the candidate
        /// tiles, with rows in game.PlayerGuidsSorted order. Every player is scored with the
        /// thinking AI's personality. With onlyCurrentPlayer set, other rows keep their previous
        /// contents.
        /// </summary>
        public static void calculateValueOfAllPieces(Model.Game game, ref double[][] valueToEachPlayer, 
            ref ConstructionOrder[][] bestLocation, Guid thinkingPlayer, int thinkingPersonality, AIMessageManager aimm, bool onlyCurrentPlayer=false)
        {
            var possiblePieces = new List<int>();

            if (game.GamePhase != GamePhase.ConstructionPhase)
            {
                foreach (var item in game.Players.Values)
                {
                    // consider all pieces for everyone - price choices can have very high value
                    foreach (var pieceId in item.AvailableTiles)
                    {
                        // only consider pieces that are available for purchase
                        if (game.GamePhase == GamePhase.SetPricePhase || item.TilePrices[item.AvailableTiles.IndexOf(pieceId)] > 0)
                        {
                            possiblePieces.Add(pieceId);
                        }
                    }
                }
            }
            // else if we are in construction phase, only consider my own remaining pieces.
            else
            {
                foreach (var pieceId in game.Players[thinkingPlayer].TilesToPlace)
                {
                    possiblePieces.Add(pieceId);
                }

            }

            // if this player has already placed construction orders, unplace them for move selection without irrelevant pieces
            var removedConstructionOrders = false;
            // Pending placements are applied through aimm so valuations see the board as it will
            // be. UndoPriorConstructionOrders must follow once scoring ends, or the temporary
            // placements remain on the model.
            if (game.Players[thinkingPlayer].TilePlacementOrders.Count > 0)
            {
                removedConstructionOrders = true;
                aimm.PlacePriorConstructionOrders(thinkingPlayer);
            }

            // for each possible piece, consider how valuable it is to the AI vs other philplayers, and where it would be best placed
            foreach (var pieceId in possiblePieces)
            {
                for (int i = 0; i < valueToEachPlayer.Length; i++)
                {
                    if (onlyCurrentPlayer && game.PlayerGuidsSorted[i] != thinkingPlayer) continue;
                    valueToEachPlayer[i][pieceId] = incrementalTotalValueOfPiece(game, game.Players[game.PlayerGuidsSorted[i]], pieceId, ref bestLocation[i][pieceId], thinkingPersonality);
                }
            }

            if (removedConstructionOrders)
            {
                aimm.UndoPriorConstructionOrders();
            }
        }

        /// <summary>
        /// Returns the fixed value plus the best placement value over all legal spots, and stores
        /// the winning spot in bestConstruction. With no legal spot, it returns -91 and the dummy
        /// order, so callers still get a placeable-looking choice.
        /// </summary>
        public static double incrementalTotalValueOfPiece(Model.Game game, Player player, int pieceId, ref ConstructionOrder bestConstruction, int thinkingPersonality)
        {
            double totalBestValue = incrementalFixedValueOfPiece(game, player, pieceId, thinkingPersonality);

            // The -99 floor means a spot must score above -99 to be chosen. If none does,
            // bestConstruction keeps whatever the caller passed in. A strict comparison keeps the
            // earliest spot on ties.
            double bestVariableValue = -99;
            
            var allChoices = GetAllConstructionPhaseChoices(game, player.Id, new List<int>() { pieceId});
            
            if (allChoices[0].XPos < 0)
            {
                // if we can't place any pieces, set the value to a very negative amount but return some choice so others playing a piece won't crash.
                bestConstruction = allChoices[0];
                return -91;
            }
            
            foreach (var option in allChoices)
            {
                var thisValue = incrementalVariableValueOfPiece(game, player, pieceId, option.XPos, option.YPos, option.Orientation, thinkingPersonality);
                                
                if (thisValue > bestVariableValue)
                {
                    bestVariableValue = thisValue;
                    bestConstruction = option;
                }
            }
            return totalBestValue + bestVariableValue;
        }

        /// <summary>
        /// Scores what a tile is worth regardless of where it goes. The sum starts with the base
        /// tile value plus BASE_PER_ROUND per remaining round, then adds terms from the active
        /// round scorings, from bonus-tile resource values, and from whisky in early rounds.
        /// </summary>
        public static double incrementalFixedValueOfPiece(Model.Game game, Player player, int pieceId, int personality)
        {
            var piece = game.LandscapeTiles[pieceId];

            // the non-variable part of scoring:
            double totalValue = aiParameters[personality, (int)AI_PARAMETER.BASE_TILE_VALUE] + aiParameters[personality, (int)AI_PARAMETER.BASE_PER_ROUND] * (game.Rounds.Count - game.CurrentRoundIndex - 1);

            // add the number of scrolling objects for certain scores
            var roundsThrough = new List<int>[4];
            for (int i = 0; i < 4; i++)
            {
                roundsThrough[i] = new List<int>();
            }
            for (int j = game.CurrentRoundIndex; j < game.Rounds.Count; j++)
            {
                foreach (var r in game.Rounds[j])
                {
                    roundsThrough[r].Add(j - game.CurrentRoundIndex);
                }
            }

            // add the artificial earning potential of various things
            for (int i = 0; i < 4; i++)
            {
                if (roundsThrough[i].Count != 0)
                {
                    double numberRoundsThrough = 0;
                    // Later rounds weigh more. The table is indexed by absolute round, so it
                    // covers rounds 0 to 5 only.
                    var roundValues = new double[6]{0.55, 0.55, 0.75, 0.95, 1.15, 1.35 };
                    for (int round = game.CurrentRoundIndex; round < game.Rounds.Count; round++)
                    {
                        foreach (var r in game.Rounds[round])
                        {
                            if (r == i)
                            {
                                numberRoundsThrough += roundValues[round];
                            }
                        }
                    }
                    // Example: slot active in rounds 2 and 4 with the current round 2 gives
                    // numberRoundsThrough 0.75 + 1.15 = 1.9. cumulativeRoundsThrough drops the
                    // current round's weight, giving 1.15, for gains that cannot pay off this
                    // round.
                    double cumulativeRoundsThrough = numberRoundsThrough;
                    if (roundsThrough[i][0] == 0)
                    {
                        cumulativeRoundsThrough -= roundValues[game.CurrentRoundIndex];
                    }
                    // Scorings that depend on placement break here without adding anything.
                    // incrementalVariableValueOfPiece scores them instead.
                    switch (game.RoundScorings[i].Id)
                    {
                        case (int)RoundScoringType.Squares:
                            break;
                        case (int)RoundScoringType.RegionCompleted:
                            break;
                        case (int)RoundScoringType.Points3:
                            break;
                        case (int)RoundScoringType.FarmAnimals:
                            break;
                        case (int)RoundScoringType.ConnectedCow:
                            break;
                        case (int)RoundScoringType.LongestLighthouseShip2:
                            break;
                        case (int)RoundScoringType.NumberOfConnectedRoadTiles:
                            break;
                        case (int)RoundScoringType.VirticalLines:
                            break;
                        case (int)RoundScoringType.Points2:
                            break;
                        case (int)RoundScoringType.CastleGroup:
                            break;
                        case (int) RoundScoringType.Sheep:
                            // Adds the player's existing sheep count, independent of this piece,
                            // times the weighted rounds.
                            totalValue += player.LandscapeObjects[(int) LandscapeObjectType.Sheep]*numberRoundsThrough;
                            break;
                        case (int) RoundScoringType.BrochsSet:
                            // the larger the sum of broch value and this piece's value the better
                            totalValue += piece.GetAllLandscapeObjects(LandscapeObjectType.Broch)*numberRoundsThrough*aiParameters[personality, (int)AI_PARAMETER.PROGRESSIVE_BROCHS];
                            break;
                        // Compares the player's cattle, lighthouse and broch counts. For each of
                        // the piece's farm, lighthouse and broch objects, the matching count
                        // scores as follows. At the minimum it adds CONTRIBUTE_SET_OF_3 per
                        // weighted round if all three counts are equal, otherwise 5 minus it.
                        // Between minimum and maximum it adds CONTRIBUTE_SET_OF_3 per cumulative
                        // round. At the maximum it adds nothing. Example: cattle 1, lighthouses 2
                        // and brochs 2 with a farm piece give numberRoundsThrough*(5 -
                        // CONTRIBUTE_SET_OF_3).
                        case (int) RoundScoringType.SetOfBuildings:
                            // progressivley best to put pieces of the same value
                            int cows = player.LandscapeObjects[(int)LandscapeObjectType.Cattle];
                            int lh = player.LandscapeObjects[(int)LandscapeObjectType.Lighthouse];
                            int brochs = player.LandscapeObjects[(int)LandscapeObjectType.Broch];
                            int minTotal = Math.Min(cows, Math.Min(lh, brochs));
                            int maxTotal = Math.Max(cows, Math.Max(lh, brochs));
                            if (piece.GetAllLandscapeObjects(LandscapeObjectType.Farm) > 0)
                            {
                                if (cows == minTotal)
                                {
                                    totalValue += numberRoundsThrough*((cows == maxTotal) ? aiParameters[personality, (int)AI_PARAMETER.CONTRIBUTE_SET_OF_3 ]: 5.0 - aiParameters[personality, (int)AI_PARAMETER.CONTRIBUTE_SET_OF_3]);
                                }
                                else if (cows < maxTotal)
                                {
                                    totalValue += cumulativeRoundsThrough*aiParameters[personality, (int)AI_PARAMETER.CONTRIBUTE_SET_OF_3];
                                }
                            }
                            if (piece.GetAllLandscapeObjects(LandscapeObjectType.Lighthouse) > 0)
                            {
                                if (lh == minTotal)
                                {
                                    totalValue += numberRoundsThrough*((lh == maxTotal) ? aiParameters[personality, (int)AI_PARAMETER.CONTRIBUTE_SET_OF_3] : 5.0 - aiParameters[personality, (int)AI_PARAMETER.CONTRIBUTE_SET_OF_3]);
                                }
                                else if (lh < maxTotal)
                                {
                                    totalValue += cumulativeRoundsThrough*aiParameters[personality, (int)AI_PARAMETER.CONTRIBUTE_SET_OF_3] ;
                                }
                            }
                            if (piece.GetAllLandscapeObjects(LandscapeObjectType.Broch) > 0)
                            {
                                if (brochs == minTotal)
                                {
                                    totalValue += numberRoundsThrough*((brochs == maxTotal) ? aiParameters[personality, (int)AI_PARAMETER.CONTRIBUTE_SET_OF_3] : 5.0 - aiParameters[personality, (int)AI_PARAMETER.CONTRIBUTE_SET_OF_3]);
                                }
                                else if (brochs < maxTotal)
                                {
                                    totalValue += cumulativeRoundsThrough*aiParameters[personality, (int)AI_PARAMETER.CONTRIBUTE_SET_OF_3];
                                }
                            }
                            break;
                        case (int) RoundScoringType.MostWhisky:
                            int numWhisky = piece.GetAllLandscapeObjects(LandscapeObjectType.Whisky);
                            if (numWhisky > 0)
                            {
                                var pointsDiff = IXSBaseAI.DifferenceFromTop2OfResource(game, player, LandscapeObjectType.Whisky);
                                var slope = aiParameters[personality, (int) AI_PARAMETER.LOGISTIC_SLOPE_WHISKY_SHIPS];
                                var intercept = aiParameters[personality, (int) AI_PARAMETER.LOGISTIC_INT];
                                // A logistic curve in the player's lead over the top two. Its
                                // derivative logit*(1-logit)*slope is the gain per extra object.
                                // It doubles when the player trails by more than 1.6 and is scaled
                                // by 3 with fewer than three players, otherwise by 5. Example:
                                // intercept 0, slope 1 and a lead of 0 give 0.25, times 5 = 1.25
                                // per whisky per weighted round.
                                double logitVal = 1.0/(1.0 + Math.Exp(-intercept - slope*pointsDiff));
                                var deriv = logitVal*(1 - logitVal)*slope;
                                if (pointsDiff < -1.6) deriv*= 2;
                                var roundsValStr = (game.Players.Count < 3 ? 3 : 5)*deriv;
                                totalValue += numberRoundsThrough * roundsValStr * numWhisky;
                            }
                            break;
                        case (int)RoundScoringType.LongestLighthouseShip:
                            // progressivley best to put pieces of the same value
                            int ships = piece.GetAllLandscapeObjects(LandscapeObjectType.Ship);
                            if (ships > 0)
                            {
                                var pointsDiff = IXSBaseAI.DifferenceFromTop2OfResource(game, player, LandscapeObjectType.Ship);
                                var slope = aiParameters[personality, (int)AI_PARAMETER.LOGISTIC_SLOPE_WHISKY_SHIPS];
                                var intercept = aiParameters[personality, (int)AI_PARAMETER.LOGISTIC_INT];
                                double logitVal = 1.0 / (1.0 + Math.Exp(-intercept - slope * pointsDiff));
                                var deriv = logitVal * (1 - logitVal) * slope;
                                if (pointsDiff < -1.6) deriv *= 2;
                                var roundsValStr = (game.Players.Count < 3 ? 3 : 5) * deriv;
                                totalValue += numberRoundsThrough * roundsValStr * ships;
                            }
                            break;
                        case (int)RoundScoringType.MostGold:
                            // progressivley best to put pieces of the same value
                            int numMyGold = piece.GetAllLandscapeObjects(LandscapeObjectType.Whisky);
                            if (numMyGold > 0)
                            {
                                int sum = 0;
                                foreach (int roundNumber in roundsThrough[i])
                                {
                                    sum += numMyGold * roundNumber;
                                }

                                // COUNT selects gold in DifferenceFromTop2OfResource. The doubling
                                // threshold here is a lead of -9.9.
                                var pointsDiff = IXSBaseAI.DifferenceFromTop2OfResource(game, player, LandscapeObjectType.COUNT);
                                var slope = aiParameters[personality, (int)AI_PARAMETER.LOGISTIC_SLOPE_GOLD];
                                var intercept = aiParameters[personality, (int)AI_PARAMETER.LOGISTIC_INT];
                                double logitVal = 1.0 / (1.0 + Math.Exp(-intercept - slope * pointsDiff));
                                var deriv = logitVal * (1 - logitVal) * slope;
                                if (pointsDiff < -9.9) deriv *= 2;
                                var roundsValStr = (game.Players.Count < 3 ? 3 : 5) * deriv;
                                totalValue += roundsValStr * sum;
                            }
                            break;
                        default:
                            throw new Exception("Unknown score tile");
                    }
                }
            }

            // future scrolling bonus objects:
            var scrollValue = new double[(int)LandscapeObjectType.COUNT];
            int roundsToGo = game.Rounds.Count - game.CurrentRoundIndex - 1;
            for (int j = 0; j < scrollValue.Length; j++)
            {
                // Columns 14 onward hold per-object-type values per remaining round, one column
                // per LandscapeObjectType up to COUNT. loadParameters fills them up to column 21.
                scrollValue[j] = aiParameters[personality, (int) AI_PARAMETER.BASE_VALUE_OBJECTS_PER_ROUND_SHEEP + j] * roundsToGo;
            }

            foreach (var tile in player.TileList)
            {
                if (game.LandscapeTiles[tile].BonusScore != null)
                {
                    var scoring = (EarnScorePerRessourcesAction) game.LandscapeTiles[tile].BonusScore;
                    var resourceType = scoring.RessourceType;
                    var number = scoring.RequiredRessourceAmount;
                    double value = scoring.GainedScore;

                    // discount based on some measure of completion
                    
                    value *= 1.0 +
                             estimateCompletionPercentage(game, player.Regions[game.LandscapeTiles[tile].RegionIds[(int)Position.Center]], roundsToGo, personality);

                   
                    scrollValue[(int) resourceType] += value/number;
                }
            }

            for (int j = 0; j < scrollValue.Length; j++)
            {
                totalValue += scrollValue[j]*piece.GetAllLandscapeObjects((LandscapeObjectType) j);
            }

            // value these gold pieces higher in the early rounds and less in later rounds
            totalValue += aiParameters[personality, (int)AI_PARAMETER.CUMULATIVE_VALUE_OF_WHISKY_0_ROUNDS_TO_GO + roundsToGo] * piece.GetAllLandscapeObjects(LandscapeObjectType.Whisky);

            return totalValue;
        }

        /// <summary>
        /// Scores one placement of pieceId at (x, y) with the given orientation. It covers the
        /// round scorings that depend on neighbours, the gain to nearby bonus tiles, and a cost per
        /// road mismatch. The shared tile object's Orientation is changed for the length of the
        /// call, because the helpers read the rotated tile, and is set back just before returning.
        /// </summary>
        public static double incrementalVariableValueOfPiece(Model.Game game, Player player, int pieceId, int x, int y, int orientation, int personality, bool printFactor=false)
        {
            var piece = game.LandscapeTiles[pieceId];
            int oldOrientation = piece.Orientation;
            piece.Orientation = orientation;
            int position = 37*y + x;

            // the value resulting from adjoining tiles
            int upLeft = position - 37 - 1;
            int up = position - 37;
            int upRight = position - 37 + 1;
            int left = position - 1;
            int right = position + 1;
            int down = position + 37;
            int downRight = position + 37 + 1;
            int downLeft = position + 37 - 1;

            // Each flag tells whether the neighbouring cell in that direction holds a tile. The >=
            // 0 and Length checks keep the index inside the array.
            bool upLeftSpace = upLeft >= 0 && player.Tiles[upLeft] != 255;
            bool upSpace = up >= 0 && player.Tiles[up] != 255;
            bool upRightSpace = upRight >= 0 && player.Tiles[upRight] != 255;
            bool leftSpace = left >= 0 && player.Tiles[left] != 255;
            bool rightSpace = right < player.Tiles.Length && player.Tiles[right] != 255;
            bool downSpace = down < player.Tiles.Length && player.Tiles[down] != 255;
            bool downRightSpace = downRight < player.Tiles.Length && player.Tiles[downRight] != 255;
            bool downLeftSpace = downLeft < player.Tiles.Length && player.Tiles[downLeft] != 255;
        
            // 2 tiles adjacent is more valuable than three and the double lone tile case
            double totalValue = 0;
            
            var roundsThrough = new List<int>[4];
            for (int i = 0; i < 4; i++)
            {
                roundsThrough[i] = new List<int>();
            }
            for (int j = game.CurrentRoundIndex; j < game.Rounds.Count; j++)
            {
                foreach (var r in game.Rounds[j])
                {
                    roundsThrough[r].Add(j - game.CurrentRoundIndex);
                }
            }
            for (int i = 0; i < 4; i++)
            {
                if (roundsThrough[i].Count != 0)
                {
                    double numberRoundsThrough = 0;
                    var roundValues = new double[6] { 0.55, 0.55, 0.75, 0.95, 1.15, 1.35 };
                    for (int round = game.CurrentRoundIndex; round < game.Rounds.Count; round++)
                    {
                        foreach (var r in game.Rounds[round])
                        {
                            if (r == i)
                            {
                                numberRoundsThrough += roundValues[round];
                            }
                        }
                    }
                    double cumulativeRoundsThrough = numberRoundsThrough;
                    if (roundsThrough[i][0] == 0)
                    {
                        cumulativeRoundsThrough -= roundValues[game.CurrentRoundIndex ];
                    }
                    switch (game.RoundScorings[i].Id)
                    {
                        case (int)(RoundScoringType.Sheep):
                            break;
                        case (int)(RoundScoringType.BrochsSet):
                            break;
                        case (int)(RoundScoringType.SetOfBuildings):
                            break;
                        case (int)(RoundScoringType.LongestLighthouseShip):
                            break;
                        case (int)(RoundScoringType.MostWhisky):
                            break;
                        case (int)(RoundScoringType.MostGold):
                            break;
                        case (int)(RoundScoringType.Squares):
                            // Counts 2x2 blocks that this tile would finish, each needing one
                            // diagonal and both orthogonal neighbours. Finished blocks score 2
                            // minus NEW_L_SHAPE per weighted round. Without one, two or more
                            // orthogonal neighbours score NEW_L_SHAPE minus NEW_LONE_TILE, and
                            // fewer score NEW_LONE_TILE, both per cumulative round.
                            int numAdjacent = 0;
                            if (upLeftSpace && upSpace && leftSpace)
                                numAdjacent++;
                            if (upRightSpace && upSpace && rightSpace)
                                numAdjacent++;
                            if (downLeftSpace && downSpace && leftSpace)
                                numAdjacent++;
                            if (downRightSpace && downSpace && rightSpace)
                                numAdjacent++;

                            if (numAdjacent > 0)
                            {
                                totalValue += (2.0 - aiParameters[personality, (int)AI_PARAMETER.NEW_L_SHAPE]) * numberRoundsThrough * numAdjacent;
                            }
                            else
                            {
                                int numConnections = 0;
                                if (rightSpace)
                                    numConnections++;
                                if (downSpace)
                                    numConnections++;
                                if (leftSpace)
                                    numConnections++;
                                if (upSpace)
                                    numConnections++;
                                if (numConnections > 1)
                                    totalValue += (aiParameters[personality, (int)AI_PARAMETER.NEW_L_SHAPE] - aiParameters[personality, (int)AI_PARAMETER.NEW_LONE_TILE]) * cumulativeRoundsThrough;
                                else
                                    totalValue += aiParameters[personality, (int)AI_PARAMETER.NEW_LONE_TILE] * cumulativeRoundsThrough;
                            }
                            break;

                        case (int)(RoundScoringType.RegionCompleted):
                            // calculate the value of a placement here
                            int numImprovedRegions = 0;
                            // A minSize of 0 counts closed regions of any type and size. Closed
                            // regions score per weighted round, and improved ones score
                            // REDUCE_OPEN_EDGES once.
                            int numRegionsCompleted = NumRegionsThisTileCompletes(game, player, pieceId, x, y, ref numImprovedRegions, LandscapeType.None, 0);

                            // num improved regions value multiplied by number of rounds since no scrolling available
                            totalValue += numRegionsCompleted*numberRoundsThrough + numImprovedRegions*aiParameters[personality, (int)AI_PARAMETER.REDUCE_OPEN_EDGES];

                            break;
                        case (int)(RoundScoringType.Points3):
                            // calculate the value of a placement here
                            int numImprovedRegions2 = 0;
                            // Only regions of 3 or more tiles count. Each side that would form a
                            // size-2 region subtracts SIZE_2_REGION_FACTOR, and the net is worth 3
                            // per weighted round.
                            int numRegionsCompleted2 = NumRegionsThisTileCompletes(game, player, pieceId, x, y, ref numImprovedRegions2, LandscapeType.None, 3);
                            int numSize2Created = numSize2RegionsCreated(game, player, piece, position);

                            // value regions completed - the number of size 2 regions prohibited
                            totalValue += 3.0 * (numRegionsCompleted2 - numSize2Created * aiParameters[personality, (int)AI_PARAMETER.SIZE_2_REGION_FACTOR]) * numberRoundsThrough + numImprovedRegions2 * aiParameters[personality, (int)AI_PARAMETER.REDUCE_OPEN_EDGES];

                            break;

                        case (int)(RoundScoringType.FarmAnimals):

                            // value this item based on its animal components
                            int animals = piece.GetAllLandscapeObjects(LandscapeObjectType.Sheep) + piece.GetAllLandscapeObjects(LandscapeObjectType.Cattle);
                            if (animals > 0)
                            {
                                // Animals on a farm tile, or near an existing farm, get the full
                                // value per weighted round. Otherwise they get the
                                // ANIMAL_WITHOUT_FARM share over cumulative rounds.
                                if (piece.GetAllLandscapeObjects(LandscapeObjectType.Farm) > 0)
                                {
                                    // max bonus for this piece to complete a fram
                                    totalValue += numberRoundsThrough*animals;
                                }
                                else if (ActionController.AnyFarmsNearby(game, player, position))
                                {
                                    // max bonus for connecting this animal
                                    totalValue += numberRoundsThrough*animals;
                                }
                                else
                                {
                                    // see if it is possible to connect it, and how valuable the animals are
                                    totalValue += cumulativeRoundsThrough*animals*aiParameters[personality, (int)AI_PARAMETER.ANIMAL_WITHOUT_FARM];
                                }
                            }
                            // if this piece is a farm, discount those animals if you've already given a bonus for having a farm:
                            if (piece.GetAllLandscapeObjects(LandscapeObjectType.Farm) > 0)
                            {
                                // A new farm adds the remaining (1 - ANIMAL_WITHOUT_FARM) share
                                // for animals on the eight surrounding tiles that have no farm
                                // nearby yet.
                                int[] surroundingPositions = OFFSET8;
                                for (int j = 0; j < surroundingPositions.Length; j++)
                                {
                                    int nextTileId = player.Tiles[position + surroundingPositions[j]];
                                    if (nextTileId != 255)
                                    {
                                        var nextTile = game.LandscapeTiles[nextTileId];
                                        animals = nextTile.GetAllLandscapeObjects(LandscapeObjectType.Sheep) + nextTile.GetAllLandscapeObjects(LandscapeObjectType.Cattle);
                                        // if we already have a farm
                                        if (animals > 0 && !ActionController.AnyFarmsNearby(game, player, position + surroundingPositions[j]))
                                        {
                                            totalValue += animals * numberRoundsThrough * (1.0 - aiParameters[personality, (int)AI_PARAMETER.ANIMAL_WITHOUT_FARM]);
                                        }
                                    }
                                }
                            }

                            break;

                        case (int)(RoundScoringType.ConnectedCow):
                            // ignore whether brochs and cattle are created within the valued regions, instead just give animals a small value
                            int numCattle = piece.GetAllLandscapeObjects(LandscapeObjectType.Cattle);
                            // Cattle only score on a tile with roads. They get 2 per weighted
                            // round when the tile links to the castle, otherwise 2 *
                            // UNCONNECTED_FACTOR per cumulative round.
                            if (numCattle > 0 && TileController.HasAnyRoads(piece))
                            {
                                // give persistent bonus if this tile connects to castle, otherwise incremental at end of game
                                if (TileController.WillConnectToCastle(game, player, position, piece))
                                {
                                    totalValue += 2.0 * numberRoundsThrough * numCattle;
                                }
                                else
                                {
                                    totalValue += 2.0 * aiParameters[personality, (int)AI_PARAMETER.UNCONNECTED_FACTOR] * cumulativeRoundsThrough * numCattle;
                                }
                            }
                            break;

                        case (int)(RoundScoringType.LongestLighthouseShip2):
                            // only concern is connecting ships with a lighthouse or vice versa
                            if (piece.GetAllLandscapeObjects(LandscapeObjectType.Ship) > 0 && piece.GetAllLandscapeObjects(LandscapeObjectType.Lighthouse) > 0)
                            {
                                bool multipleConnections = false;
                                for (int j = 0; j < 4; j++)
                                {
                                    // check water boudanry for this piece
                                    if (TileController.GetLandscapeType(piece, (Position)j) == LandscapeType.Water)
                                    {
                                        // check adjacent tile for water boundary
                                        int neighborId = player.Tiles[position + OFFSET4[j]];
                                        if (neighborId != 255)
                                        {
                                            Region reg = player.Regions[TileController.GetRegionId(game.LandscapeTiles[neighborId], TileController.GetOppositePosition((Position) j))];
                                            if (reg.LandscapeObjects[(int) LandscapeObjectType.Lighthouse] > 0 ||
                                                reg.LandscapeObjects[(int)LandscapeObjectType.Ship] > 0)
                                            {
                                                multipleConnections = true;
                                                break;
                                            }
                                        }

                                    }
                                }
                                if (!multipleConnections)
                                {
                                    totalValue += 3 * numberRoundsThrough;
                                }
                            }
                            // for now these remaining piece scrolls just give value if there is a ship next to a bonus tile (lighthouse for now)
                            else if (piece.GetAllLandscapeObjects(LandscapeObjectType.Ship) > 0)
                            {
                                for (int j = 0; j < 4; j++)
                                {
                                    // check water boudanry for this piece
                                    if (TileController.GetLandscapeType(piece, (Position)j) == LandscapeType.Water)
                                    {
                                        // check adjacent tile for water boundary
                                        int neighborId = player.Tiles[position + OFFSET4[j]];
                                        if (neighborId != 255)
                                        {
                                            Region reg = player.Regions[TileController.GetRegionId(game.LandscapeTiles[neighborId], TileController.GetOppositePosition((Position)j))];
                                            // if the ship is not touching a lighthouse
                                            if (reg.LandscapeObjects[(int)LandscapeObjectType.Lighthouse] > 0 
                                                    && reg.LandscapeObjects[(int)LandscapeObjectType.Ship] == 0)
                                            {
                                                totalValue += numberRoundsThrough * 3;
                                                break;
                                            }
                                        }

                                    }
                                }
                            }
                            // for now, these remaining piece scrolls just give value if there is a lighthouse next to a bonus tile (lighthouse for now)
                            else if (piece.GetAllLandscapeObjects(LandscapeObjectType.Lighthouse) > 0)
                            {
                                for (int j = 0; j < 4; j++)
                                {
                                    // check water boudanry for this piece
                                    if (TileController.GetLandscapeType(piece, (Position)j) == LandscapeType.Water)
                                    {
                                        // check adjacent tile for water boundary
                                        int neighborId = player.Tiles[position + OFFSET4[j]];
                                        if (neighborId != 255)
                                        {
                                            Region reg = player.Regions[TileController.GetRegionId(game.LandscapeTiles[neighborId], TileController.GetOppositePosition((Position)j))];
                                            // if the lighthouse is not touching a ship
                                            if (reg.LandscapeObjects[(int)LandscapeObjectType.Ship] > 0
                                                && reg.LandscapeObjects[(int)LandscapeObjectType.Lighthouse] == 0)
                                            {
                                                totalValue += numberRoundsThrough * 3;
                                                break;
                                            }
                                        }

                                    }
                                }
                            }
                            break;

                        case (int)(RoundScoringType.NumberOfConnectedRoadTiles):
                            // A road tile earns 1 per weighted round if it links to the castle,
                            // otherwise UNCONNECTED_FACTOR per cumulative round.
                            if (TileController.HasAnyRoads(piece))
                            {
                                // either this tile connects to a castle or it doesn't and the tile needs to decide based off of random rounds in the future to progressively calculate should easy this tile is to connect
                                if (TileController.WillConnectToCastle(game, player, position, piece))
                                {
                                    totalValue += numberRoundsThrough;
                                }
                                else
                                {
                                    totalValue += cumulativeRoundsThrough*aiParameters[personality, (int)AI_PARAMETER.UNCONNECTED_FACTOR];
                                }
                            }
                            break;
                        case (int)(RoundScoringType.VirticalLines):
                            // numNeighbours starts at 1 for the placed tile and is passed by ref
                            // to the visit helpers along with a copy of the tile list. A column of
                            // 2 scores NEW_COLUMN_OF_2 per cumulative round, a column of 3 scores
                            // 3 minus that per weighted round, and other totals add nothing.
                            int numNeighbours = 1;
                            var neighbours = new List<int>();
                            var tiles = new List<int>(player.TileList);
                            neighbours.Add(pieceId);
                            if (upSpace)
                            {
                                numNeighbours++;
                                ActionController.VisitUpTile(player.Tiles[up], ref numNeighbours, tiles, neighbours, player, game);
                            }
                            if (downSpace)
                            {
                                numNeighbours++;
                                ActionController.VisitDownTile(player.Tiles[down], ref numNeighbours, tiles, neighbours, player, game);
                            }

                            if (numNeighbours == 2)
                            {
                                totalValue += cumulativeRoundsThrough * (aiParameters[personality, (int)AI_PARAMETER.NEW_COLUMN_OF_2]);
                            }
                            else if (numNeighbours == 3)
                            {
                                totalValue += numberRoundsThrough*(3.0 - aiParameters[personality, (int)AI_PARAMETER.NEW_COLUMN_OF_2]);
                            }
                            break;

                        case (int)(RoundScoringType.Points2):
                            // low priority
                            //  only if the piece has a water on it and the player has that in a region
                            if (TileController.HasLandscapeType(game.LandscapeTiles[pieceId], LandscapeType.Water))
                            {
                              
                                // if the corresponding region is already bigger than the average Lake in the map, we discount the bonus
                                foreach (int roundIndex in roundsThrough[i])
                                {
                                    double largestPredictedLake = IXSBaseAI.LargestPredictedRegionOfType(game, player, 
                                        LandscapeType.Water, roundIndex, personality);
                                    double largestPredictedLakeIfPlaced = 
                                        IXSBaseAI.LargestPredictedRegionOfTypeIfPlaced(game, player, LandscapeType.Water, roundIndex,
                                            pieceId, position, personality);
                                    totalValue += 2*(largestPredictedLakeIfPlaced - largestPredictedLake);
                                }
                            }
                            break;

                        case (int)(RoundScoringType.CastleGroup):
                            int numImprovedMountains = 0;
                            // Counts only mountain regions, and doubles the completed and improved
                            // terms of RegionCompleted.
                            int numMountainsCompleted = NumRegionsThisTileCompletes(game, player, pieceId, x, y, ref numImprovedMountains, LandscapeType.Mountain, 0);

                            // num improved regions value multiplied by number of rounds since no scrolling available
                            totalValue += 2.0 * (numMountainsCompleted * numberRoundsThrough + numImprovedMountains * aiParameters[personality, (int)AI_PARAMETER.REDUCE_OPEN_EDGES]);

                            break;

                        default:

                            throw new Exception("Unknown score tile");
                    }
                }
            }

            // consider value of this tile advancing the positions of scrolling objects
            double[] advancedValues = new double[(int)LandscapeObjectType.COUNT];
            // Each resource's gain per object is multiplied by the objects the player holds plus
            // an expected future count: 2 * ACTIVELY_SEEKING_OBJECT_FACTOR * averageObjectsPerTile
            // * rounds left.
            if (helpedIncreaseScrollValue(game, player, pieceId, x, y, ref advancedValues, personality))
            {
                int roundsToGo = game.Rounds.Count - game.CurrentRoundIndex - 1;
                
                for (int j = 0; j < advancedValues.Length; j++)
                {
                    double expectedNumberOfObjectsRemaining = player.LandscapeObjects[j] + 2 * aiParameters[personality, (int)AI_PARAMETER.ACTIVELY_SEEKING_OBJECT_FACTOR] * IXSBaseAI.averageObjectsPerTile[j] * roundsToGo;
                    totalValue += advancedValues[j] * expectedNumberOfObjectsRemaining;
                }
            }
            
            // consider the opportunity cost of creating dead ends
            double deadEnds = aiParameters[personality, (int)AI_PARAMETER.DEAD_END_INT] + aiParameters[personality, (int)AI_PARAMETER.DEAD_END_SLOPE] * game.CurrentRoundIndex;

            // fake value multiplied by the number created
            totalValue += deadEnds * numDeadEndsCreated(game, player, pieceId, x, y);
            // Restoring the orientation must be the last step, after numDeadEndsCreated has read
            // the rotated roads.
            piece.Orientation = oldOrientation;
            return totalValue;

        }

        /// <summary>
        /// Order-sensitive equality: the lists must have equal length and equal values at each
        /// index.
        /// </summary>
        public static bool sameIntList(List<int> x, List<int> y)
        {
            if (x.Count != y.Count)
                return false;
            for (int i = 0; i < x.Count; i++)
            {
                if (x[i] != y[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Linear search using sameIntList, so [1,2] does not match [2,1].
        /// </summary>
        public static bool listContainsIntList(List<List<int>> choices, List<int> x)
        {
            foreach (var list in choices)
            {
                if (sameIntList(list, x))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Matches on orientation, tile id and both coordinates, regardless of object identity.
        /// </summary>
        public static bool listContainsConstructionOrder(List<ConstructionOrder> choices, ConstructionOrder x)
        {
            foreach (var c in choices)
            {
                if (c.Orientation == x.Orientation && c.TileId == x.TileId && c.XPos == x.XPos && c.YPos == x.YPos)
                    return true;
            }
            return false;
        }
        public static void printRegions(Model.Game game)
        {
            foreach (var player in game.Players.Values)
            {
                IXSBaseAI.printRegions(player);
            }
        }
        /// <summary>
        /// Writes one console line per region: the player name, region id, open edges, then its
        /// tile ids each followed by ", ".
        /// </summary>
        public static void printRegions(Player player)
        {
            foreach (var reg in player.Regions.Values)
            {
                Console.Write("{2} Region {0} has {1} open edges: ", reg.Id, reg.OpenEdges, player.Name);
                foreach (var tile in reg.TileIds)
                {
                    Console.Write("{0}, ", tile);
                }
                Console.WriteLine("");
            }
        }
        /// <summary>
        /// Reads comma-separated values in order, so line breaks in the file do not matter. An
        /// empty line gives an empty field, which fails to parse. Each personality consumes 30
        /// values: columns 0-14 and then 28-42. Extra values are ignored, and too few throw when
        /// paramList runs out. The embedded path parses with Double.Parse and the file path with
        /// float.Parse, both using the current culture's number format.
        /// </summary>
        public static void loadParameters(string path, bool loadFromEmbedded)
        {
            var paramList = new List<double>();
            string[] lines;
            
            if (loadFromEmbedded)
            {
                var thisAssembly = typeof(IXSBaseAI).Assembly;
                lines = EmbeddedRessourceReader.ReadAllLinesFromEmbeddedRessource(path, thisAssembly);
            }
            else
            {
                lines = File.ReadAllLines(path);
            }

            {
                foreach (var line in lines)
                {
                    if (loadFromEmbedded)
                    {
                        foreach (var value in line.Split(','))
                        {
                            paramList.Add(Double.Parse(value));
                        }
                    }
                    else
                    {
                        foreach (var value in line.Split(','))
                        {
                            paramList.Add(float.Parse(value));
                        }
                    }
                }
            }
            int index = 0;
            for (int i = 0; i < NUM_PERSONALITIES; i++)
            {
                for (int j = 0; j < (int)AI_PARAMETER.NUM_AI_PARAMETERS; j++)
                {
                    // Columns 22-27 come from the points-per-gold line instead of the file. Each
                    // column holds the running sum for the previous rounds, where round k adds INT
                    // + SLOPE*k. With INT 1 and SLOPE 0.5, they are 0, 1.5, 3.5, 6, 9 and 12.5.
                    // After this block j is 28, so the read below fills
                    // ACTIVELY_SEEKING_OBJECT_FACTOR.
                    if (j == (int)AI_PARAMETER.CUMULATIVE_VALUE_OF_WHISKY_0_ROUNDS_TO_GO)
                    {
                        double baseVal = 0;
                        for (int k = 0; k < 6; k++)
                        {
                            aiParameters[i, j] = baseVal;
                            baseVal += aiParameters[i, (int)AI_PARAMETER.POINTS_PER_GOLD_INT] + aiParameters[i, (int)AI_PARAMETER.POINTS_PER_GOLD_SLOPE] * (k + 1);
                            j++;
                        }
                    }
                    aiParameters[i, j] = paramList[index++];
                    // The one sheep value is copied to columns 15 and 16, doubled into 17-20, and
                    // column 21 is set to 0. Jumping j by 7 resumes the loop at 22.
                    if (j == (int)AI_PARAMETER.BASE_VALUE_OBJECTS_PER_ROUND_SHEEP)
                    {
                        aiParameters[i, j+1] = aiParameters[i, j + 2] = aiParameters[i, j];
                        aiParameters[i, j + 3] = aiParameters[i, j + 4] = aiParameters[i, j + 5] = aiParameters[i, j+6] = 2.0 * aiParameters[i, j];
                        aiParameters[i, j + 7] = 0;
                        j += 7;
                    }
                }
            }

        }


    }
}
