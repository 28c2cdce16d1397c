/*
 * Chooses moves for one player in a turn-based tile game that has pricing, purchasing and
 * construction phases. Prices normally come from a heuristic built on per-tile values and a
 * per-round points-per-gold rate. Personalities above 99 instead run a UCB Monte Carlo over
 * candidate price lists, in round index 5 or inside a simulated game. Purchasing and construction
 * run an alpha-beta search on a working copy: each move goes through a message manager and is
 * rolled back with the game's undo stack, with killer-move ordering and a ten-second deadline. The
 * top-level calls copy the real game and reset the shared search fields before recursing, and
 * EvaluatePlayer turns each position into a point estimate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using garvoVo.BaseLogic.AI;
using garvoVo.Logic.IXS.Model;
using garvoVo.Logic.IXS.Model.Actions;
using garvoVo.Logic.IXS.Controller;

namespace garvoVo.Logic.IXS.AI
{
    /// <summary>
    /// The arrays sized in the constructor are indexed by a player's position in PlayerGuidsSorted
    /// and by landscape tile id. The game given to the constructor therefore fixes those sizes for
    /// every later call.
    /// </summary>
    public class IXSHardAI : IIXSAI, IBaseAi
    {
        /// <summary>
        /// Per player index and tile id, the value filled in by calculateValueOfAllPieces. It is
        /// refreshed only on the heuristic path of DoSetPricePhase; purchase and construction
        /// ordering reuse whatever it last held.
        /// </summary>
        private double[][] valueToEachPlayer;
        /// <summary>
        /// The construction order that calculateValueOfAllPieces paired with each tile's value.
        /// Construction moves that differ from it lose 2000 in move ordering.
        /// </summary>
        private ConstructionOrder[][] bestLocation;

        /// <summary>
        /// Gold-to-points rate per personality and round: intercept plus slope times the rounds
        /// left after round r. With six rounds, round 0 adds five slopes and the last round uses
        /// the intercept alone.
        /// </summary>
        private double[][] pointsPerGold;

        /// <summary>
        /// Row index into aiParameters and pointsPerGold. Values above 99 also switch pricing to
        /// the Monte Carlo path.
        /// </summary>
        public int aiPersonality;

        /// <summary>
        /// Follow-up placements taken from the best chain of a construction search. The next
        /// top-level TreeSearch calls replay them one at a time, in order, without searching.
        /// </summary>
        private List<ConstructionOrder> archivedOrders;
        
        /// <summary>
        /// Bound to gameCopy, so moves requested through it change the working copy and not the
        /// real game; it also carries undo and stop/resume requests during search.
        /// </summary>
        private AIMessageManager aimm;
        /// <summary>
        /// gameCopy is mutated and undone during search. gameOriginal is the snapshot of the real
        /// game taken at the start of a decision; it restores the copy after each playout and picks
        /// the evaluation mode.
        /// </summary>
        private Game gameCopy;
        private Game gameOriginal;

        private bool display;
        private bool debugMode;
        private bool superDebug;

        /// <summary>
        /// The deadline is ten seconds after a top-level search starts. Once timeDone is set, every
        /// search level returns at its next check and no follow-up placements are archived.
        /// </summary>
        private DateTime timeStart;
        private DateTime timeEnd;
        private bool timeDone;

        /// <summary>
        /// Static, so constructing any instance replaces the list seen by all instances.
        /// </summary>
        public static List<regionCompletion> regionStatistics;

        #region minimax fields
        /// <summary>
        /// Bounds bestMoveChain, and sizes the killer tables with two spare columns so currDepth +
        /// 1 stays in range. The Monte Carlo pricing also uses it as the minimum number of
        /// candidate price lists.
        /// </summary>
        public const int MAX_DEPTH = 30;
        /// <summary>
        /// Scores are in twentieths of a point and EvaluateGame throws beyond ±300 points, so
        /// evaluations stay within ±6000. INF and WIN therefore lie outside every real evaluation;
        /// WIN scores skipped construction moves as a loss.
        /// </summary>
        public const int INF = 31000;
        public const int WIN = 30000;
        /// <summary>
        /// Killer moves sort at 25000 plus their hit count, and ordinary construction scores are
        /// capped just below that band.
        /// </summary>
        public const int SORT_KILLER = 25000;
        public const int SORT_PV = 29000;

        /// <summary>
        /// The player the root search decides for. alpha, beta and thinkingPlayerScore are kept
        /// from its view and are negated temporarily at opponent nodes.
        /// </summary>
        Guid thinkingPlayer;
        int thinkingIndex;
        int alpha;
        int beta;
        int thinkingPlayerScore;
        /// <summary>
        /// Depth of the node being searched, raised around each applied move. Killer slots and
        /// bestMoveChain entries are indexed by it.
        /// </summary>
        int currDepth;

        /// <summary>
        /// Entry d holds the move at depth d that last raised alpha; entry 0 is the move actually
        /// played.
        /// </summary>
        Move[] bestMoveChain;


        /// <summary>
        /// For each depth, slot 1 holds the newest move that caused a beta cutoff and slot 0 the
        /// one before it. killerCounter holds repeat cutoffs and is added to SORT_KILLER when
        /// ordering.
        /// </summary>
        Move[,] killerMove = new Move[2, MAX_DEPTH + 2];
        int[,] killerCounter = new int[2, MAX_DEPTH + 2];

        #endregion

        #region simultaneous move fields
        /// <summary>
        /// Per player index and candidate: running mean playout result, visit count, and the
        /// candidate price list. pricingChoices[p] stays null until that player's first decision in
        /// the current Monte Carlo run.
        /// </summary>
        private double[][] averagePricingValue;
        private int[][] pricingCounts;
        private List<int>[][] pricingChoices;
        /// <summary>
        /// Playouts started so far; this is the N in the UCB log term.
        /// </summary>
        private int numSimulations;
        /// <summary>
        /// Makes one playout evaluate the position once; every nested player update in that playout
        /// reuses the score.
        /// </summary>
        private bool alreadyScored;
        /// <summary>
        /// UCB exploration weight. It is large because values are in twentieths of a point.
        /// </summary>
        private double simultaneousC = 2000.0;
        #endregion

        /// <summary>
        /// Sizes the value tables from the given game and precomputes pointsPerGold for every
        /// personality and round.
        /// </summary>
        public IXSHardAI(Game game)
        {
            archivedOrders = new List<ConstructionOrder>();
            gameOriginal = new Game();
            gameCopy = new Game();
            aiPersonality = 0;


            valueToEachPlayer = new double[game.Players.Count][];
            bestLocation = new ConstructionOrder[game.Players.Count][];

            for (int i = 0; i < game.Players.Count; ++i)
            {
                valueToEachPlayer[i] = new double[game.LandscapeTiles.Count];
                bestLocation[i] = new ConstructionOrder[game.LandscapeTiles.Count];
            }

            pointsPerGold = new double[IXSBaseAI.NUM_PERSONALITIES][];
            for (int i = 0; i < IXSBaseAI.NUM_PERSONALITIES; ++i)
            {
                pointsPerGold[i] = new double[game.Rounds.Count];
                for (int r = 0; r < game.Rounds.Count; ++r)
                {
                    // Example: with 6 rounds, intercept 1.0 and slope 0.2, round 0 gets 1.0 +
                    // 0.2·5 = 2.0 and round 5 gets 1.0, so gold is worth more early.
                    pointsPerGold[i][r] = IXSBaseAI.aiParameters[i, (int)IXSBaseAI.AI_PARAMETER.POINTS_PER_GOLD_INT] + IXSBaseAI.aiParameters[i, (int)IXSBaseAI.AI_PARAMETER.POINTS_PER_GOLD_SLOPE] * (game.Rounds.Count - r - 1);
                }
            }

            regionStatistics = new List<regionCompletion>();
        }

        #region required functions
        /// <summary>
        /// Heuristic price setting: value every tile, ask CalculateQuickPricesAndDeltas for three
        /// prices and a tossed slot, cut the prices when their total passes a round-dependent
        /// threshold, then cut further until affordable. The result must be one of the legal lists.
        /// </summary>
        public void DoSetPricePhase(Game game, garvoVo.Logic.IXS.Model.IIXSMessageManager messageManager, System.Guid playerId)
        {
            // Inside a playout, a round index different from the snapshot means the playout has
            // reached a later round. Requesting stop ends its continuation so the caller can score
            // the position.
            if (game.Copy && game.CurrentRoundIndex != gameOriginal.CurrentRoundIndex)
            {//out of sync with simulation
                aimm.RequestAIStopContinuing();
                return;
            }
            if (aiPersonality > 99)
            {
                // Personalities above 99 route here to Monte Carlo when the round index is 5 or
                // the game is a simulated copy; otherwise they fall through to the heuristic.
                if (game.CurrentRoundIndex == 5 || game.Copy) //no depth to simulation
                { 
                    SimultaneousMonteCarlo(game, messageManager, playerId);
                    return;
                }
            }

            // On the real game, values are copied into gameCopy so the heuristic reads the copy.
            // Inside a playout, game is already the working copy.
            if (!game.Copy)
            {
                game.ValueCopy(gameCopy);
            }

            int pIndex = gameCopy.PlayerGuidsSorted.IndexOf(playerId);
            List<List<int>> possibilities = IXSBaseAI.GetAllSetPricePhaseChoices(gameCopy, playerId);

            // Fills valueToEachPlayer and bestLocation for every player, which the later ordering
            // functions also read.
            IXSBaseAI.calculateValueOfAllPieces(gameCopy, ref valueToEachPlayer, ref bestLocation, playerId, aiPersonality, aimm, false);

            double[] estimatedGains = new double[3];
            int[] choices = new int[3];
            List<int> toChoose = new List<int>();
            int totalCost = 0;
            double averageGold = 0;
            foreach (KeyValuePair<System.Guid, Player> pair in gameCopy.Players)
            {
                averageGold += pair.Value.Gold;
            }
            averageGold /= gameCopy.Players.Count;

            int tossIndex = -1;
            double pointsPerGoldHere = pointsPerGold[aiPersonality][gameCopy.CurrentRoundIndex];
            int numMostGoldRounds = 0;

            // Counts MostGold scoring slots in this and later rounds; each one raises gold's worth
            // by 0.1 points, so two left add 0.2.
            for (int i = gameCopy.CurrentRoundIndex; i < gameCopy.Rounds.Count; ++i)
            {
                foreach (int scoringIndex in gameCopy.Rounds[i])
                {
                    if (gameCopy.RoundScorings[scoringIndex].Id == (int)RoundScoringType.MostGold)
                    {
                        numMostGoldRounds++;
                    }
                }
            }
            pointsPerGoldHere += numMostGoldRounds * 0.1;

            // Fills choices with a price per slot, along with estimatedGains and tossIndex.
            IXSBaseAI.CalculateQuickPricesAndDeltas(gameCopy, playerId, pIndex, valueToEachPlayer, ref estimatedGains, ref choices, ref tossIndex, pointsPerGoldHere, averageGold, aiPersonality);

            // toChoose always keeps three entries. The tossed slot holds -1 and adds nothing to
            // totalCost, and every other slot is at least 1.
            for(int i = 0; i < 3; ++i)
            {
                if (i == tossIndex)
                {
                    toChoose.Add(-1); //placeholder to keep indices even
                }
                else //to make sure we have enough gold
                {
                    toChoose.Add(Math.Max(1, choices[i]));
                    totalCost += toChoose.Last();
                }
            }
            
            // Threshold grows with the round index. Example: totalCost 12, threshold 8, factor 1
            // gives excess (int)(1·4/2) = 2, so prices 5,4,3 become 3,2,1 and totalCost falls to
            // 6.
            double threshold = IXSBaseAI.aiParameters[this.aiPersonality, (int) IXSBaseAI.AI_PARAMETER.TOTAL_VAL_THRESH_INT] + IXSBaseAI.aiParameters[this.aiPersonality, (int) IXSBaseAI.AI_PARAMETER.TOTAL_VAL_THRESH_SLOPE] * gameCopy.CurrentRoundIndex;
            if (totalCost > threshold)
            {
                int excess = (int)(IXSBaseAI.aiParameters[this.aiPersonality, (int) IXSBaseAI.AI_PARAMETER.EXPENSIVE_FACTOR] * ((totalCost - threshold) / 2.0));

                if (excess > 0)
                {
                    for (int i = 0; i < 3; ++i)
                    {
                        if(toChoose[i] >= excess + 1)
                        {
                            toChoose[i] -= excess;
                            totalCost -= excess;
                        }
                        else if (toChoose[i] > 1)
                        {
                            totalCost -= toChoose[i] - 1;
                            toChoose[i] = 1;
                        }
                    }
                }
            }
            // Each pass lowers every price above 1 by one until the total fits the player's gold.
            // Example: prices 3,2,-1 with 3 gold become 2,1,-1 after one pass.
            while (totalCost > gameCopy.Players[playerId].Gold)
            {
                for (int i = 0; i < 3; ++i)
                {
                    if (toChoose[i] > 1) { toChoose[i]--; totalCost--; }
                }
            }
            // The chosen list must match one of GetAllSetPricePhaseChoices element for element,
            // otherwise this throws instead of sending an illegal price.
            if (!IXSBaseAI.listContainsIntList(possibilities, toChoose))
            {
                throw new Exception("Didn't see my price choice");
            }
            messageManager.RequestSetPrice(playerId, toChoose);
        }

        public void DoPurchasingPhase(Game game, garvoVo.Logic.IXS.Model.IIXSMessageManager messageManager, System.Guid playerId)
        {
            // Purchasing and construction share the search; the search reads the phase and the
            // awaiting player from the game copy.
            TreeSearch(game, messageManager, playerId);          
        }

        public void DoConstructionPhase(Game game, garvoVo.Logic.IXS.Model.IIXSMessageManager messageManager, System.Guid playerId, List<int> tilesToPlace)
        {
            // tilesToPlace is not read here; the search takes TilesToPlace from the copy's player.
            TreeSearch(game, messageManager, playerId);
        }

        public void DoEndTurn(Game game, garvoVo.Logic.IXS.Model.IIXSMessageManager messageManager, System.Guid playerId)
        {
            messageManager.RequestEndTurn(playerId);
        }
        #endregion

        #region minimax functions
        /// <summary>
        /// True only when both orders are non-null and tile id, position and orientation all match.
        /// A null on either side never matches, so blank killer moves never promote a placement.
        /// </summary>
        private bool SameConstructionOrder(ConstructionOrder c1, ConstructionOrder c2)
        {
            if (c1 == null || c2 == null)
            {
                return false;
            }
            if (c1.Orientation != c2.Orientation)
            {
                return false;
            }
            if (c1.TileId != c2.TileId)
            {
                return false;
            }
            if (c1.XPos != c2.XPos)
            {
                return false;
            }
            if (c1.YPos != c2.YPos)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Compares placement, buying pair and pricing lists element by element, with two null
        /// pricing lists counting as equal. The placement check comes first, so moves with no
        /// placingChoice always compare unequal.
        /// </summary>
        private bool SameDataAs(Move move1, Move move2)
        {
            if (!SameConstructionOrder(move1.placingChoice, move2.placingChoice))
            {
                return false;
            }
            if (move1.buyingChoice.Key != move2.buyingChoice.Key)
            {
                return false;
            }
            if (move1.buyingChoice.Value != move2.buyingChoice.Value)
            {
                return false;
            }
            if ((move1.pricingChoices == null) ^ (move2.pricingChoices == null))
            {
                return false;
            }
            if (move1.pricingChoices == null) //both null
            {
                return true;
            }
            if (move1.pricingChoices.Count != move2.pricingChoices.Count)
            {
                return false;
            }

            for (int i = 0; i < move1.pricingChoices.Count; ++i)
            {
                if (move1.pricingChoices[i] != move2.pricingChoices[i])
                {
                    return false;
                }
            }
            return true;
        }

        //shell sort, descending by sortScore
        //intention: faster Beta cutoffs
        private void sortMoves(ref List<Move> moveList)
        {
            // Shell sort, in place, descending by sortScore. The final gap of 1 is a plain
            // insertion pass, so the list ends fully sorted, though equal scores may change order.
            int count = moveList.Count;
            int[] increments = new int[] { 301, 132, 57, 23, 10, 4, 1 };
            for (int si = 0; si < 7; ++si)
            {
                int inc = increments[si];
                for (int i = inc; i < count; ++i)
                {
                    Move current = moveList[i];
                    int currentScore = moveList[i].sortScore;
                    int j = i;
                    while (j >= inc && moveList[j - inc].sortScore < currentScore)
                    {
                        moveList[j] = moveList[j - inc];
                        j -= inc;
                    }
                    moveList[j] = current;
                }
            }
        }

        private void printMove(Move move)
        {
            Console.Write(moveString(move));
        }

        /// <summary>
        /// Text for debug output. Pricing moves list their prices, construction moves print "?",
        /// and anything else is shown as a purchase.
        /// </summary>
        private string moveString(Move move)
        {
            string retVal = "";

            //set price
            if (move.pricingChoices != null)
            {
                retVal = "Pricing ";
                foreach (int price in move.pricingChoices)
                {
                    retVal += price + " ";
                }
                return retVal;
            }
            //construction
            if (move.placingChoice != null)
            {
                return "?";
            }
            //purchase phase
            return "Buying " + move.buyingChoice.Value + " from " + move.buyingChoice.Key;
        }

        /// <summary>
        /// Joins the first depth + 1 chain entries, capped at MAX_DEPTH, after the score.
        /// </summary>
        private string moveChainString(int score, Move[] moveChain, int depth)
        {
            string retVal = "Move evaluation: " + score + "  ";
            for (int i = 0; i <= depth && i < MAX_DEPTH; ++i)
            {
                retVal += moveString(moveChain[i]) + "  ";
            }
            return retVal;
        }

        /// <summary>
        /// A move equal to the newest killer at this depth bumps that counter, and one equal to the
        /// older killer bumps its own. Otherwise the newest moves to the older slot and the move
        /// becomes the newest with count 1.
        /// </summary>
        private void updateKillers(Move move)
        {
            if (SameDataAs(killerMove[1, currDepth], move))
            {
                killerCounter[1, currDepth]++;
                return;
            }
            if (SameDataAs(killerMove[0, currDepth], move))
            {
                killerCounter[0, currDepth]++;
                return;
            }
            killerMove[0, currDepth] = killerMove[1, currDepth];
            killerMove[1, currDepth] = move;
            killerCounter[1, currDepth] = 1;
        }

        /// <summary>
        /// Negamax window swap: (alpha, beta) becomes (-beta, -alpha) and the score is negated.
        /// Example: (-100, 50) becomes (-50, 100) and 40 becomes -40; a second call restores both.
        /// </summary>
        private void switchAlphaBeta()
        {
            int temp = alpha;
            alpha = -beta;
            beta = -temp;

            thinkingPlayerScore = -thinkingPlayerScore;
        }

        /// <summary>
        /// Orders every legal price list for the player awaiting input in the copy. A tossed slot
        /// costs 20 times that slot's estimated gain, and each priced slot costs 10 per gold away
        /// from the heuristic price.
        /// </summary>
        private List<Move> sortedPricingPhaseMoves()
        {
            Guid playerId = gameCopy.AwaitingInputFromPlayers[0];
            List<Move> moveList = new List<Move>();
            int pIndex = gameCopy.PlayerGuidsSorted.IndexOf(playerId);

            List<List<int>> possibilities = IXSBaseAI.GetAllSetPricePhaseChoices(gameCopy, playerId);

            double[] estimatedGains = new double[3];
            int[] choices = new int[3];
            int tossIndex = -1;

            double averageGold = 0;
            foreach (KeyValuePair<System.Guid, Player> pair in gameCopy.Players)
            {
                averageGold += pair.Value.Gold;
            }
            averageGold /= gameCopy.Players.Count;

            IXSBaseAI.CalculateQuickPricesAndDeltas(gameCopy, playerId, pIndex, valueToEachPlayer, ref estimatedGains, ref choices, ref tossIndex, pointsPerGold[aiPersonality][gameCopy.CurrentRoundIndex], averageGold, aiPersonality);

            // Example: choices (4,3,2), gains (1.0,0.5,0.2), candidate (4,2,-1) gives 0 - 10 +
            // round(-20·0.2) = -14.
            foreach (List<int> possibility in possibilities)
            {
                int sortScore = 0;
                for (int i = 0; i < 3; ++i)
                {
                    if (possibility[i] == -1)
                    {
                        sortScore += (int)Math.Round(-20.0 * estimatedGains[i], 0);
                    }
                    else
                    {
                        sortScore -= 10 * Math.Abs(possibility[i] - choices[i]);
                    }
                }
                moveList.Add(new Move() { pricingChoices = possibility, sortScore = sortScore });
            }

            sortMoves(ref moveList);

            return moveList;
        }

        /// <summary>
        /// Orders purchases by the tile's value converted to gold minus the seller's asking price,
        /// times 100. Example: value 6 at 1.5 points per gold is 4 gold; against a price of 3 this
        /// scores 100.
        /// </summary>
        private List<Move> sortedPurchasingPhaseMoves()
        {
            Guid playerId = gameCopy.AwaitingInputFromPlayers[0];
            int pIndex = gameCopy.PlayerGuidsSorted.IndexOf(playerId);

            List<Move> moveList = new List<Move>();

            List<KeyValuePair<Guid, int>> possibilities = IXSBaseAI.GetAllPurchasingPhaseChoices(gameCopy, playerId);

            double pointsPerGoldThisRound = pointsPerGold[this.aiPersonality][gameCopy.CurrentRoundIndex];
            foreach (KeyValuePair<System.Guid, int> possibility in possibilities)
            {
                int sortScore = 0;
                // An option keyed by Guid.Empty has no seller and keeps a score of 0.
                if (possibility.Key != Guid.Empty)
                {
                    Player seller = gameCopy.Players[possibility.Key];
                    sortScore = (int)(100.0 * (valueToEachPlayer[pIndex][possibility.Value] / pointsPerGoldThisRound - seller.TilePrices[seller.AvailableTiles.IndexOf(possibility.Value)]));
                }
                moveList.Add(new Move() { buyingChoice = possibility, sortScore = sortScore });
            }

            sortMoves(ref moveList);

            return moveList;
        }

        /// <summary>
        /// Orders placements with killers first, then by 100 times the tile's value. Both killer
        /// slots at currDepth must hold Move objects, which the top-level reset and
        /// SearchThroughMoves set up before any node at that depth is ordered.
        /// </summary>
        private List<Move> sortedConstructionPhaseMoves()
        {
            Guid playerId = gameCopy.AwaitingInputFromPlayers[0];
            int pIndex = gameCopy.PlayerGuidsSorted.IndexOf(playerId);
            List<Move> moveList = new List<Move>();

            List<ConstructionOrder> possibilities = IXSBaseAI.GetAllConstructionPhaseChoices(gameCopy, playerId, gameCopy.Players[playerId].TilesToPlace, true);

            foreach (ConstructionOrder possibility in possibilities)
            {
                int sortScore;
                if (SameConstructionOrder(possibility, killerMove[0, currDepth].placingChoice))
                {
                    sortScore = SORT_KILLER + killerCounter[0, currDepth];
                }
                else if (SameConstructionOrder(possibility, killerMove[1, currDepth].placingChoice))
                {
                    sortScore = SORT_KILLER + killerCounter[1, currDepth];
                }
                else
                {
                    sortScore = (int)(100.0 * valueToEachPlayer[pIndex][possibility.TileId]);
                    // A negative X position drops the score to -9999, and SearchThroughMoves never
                    // plays such a move for the thinking player. Leaving the precomputed best
                    // location costs 2000 more.
                    if (possibility.XPos < 0)
                    {
                        sortScore = -9999;
                    }
                    if (!SameConstructionOrder(possibility, bestLocation[pIndex][possibility.TileId]))
                    {
                        sortScore -= 2000;
                    }
                    // The cap keeps non-killer moves below the killer band, even for a very
                    // valuable tile.
                    if (sortScore >= SORT_KILLER)
                    {
                        sortScore = SORT_KILLER - 1;
                    }
                }
                moveList.Add(new Move() { placingChoice = possibility, sortScore = sortScore });
            }

            sortMoves(ref moveList);

            return moveList;
        }

        /// <summary>
        /// Mountain regions by broch count: one gives 1 if complete or 1.2 if not, two give 3 or
        /// 3.2, and more than two give 6 either way. Regions with no brochs add nothing.
        /// </summary>
        private double CumulativeBrochsScoring(Player player)
        {
            double brochsScore = 0;
            foreach (Region region in player.Regions.Values)
            {
                if (region.LandscapeType == LandscapeType.Mountain)
                {
                    int size = region.LandscapeObjects[(int)LandscapeObjectType.Broch];
                    if (size == 1)
                    {
                        brochsScore += (region.IsComplete()) ? 1.0 : BROCHS_IN_INCOMPLETE_1;
                    }
                    else if (size == 2)
                    {
                        brochsScore += (region.IsComplete()) ? 3.0 : BROCHS_IN_INCOMPLETE_2;
                    }
                    else if (size > 2)
                    {
                        brochsScore += 6.0;
                    }
                }
            }
            return brochsScore;
        }

        /// <summary>
        /// Example: 5 cattle and sheep with an adjacent-farm score of 3 gives 3 + 0.5·(5 - 3) = 4.
        /// </summary>
        private double FarmAnimalScoring(Player player, Game game)
        {   //counting animals adjacent to full farms, plus other animals halfway
            int totalAnimals = player.LandscapeObjects[(int)LandscapeObjectType.Cattle] + player.LandscapeObjects[(int)LandscapeObjectType.Sheep];

            int animalScore = ActionController.GetScoreForAnimalsNextToFarms(player, game, new List<int>());

            return animalScore + ANIMALS_WITHOUT_FARMS * (totalAnimals - animalScore);
        }

        private double ConnectedCowScoring(Player player, Game game)
        {
            return ActionController.GetScoreForCattleOnCastleRoad(game, player, null);
        }

        /// <summary>
        /// A water region with both a lighthouse and a ship scores 3, complete or not. With only
        /// one of the two it scores 0.7 while incomplete and nothing once complete.
        /// </summary>
        private double LighthouseShipScoring(Player player)
        {
            double lighthouseShipScore = 0;
            foreach (Region region in player.Regions.Values)
            {
                if (region.LandscapeType == LandscapeType.Water)
                {
                    if (region.LandscapeObjects[(int)LandscapeObjectType.Lighthouse] > 0)
                    {
                        if (region.LandscapeObjects[(int)LandscapeObjectType.Ship] > 0)
                        {
                            lighthouseShipScore += 3;
                        }
                        else if (!region.IsComplete())
                        {
                            lighthouseShipScore += INCOMPLETE_LIGHTHOUSE_SHIP;
                        }
                    }
                    else if (region.LandscapeObjects[(int)LandscapeObjectType.Ship] > 0 && !region.IsComplete())
                    {
                        lighthouseShipScore += INCOMPLETE_LIGHTHOUSE_SHIP;
                    }
                }
            }
            return lighthouseShipScore;
        }

        private double ConnectedRoadsScoring(Player player, Game game)
        {
            return ActionController.GetScoreForCastleRoadTile(game, player, null);
        }

        /// <summary>
        /// For each owned tile with a BonusScore, which is cast to EarnScorePerRessourcesAction
        /// (any other action type throws): value per object times expected object count. The
        /// per-object value grows with the estimated completion of the tile's center region.
        /// </summary>
        private double ScrollScoring(Game game, Player player)
        {
            int roundsLeft = game.Rounds.Count - game.CurrentRoundIndex;
            double scrollScore = 0;
            foreach (int id in player.TileList)
            {
                if (game.LandscapeTiles[id].BonusScore != null) //should be scroll tile
                {
                    EarnScorePerRessourcesAction action = (EarnScorePerRessourcesAction)game.LandscapeTiles[id].BonusScore;
                    LandscapeObjectType objType = action.RessourceType;
                    int threshold = action.RequiredRessourceAmount;
                    double amountPerObject = action.GainedScore * (1.0 + IXSBaseAI.estimateCompletionPercentage(game, player.Regions[game.LandscapeTiles[id].RegionIds[(int)Position.Center]], roundsLeft, aiPersonality)) / threshold;
                    // Example: gained 4, completion 0.5, threshold 3 gives 2 per object. With 2
                    // objects now, factor 0.5, average 0.4 per tile and 3 rounds left, 2 +
                    // 2·0.5·0.4·3 = 3.2 objects, or 6.4 points.
                    double estimatedCount = player.LandscapeObjects[(int)objType] + 2.0 * IXSBaseAI.aiParameters[aiPersonality, (int)IXSBaseAI.AI_PARAMETER.ACTIVELY_SEEKING_OBJECT_FACTOR] * IXSBaseAI.averageObjectsPerTile[(int)objType] * roundsLeft;

                    scrollScore += amountPerObject * estimatedCount;
                }
            }

            return scrollScore;
        }

        /// <summary>
        /// Point estimate for one player. A finished game counts score plus 0.2 per gold. Otherwise
        /// it adds gold at this round's rate, an estimate for each remaining scoring slot, scroll
        /// tiles, a parameter per region with one open edge, and a 2-point penalty when no open
        /// area is connected.
        /// </summary>
        public double EvaluatePlayer(Player player)
        {
            //complete
            if (gameCopy.MetaGameInfos.GameEnded)
            {
                return player.Score + player.Gold * 0.2;
            }

            //normal evaluation
            double pointsPerGoldThisRound = pointsPerGold[this.aiPersonality][gameCopy.CurrentRoundIndex];

            double estimation = player.Score + player.Gold * pointsPerGoldThisRound;

            int numOpenAreasConnected = IXSBaseAI.numOpenAreasConnected(gameCopy, player);

            #region end game things
            // For each of the four scoring slots, the offsets from now of the remaining rounds
            // that use it. This assumes every entry in Rounds is a slot index 0–3. Example:
            // current round 2 and slot 1 used in rounds 3 and 5 gives [1, 3], whose sum is 4.
            List<int>[] scoresPerRound = new List<int>[4];
            for (int i = 0; i < 4; ++i)
            {
                scoresPerRound[i] = new List<int>();
            }
            for (int roundI = gameCopy.CurrentRoundIndex; roundI < gameCopy.Rounds.Count; ++roundI)
            {
                foreach (int tileScoreId in gameCopy.Rounds[roundI])
                {
                    scoresPerRound[tileScoreId].Add(roundI - gameCopy.CurrentRoundIndex);
                }
            }

            for (int scoreI = 0; scoreI < 4; ++scoreI)
            {
                if (scoresPerRound[scoreI].Count == 0) { continue; } //not relevant

                // Weights are indexed by absolute round, so there can be at most six rounds.
                // Example: a slot used in rounds 3 and 5 gets bonusForExtraTile 0.95 + 1.35 = 2.3,
                // which scales what each unit owned now is worth.
                double[] pointsFromExtraTiles = new double[] { 0.55, 0.55, 0.75, 0.95, 1.15, 1.35 };
                double bonusForExtraTile = 0;

                for (int i = gameCopy.CurrentRoundIndex; i < gameCopy.Rounds.Count; ++i)
                {
                    foreach (int tileScoreId in gameCopy.Rounds[i])
                    {
                        if (tileScoreId == scoreI) { bonusForExtraTile += pointsFromExtraTiles[i]; }
                    }
                }

                // sumScoreRounds times each per-round constant adds the growth expected before the
                // later scorings happen.
                int sumScoreRounds = 0;
                foreach (int round in scoresPerRound[scoreI]) { sumScoreRounds += round; }

                switch (gameCopy.RoundScorings[scoreI].Id)
                {
                    case (int)RoundScoringType.Squares:
                        // Each square is worth twice the bonus and each L shape half the bonus.
                        estimation += 2 * bonusForExtraTile * ActionController.NumSquaresOnMap(player, aimm) + SQUARES_POINTS_PER_ROUND * sumScoreRounds;
                        estimation += 0.5 * bonusForExtraTile * NumLShapesOnMap(player);
                        break;
                    case (int)RoundScoringType.RegionCompleted:
                        estimation += 1 * bonusForExtraTile * ActionController.GetCompletedRegions(player, 0, LandscapeType.None).Count + ANY_COMPLETE_POINTS_PER_ROUND * sumScoreRounds;
                        break;
                    case (int)RoundScoringType.Sheep:
                        estimation += 1 * bonusForExtraTile * player.LandscapeObjects[(int)LandscapeObjectType.Sheep] + SHEEP_POINTS_PER_ROUND * sumScoreRounds;
                        break;
                    case (int)RoundScoringType.Points3:
                        estimation += 3 * bonusForExtraTile * ActionController.GetCompletedRegions(player, 3, LandscapeType.None).Count + SIZE_3_COMPLETE_POINTS_PER_ROUND * sumScoreRounds;
                        foreach (Region region in player.Regions.Values)
                        {
                            // Regions of several tiles with one open edge are counted as nearly
                            // complete.
                            if (region.OpenEdges == 1 && region.TileIds.Count > 1)
                            {
                                estimation += ALMOST_COMPLETE_REGION * bonusForExtraTile;
                            }
                        }
                        break;
                    case (int)RoundScoringType.BrochsSet:
                        estimation += bonusForExtraTile * CumulativeBrochsScoring(player) + BROCHS_POINTS_PER_ROUND * sumScoreRounds;
                        break;
                    case (int)RoundScoringType.SetOfBuildings:
                        int numFarms = player.LandscapeObjects[(int)LandscapeObjectType.Farm];
                        int numLighthouses = player.LandscapeObjects[(int)LandscapeObjectType.Lighthouse];
                        int numBrochs = player.LandscapeObjects[(int)LandscapeObjectType.Broch];
                        // Full sets are the minimum of the three building counts. Example: farms
                        // 3, lighthouses 1, brochs 2 gives min 1, max 3 and middle 2, so 5b +
                        // 1.5b·(2 - 1).
                        int minNum = Math.Min(numFarms, Math.Min(numLighthouses, numBrochs));
                        int maxNum = Math.Max(numFarms, Math.Max(numLighthouses, numBrochs));
                        int middleNum = numFarms + numLighthouses + numBrochs - minNum - maxNum;
                        estimation += 5 * bonusForExtraTile * minNum + INCOMPLETE_SET_OF_BUILDINGS * bonusForExtraTile * (middleNum - minNum) + SET_OF_BUILDINGS_POINTS_PER_ROUND * sumScoreRounds;
                        break;
                    case (int)RoundScoringType.MostWhisky:
                        double diffWhisky = IXSBaseAI.DifferenceFromTop2OfResource(gameCopy, player, LandscapeObjectType.Whisky);
                        // Linear in the difference returned for the top two, clamped to at most 5
                        // and at least 2 in two-player games or 0 otherwise. Example: a difference
                        // of 1 gives 2.9 + 1.16 = 4.06.
                        double estWhiskyBonus = MOST_OBJECTS_INTERCEPT + MOST_OBJECTS_SLOPE * diffWhisky;
                        estWhiskyBonus = Math.Min(5, estWhiskyBonus);
                        estWhiskyBonus = Math.Max((gameCopy.Players.Count == 2) ? 2 : 0, estWhiskyBonus);
                        estimation += bonusForExtraTile * estWhiskyBonus;
                        break;
                    case (int)RoundScoringType.LongestLighthouseShip:
                        double diffShip = IXSBaseAI.DifferenceFromTop2OfResource(gameCopy, player, LandscapeObjectType.Ship);
                        double estShipBonus = MOST_OBJECTS_INTERCEPT + MOST_OBJECTS_SLOPE * diffShip;
                        estShipBonus = Math.Min(5, estShipBonus);
                        estShipBonus = Math.Max((gameCopy.Players.Count == 2) ? 2 : 0, estShipBonus);
                        estimation += bonusForExtraTile * estShipBonus;
                        break;
                    case (int)RoundScoringType.FarmAnimals:
                        estimation += bonusForExtraTile * FarmAnimalScoring(player, gameCopy) + FARM_ANIMALS_POINTS_PER_ROUND * sumScoreRounds;
                        break;
                    case (int)RoundScoringType.MostGold:
                        double diff = IXSBaseAI.DifferenceFromTop2OfResource(gameCopy, player, LandscapeObjectType.COUNT);
                        // Same clamping as the other majority scorings, with its own intercept and
                        // slope.
                        double goldBonus = MOST_GOLD_INTERCEPT + MOST_GOLD_SLOPE * diff;
                        goldBonus = Math.Min(5, goldBonus);
                        goldBonus = Math.Max((gameCopy.Players.Count == 2) ? 2 : 0, goldBonus);
                        estimation += bonusForExtraTile * goldBonus;
                        break;
                    case (int)RoundScoringType.ConnectedCow:
                        estimation += bonusForExtraTile * ConnectedCowScoring(player, gameCopy);
                        // Per-round growth for cattle is only expected while at least one open
                        // area is connected.
                        if (numOpenAreasConnected > 0)
                        {
                            estimation += CONNECTED_COW_POINTS_PER_ROUND * sumScoreRounds;
                        }
                        break;
                    case (int)RoundScoringType.LongestLighthouseShip2:
                        estimation += bonusForExtraTile * LighthouseShipScoring(player) + LIGHTHOUSE_SHIP_POINTS_PER_ROUND * sumScoreRounds;
                        break;
                    case (int)RoundScoringType.NumberOfConnectedRoadTiles:
                        estimation += bonusForExtraTile * ConnectedRoadsScoring(player, gameCopy) + CONNECTED_ROADS_POINTS_PER_ROUND * sumScoreRounds;
                        // Each connected open area, up to two, adds 0.3 times the bonus.
                        estimation += 0.3 * bonusForExtraTile * Math.Min(2, numOpenAreasConnected);
                        break;
                    case (int)RoundScoringType.VirticalLines:
                        estimation += bonusForExtraTile * ActionController.GetScoreForVerticalLines(gameCopy, player, aimm, VIRTICAL_GROUP_OF_2) + VIRTICAL_POINTS_PER_ROUND * sumScoreRounds;
                        break;
                    case (int)RoundScoringType.Points2:
                        foreach (int round in scoresPerRound[scoreI])
                        {
                            // Adds twice the predicted largest water region once for each
                            // remaining scoring round of this slot, passing that round's offset.
                            estimation += 2.0 * IXSBaseAI.LargestPredictedRegionOfType(gameCopy, player, LandscapeType.Water, round, aiPersonality);
                        }
                        break;
                    case (int)RoundScoringType.CastleGroup:
                        foreach (Region region in player.Regions.Values)
                        {
                            if (region.LandscapeType == LandscapeType.Mountain)
                            {
                                foreach (int round in scoresPerRound[scoreI])
                                {
                                    // Each mountain region adds twice its completion estimate for
                                    // every remaining scoring round of this slot.
                                    estimation += 2 * IXSBaseAI.estimateCompletionPercentage(gameCopy, region, round, aiPersonality);
                                }
                            }
                        }
                        break;
                    default:
                        // A RoundScorings id outside these cases stops evaluation with an
                        // exception.
                        throw new Exception("Unknown score tile");
                }                
            }
            #endregion

            //scroll tiles
            estimation += ScrollScoring(gameCopy, player);

            //other
            foreach (Region region in player.Regions.Values)
            {
                if (region.OpenEdges == 1)
                {
                    estimation += IXSBaseAI.aiParameters[aiPersonality, (int) IXSBaseAI.AI_PARAMETER.ONE_OPEN_EDGE];
                }
            }
            if (numOpenAreasConnected == 0)
            {
                estimation -= 2.0;
            }

            return estimation;
        }

        /// <summary>
        /// Returns twentieths of a point from thinkingPlayer's view. With onlyMyScore only its own
        /// estimate counts. Otherwise the opponents' estimates, sorted high to low, are subtracted
        /// with weights that depend on how many opponents there are.
        /// </summary>
        private int EvaluateGame(bool onlyMyScore)//from thinkingPlayer's perspective, returns in point*20
        {
            int evalFactor = 20;
            if (onlyMyScore)
            {
                return (int)(evalFactor * EvaluatePlayer(gameCopy.Players[thinkingPlayer]));
            }

            double myScore = 0;
            List<double> evaluations = new List<double>();

            for (int i = 0; i < gameCopy.PlayerGuidsSorted.Count; ++i)
            {
                if (thinkingIndex == i)
                {
                    myScore = EvaluatePlayer(gameCopy.Players[thinkingPlayer]);
                }
                else
                {
                    evaluations.Add(EvaluatePlayer(gameCopy.Players[gameCopy.PlayerGuidsSorted[i]]));
                }
            }

            evaluations.Sort((double s1, double s2) => s2.CompareTo(s1)); //descending

            // Example: own 45 against opponents 40 and 30 gives 45 - 28 - 9 = 8, returned as 160.
            // More than four opponents throws.
            switch (evaluations.Count)
            {
                case 1:
                    myScore -= evaluations[0];
                    break;
                case 2:
                    myScore -= 0.7 * evaluations[0];
                    myScore -= 0.3 * evaluations[1];
                    break;
                case 3:
                    myScore -= 0.5 * evaluations[0];
                    myScore -= 0.3 * evaluations[1];
                    myScore -= 0.2 * evaluations[2];
                    break;
                case 4:
                    myScore -= 0.4 * evaluations[0];
                    myScore -= 0.3 * evaluations[1];
                    myScore -= 0.2 * evaluations[2];
                    myScore -= 0.1 * evaluations[3];
                    break;
                default:
                    throw new Exception("Wrong number of opponents");
            }

            // The ±300 point guard keeps the scaled result within ±6000, below WIN and INF.
            if (myScore > 300 || myScore < -300)
            {
                throw new Exception("Evaluation?");
            }
            return (int)(evalFactor * myScore);
        }

        /// <summary>
        /// UCB1 pick: mean plus simultaneousC·sqrt(ln N / visits). Unvisited candidates score
        /// 999999, so they are tried first in index order, and a candidate must beat the best by
        /// 0.0001 to replace it. Example: mean 100, N 100, 50 visits gives 100 + 2000·0.3035 ≈ 707.
        /// </summary>
        private int BestSimultaneousIndex(int playerIndex)
        {
            double maxSimScore = -99999;
            int bestIndex = -1;

            for (int i = 0; i < averagePricingValue[playerIndex].Length; ++i)
            {
                double uct = 999999;
                if (pricingCounts[playerIndex][i] > 0) //define to be huge if can choose
                {
                    uct = averagePricingValue[playerIndex][i] + simultaneousC * Math.Sqrt(Math.Log(numSimulations) / pricingCounts[playerIndex][i]);
                }
                if (uct > (maxSimScore + 0.0001))
                {
                    maxSimScore = uct;
                    bestIndex = i;
                }
            }

            return bestIndex;
        }
        #endregion

        /// <summary>
        /// On the real game this runs playouts and submits the most visited price list. Each
        /// playout lets the player awaiting input choose by UCB and recurses through
        /// DoSetPricePhase for the other price setters. It then plays construction and follow-up
        /// actions, and every level updates its own player's statistics with the single shared
        /// score.
        /// </summary>
        public void SimultaneousMonteCarlo(Game game, garvoVo.Logic.IXS.Model.IIXSMessageManager messageManager, System.Guid playerId)
        {
            if (!game.Copy)//coming from the real game
            {
                gameOriginal = new Game(game);
                gameCopy = new Game(gameOriginal);
                // Move generators read the player at index 0 of AwaitingInputFromPlayers, so the
                // deciding player is swapped to the front.
                if (playerId != gameCopy.AwaitingInputFromPlayers[0])
                {
                    int otherIndex = gameCopy.AwaitingInputFromPlayers.IndexOf(playerId);
                    gameCopy.AwaitingInputFromPlayers[otherIndex] = gameCopy.AwaitingInputFromPlayers[0];
                    gameCopy.AwaitingInputFromPlayers[0] = playerId;
                }

                thinkingPlayer = playerId;
                thinkingIndex = game.PlayerGuidsSorted.IndexOf(thinkingPlayer);
                aimm = new AIMessageManager();
                aimm.Ai = this;
                aimm.game = gameCopy;

                bestMoveChain = new Move[MAX_DEPTH];

                killerMove[0, 0] = new Move();
                killerMove[1, 0] = new Move();
                killerCounter[0, 0] = killerCounter[1, 0] = 0;

                alpha = -INF;
                beta = INF;

                currDepth = 0;

                averagePricingValue = new double[game.PlayerGuidsSorted.Count][];
                pricingCounts = new int[game.PlayerGuidsSorted.Count][];
                pricingChoices = new List<int>[game.PlayerGuidsSorted.Count][];

                // The first early-stop check comes after 55% of the 15000-playout budget.
                int maxSim = 15000;
                int nextCheck = (int)(maxSim * 0.55); //when to check if best cannot be overtaken

                for (int numSim = 0; numSim < maxSim; numSim++)
                {
                    // Each playout starts with all prices cleared and every player awaiting input,
                    // and ends with the copy restored from the snapshot.
                    ClearHiddenInformation(gameCopy);

                    aimm.RequestAIResumeContinuing();
                    alreadyScored = false;
                    numSimulations = numSim;
                    SimultaneousMonteCarlo(gameCopy, aimm, playerId);
                    gameOriginal.ValueCopy(gameCopy);

                    if (numSim >= nextCheck && StopEarly(ref nextCheck, numSim, maxSim, pricingCounts[thinkingIndex]))
                    {
                        break;
                    }
                }

                // The final choice is the most visited candidate, not the best mean, with the
                // earliest index winning ties.
                int bestPriceIndex = -1;
                int highestCount = -1;
                for (int i = 0; i < pricingCounts[thinkingIndex].Length; ++i)
                {
                    if (pricingCounts[thinkingIndex][i] > highestCount)
                    {
                        highestCount = pricingCounts[thinkingIndex][i];
                        bestPriceIndex = i;
                    }
                }

                messageManager.RequestSetPrice(playerId, pricingChoices[thinkingIndex][bestPriceIndex]);
                return;
            }

            Guid copyPlayerId = gameCopy.AwaitingInputFromPlayers[0];
            int playerIndex = gameCopy.PlayerGuidsSorted.IndexOf(copyPlayerId);

            // First visit for this player: build candidates near the heuristic prices lowered by a
            // uniform excess. Example: total 12, threshold 8, factor 1 gives excess 2; with 6
            // gold, 12 - 4 = 8 > 6 adds (8 - 6)/2, so each price drops by 3.
            if (pricingChoices[playerIndex] == null) //first time
            {
                List<List<int>> possibilities = IXSBaseAI.GetAllSetPricePhaseChoices(gameCopy, playerId);

                double[] estimatedGains = new double[3];
                int[] choices = new int[3];
                double averageGold = 0;
                foreach (KeyValuePair<System.Guid, Player> pair in gameCopy.Players)
                {
                    averageGold += pair.Value.Gold;
                }
                averageGold /= gameCopy.Players.Count;
                int tossIndex = -1;
                IXSBaseAI.CalculateQuickPricesAndDeltas(gameCopy, playerId, playerIndex, valueToEachPlayer, ref estimatedGains, ref choices, ref tossIndex, pointsPerGold[aiPersonality][gameCopy.CurrentRoundIndex], averageGold, aiPersonality);
                int totalCost = 0;
                for (int i = 0; i < 3; ++i)
                {
                    if (i == tossIndex) { continue; }
                    totalCost += choices[i];
                }

                double threshold = IXSBaseAI.aiParameters[this.aiPersonality, (int) IXSBaseAI.AI_PARAMETER.TOTAL_VAL_THRESH_INT] + IXSBaseAI.aiParameters[this.aiPersonality, (int) IXSBaseAI.AI_PARAMETER.TOTAL_VAL_THRESH_SLOPE] * gameCopy.CurrentRoundIndex;

                double excess = 0;
                if (totalCost > threshold)
                {
                    excess = (int)(IXSBaseAI.aiParameters[this.aiPersonality, (int) IXSBaseAI.AI_PARAMETER.EXPENSIVE_FACTOR] * ((totalCost - threshold) / 2.0));
                }
                if (totalCost - 2.0 * excess > gameCopy.Players[playerId].Gold)
                {
                    excess += (totalCost - 2 * excess - gameCopy.Players[playerId].Gold) / 2;
                }

                for (int i = 0; i < 3; ++i)
                {
                    choices[i] -= (int)(excess + 0.5);
                }

                // Drops lists with any priced slot more than maxDifAbove above or more than 5
                // below its target. If fewer than MAX_DEPTH remain, it reloads every list, removes
                // the upper limit, halves the targets and filters again.
                bool redo = true;
                int maxDifAbove = 5;
                while (redo)
                {
                    for (int j = possibilities.Count - 1; j >= 0; --j)
                    {
                        for (int i = 0; i < 3; ++i)
                        {
                            if (possibilities[j][i] >= 0)
                            {
                                int dif = possibilities[j][i] - choices[i];
                                if (dif > maxDifAbove || dif < -5)
                                {
                                    possibilities.RemoveAt(j);
                                    break;
                                }
                            }
                        }
                    }
                    if (possibilities.Count < MAX_DEPTH)
                    {
                        possibilities = IXSBaseAI.GetAllSetPricePhaseChoices(gameCopy, playerId);
                        maxDifAbove = 999;
                        for (int i = 0; i < 3; ++i)
                        {
                            choices[i] /= 2;
                        }
                    }
                    else { redo = false; }
                }

                // Each position is swapped with a random one, so first visits under UCB reach the
                // candidates in random order.
                for (int i = 0; i < possibilities.Count; ++i)
                {
                    int randIndex = game.RandGenerator.Next(possibilities.Count);
                    var temp = possibilities[randIndex];
                    possibilities[randIndex] = possibilities[i];
                    possibilities[i] = temp;
                }

                pricingChoices[playerIndex] = new List<int>[possibilities.Count];
                pricingCounts[playerIndex] = new int[possibilities.Count];
                averagePricingValue[playerIndex] = new double[possibilities.Count];
                for (int priceI = 0; priceI < possibilities.Count; ++priceI)
                {
                    pricingChoices[playerIndex][priceI] = possibilities[priceI];
                }
            }

            //choose simulations to run for players
            int bestIndex = BestSimultaneousIndex(playerIndex);

            aimm.RequestSetPrice(copyPlayerId, pricingChoices[playerIndex][bestIndex]);

            // Remaining price setters decide through nested calls. Construction then runs the tree
            // search on the copy, and queued follow-up actions are drained unless play has stopped
            // or the game has ended.
            while (gameCopy.GamePhase == GamePhase.SetPricePhase && !gameCopy.StopContinuing)
            {
                DoSetPricePhase(gameCopy, aimm, gameCopy.AwaitingInputFromPlayers[0]);
            }
            while (gameCopy.GamePhase == GamePhase.ConstructionPhase && !gameCopy.StopContinuing)
            {
                Guid id = gameCopy.AwaitingInputFromPlayers[0];
                DoConstructionPhase(gameCopy, aimm, id, gameCopy.Players[id].TilesToPlace);
            }
            while (gameCopy.RoundDescription.EnqueuedActions.Count > 0 && !gameCopy.StopContinuing && !gameCopy.MetaGameInfos.GameEnded)
            {
                ActionController.DoFollowupAction(new IXSActionBase(), gameCopy, gameCopy.Players[gameCopy.PlayerGuidsSorted[0]], aimm);
            }
            // Only the innermost level evaluates; outer levels reuse thinkingPlayerScore. The
            // evaluation counts only the thinking player when the snapshot was in construction
            // phase.
            if (!alreadyScored)
            {
                thinkingPlayerScore = EvaluateGame(gameOriginal.GamePhase == GamePhase.ConstructionPhase);
                alreadyScored = true;
            }
            // The score is from the thinking player's view and is negated for every opponent, so
            // each player's statistics favour lists that hurt the thinking player.
            double computeValue = ((thinkingIndex == playerIndex) ? thinkingPlayerScore : -thinkingPlayerScore);

            // Incremental mean. Example: a mean of 10 over 3 visits with a new result of 30 gives
            // (30 + 30)/4 = 15.
            averagePricingValue[playerIndex][bestIndex]
                =
                (averagePricingValue[playerIndex][bestIndex] * pricingCounts[playerIndex][bestIndex]
                    + computeValue) / (pricingCounts[playerIndex][bestIndex] + 1);
            pricingCounts[playerIndex][bestIndex]++;
        }

        //calculate how to stop early based on second-place being overtaken theoretically by first place's max observed simulation, taking into account diminishing numSimulations
        private bool StopEarly(ref int nextCheck, int numSim, int maxSim, int[] counts)
        {
            if (numSim >= maxSim) { return true; }

            int bestCount = 0;
            int nextCount = 0;
            foreach (int count in counts)
            {
                if (count > bestCount)
                {
                    nextCount = bestCount;
                    bestCount = count;
                }
                else if (count > nextCount)
                {
                    nextCount = count;
                }
            }

            double requiredLeadShare = 0.6;
            double nextCheckShare = 1.1f * (requiredLeadShare - (double)(bestCount - nextCount) / (maxSim - numSim)) / (1 + requiredLeadShare);
            if (nextCheckShare <= 0)
            {
                return true;
            }
            else
            {
                nextCheck = (int)(numSim + nextCheckShare * (maxSim - numSim) + 1);
                return false;
            }
        }

        /// <summary>
        /// Clears every player's tile prices and appends any player not yet awaiting input, in
        /// PlayerGuidsSorted order, so the copy needs prices from everyone again.
        /// </summary>
        private void ClearHiddenInformation(Game game)
        {
            for (int i = 0; i < game.Players.Count; ++i)
            {
                game.Players[game.PlayerGuidsSorted[i]].TilePrices.Clear();
                if (!game.AwaitingInputFromPlayers.Contains(game.PlayerGuidsSorted[i]))
                {
                    game.AwaitingInputFromPlayers.Add(game.PlayerGuidsSorted[i]);
                }
            }

        }

        /// <summary>
        /// On the real game it replays archived placements first. Otherwise it snapshots the game,
        /// resets the search state, searches the copy under a ten-second deadline and submits
        /// bestMoveChain[0]. On a copy it is one node: it generates ordered moves for the player
        /// awaiting input and leaves the node's result in thinkingPlayerScore.
        /// </summary>
        public void TreeSearch(Game game, garvoVo.Logic.IXS.Model.IIXSMessageManager messageManager, System.Guid playerId)
        {
            if (!game.Copy)//coming from the real game
            {
                if (archivedOrders.Count > 0)
                {//spare construction tiles
                    ConstructionOrder nextOrder = archivedOrders[0];
                    archivedOrders.RemoveAt(0);
                    messageManager.RequestPlaceTile(playerId, nextOrder.TileId, nextOrder.XPos, nextOrder.YPos, nextOrder.Orientation);
                    return;
                }

                timeStart = DateTime.UtcNow;
                timeEnd = timeStart.AddSeconds(10);
                timeDone = false;

                gameOriginal = new Game(game);
                gameCopy = new Game(gameOriginal);

                if (gameCopy.GamePhase == GamePhase.SetPricePhase)
                {
                    // Prices are hidden information, so the search starts with them cleared.
                    ClearHiddenInformation(gameCopy);
                }

                if (playerId != gameCopy.AwaitingInputFromPlayers[0])
                {
                    int otherIndex = gameCopy.AwaitingInputFromPlayers.IndexOf(playerId);
                    gameCopy.AwaitingInputFromPlayers[otherIndex] = gameCopy.AwaitingInputFromPlayers[0];
                    gameCopy.AwaitingInputFromPlayers[0] = playerId;
                }

                thinkingPlayer = playerId;
                thinkingIndex = game.PlayerGuidsSorted.IndexOf(thinkingPlayer);
                aimm = new AIMessageManager();
                aimm.Ai = this;
                aimm.game = gameCopy;

                bestMoveChain = new Move[MAX_DEPTH];

                killerMove[0, 0] = new Move();
                killerMove[1, 0] = new Move();
                killerCounter[0, 0] = killerCounter[1, 0] = 0;

                alpha = -INF;
                beta = INF;

                currDepth = 0;

                TreeSearch(gameCopy, aimm, playerId);
                // Lifts any stop left by the search so the copy is usable again.
                aimm.RequestAIResumeContinuing(); //gets out of RequestAIStopContinuing

                int finalEvaluation = alpha;
                // alpha still at ±INF means no move raised it. That is an error unless the
                // deadline passed, in which case the best-ordered move is played unsearched.
                if (Math.Abs(finalEvaluation) >= INF && !timeDone)
                {
                    throw new Exception("Something went wrong with search");
                }
                else if (Math.Abs(finalEvaluation) >= INF) //time limit triggered before anything could be searched
                {
                    List<Move> moveList = new List<Move>();
                    switch (game.GamePhase)
                    {
                        case GamePhase.SetPricePhase:
                            moveList = sortedPricingPhaseMoves();
                            break;
                        case GamePhase.PurchasingPhase:
                            moveList = sortedPurchasingPhaseMoves();
                            break;
                        case GamePhase.ConstructionPhase:
                            moveList = sortedConstructionPhaseMoves();
                            break;
                        default:
                            throw new Exception("Unexpected move type");
                    }

                    bestMoveChain[0] = moveList[0];
                }

                if (display) { messageManager.DisplayAIThinking(" Final: " + moveChainString(finalEvaluation, bestMoveChain, 0)); }

                Move bestMove = bestMoveChain[0];
                if (archivedOrders.Count > 0)
                {
                    throw new Exception("Old orders?");
                }
                // Later chain entries become this turn's remaining placements. Only entries 1 up
                // to one less than TilesToPlace are kept, stopping at the first null, and nothing
                // is kept after a timeout.
                for (int i = 1; !timeDone && game.GamePhase == GamePhase.ConstructionPhase && i < game.Players[thinkingPlayer].TilesToPlace.Count && bestMoveChain[i] != null; ++i)
                {
                    archivedOrders.Add(bestMoveChain[i].placingChoice);
                }
                IXSBaseAI.RequestAppropriateAction(game, bestMove, playerId, messageManager);

                return;
            }

            //finding all possible moves
            List<Move> moves = new List<Move>();
            // Stays -INF if no move at this node gets evaluated.
            thinkingPlayerScore = -INF;
            switch (game.GamePhase)
            {
                case GamePhase.SetPricePhase:
                    moves = sortedPricingPhaseMoves();
                    break;
                case GamePhase.PurchasingPhase:
                    moves = sortedPurchasingPhaseMoves();
                    break;
                case GamePhase.ConstructionPhase:
                    moves = sortedConstructionPhaseMoves();
                    break;
                default:
                    throw new Exception("Unexpected move type");
            }

            // A forced root move skips the search. alpha is set to -2 so the final check at the
            // top level does not fire.
            if (moves.Count == 1 && currDepth == 0) //only one choice, don't need to search tree
            {
                bestMoveChain[0] = moves[0];
                thinkingPlayerScore = alpha = -2; //don't trigger any special conditions
                return;
            }

            SearchThroughMoves(moves);


            // At the thinking player's nodes the result is at least alpha, which
            // SearchThroughMoves raised to the best child; at opponent nodes it is at most beta.
            if (gameCopy.AwaitingInputFromPlayers[0] == thinkingPlayer)
            {
                thinkingPlayerScore = Math.Max(alpha, thinkingPlayerScore);
                return;
            }
            thinkingPlayerScore = Math.Min(beta, thinkingPlayerScore);
            return;
        }

        /// <summary>
        /// Tries every move at the thinking player's nodes but only the first-ordered move at
        /// opponent nodes, so opponents follow the ordering heuristic. The shared alpha, beta and
        /// score fields carry results between levels.
        /// </summary>
        private void SearchThroughMoves(List<Move> moveList)
        {
            // Clears killers one level deeper so the children's ordering does not see killers left
            // by another branch.
            killerMove[0, currDepth + 1] = new Move();
            killerMove[1, currDepth + 1] = new Move();
            killerCounter[0, currDepth + 1] = 0;
            killerCounter[1, currDepth + 1] = 0;

            Guid idHere = gameCopy.AwaitingInputFromPlayers[0];

            for (int i = 0; i < ((idHere == thinkingPlayer) ? moveList.Count : 1); ++i)
            {
                if (timeDone) { return; }

                // The deadline is only checked from the second move on, so a node reached before
                // the deadline searches at least its first move.
                if (i > 0 && DateTime.UtcNow > timeEnd)//still return dummy move for construction phase
                {
                    timeDone = true;
                    return;
                }

                Move possibleMove = moveList[i];

                // The thinking player never plays a placement with a negative X position; it
                // scores as a loss without being applied.
                if (gameCopy.GamePhase == GamePhase.ConstructionPhase && possibleMove.placingChoice.XPos < 0 && idHere == thinkingPlayer) //not going to choose this
                {
                    thinkingPlayerScore = -WIN;
                }
                else
                {
                    if (superDebug && currDepth <= 4)
                    {
                        for (int j = 0; j < currDepth; ++j)
                        {
                            Console.Write("  ");
                        }
                        Console.Write("doing move ");
                        printMove(possibleMove);
                        Console.WriteLine(" at depth {0}, {3} ({1} of {2})", currDepth, i, ((idHere == thinkingPlayer) ? moveList.Count : 1), gameCopy.Players[idHere].Name);
                    }

                    //Do move and recurse
                    int preAlpha = alpha;
                    int preBeta = beta;
                    int preUndoCount = gameCopy.UndoActions.Count;
                    // currDepth rises before the request so anything searched while the request is
                    // handled files its killers and chain entries one level deeper.
                    currDepth++;

                    IXSBaseAI.RequestAppropriateAction(gameCopy, possibleMove, idHere, aimm);

                    //evaluate / prepare for undo
                    if (gameCopy.MetaGameInfos.GameEnded)
                    {
                        thinkingPlayerScore = EvaluateGame(gameOriginal.GamePhase == GamePhase.ConstructionPhase);
                    }
                    else if (gameCopy.StopContinuing || gameCopy.MetaGameInfos.GameEnded)
                    {
                        thinkingPlayerScore = EvaluateGame(gameOriginal.GamePhase == GamePhase.ConstructionPhase);
                        if (gameCopy.GamePhase == GamePhase.SetPricePhase)
                        {
                            aimm.RequestUndo();
                        }
                    }

                    // Deeper calls change the shared window, so it is restored before this move's
                    // result is judged.
                    alpha = preAlpha;
                    beta = preBeta;

                    //Undo until back where you started
                    if (superDebug && currDepth <= 5)
                    {
                        for (int j = 0; j < currDepth - 1; ++j)
                        {
                            Console.Write("  ");
                        }
                        Console.Write("Undoing move ");
                        printMove(possibleMove);
                        Console.WriteLine(" at depth {0}, {3} ({1} of {2})", currDepth - 1, i, ((idHere == thinkingPlayer) ? moveList.Count : 1), gameCopy.Players[idHere].Name);
                    }

                    // Undoing until the stack is back to its earlier size returns the copy to this
                    // node's state, however many actions the move triggered.
                    while (gameCopy.UndoActions.Count > preUndoCount)
                    {
                        aimm.RequestUndo();
                    }

                    aimm.RequestAIResumeContinuing();

                    currDepth--;
                }
                if (debugMode)
                {
                    string spaces = "";
                    for (int d = 0; d < currDepth; ++d)
                    {
                        spaces += "   ";
                    }
                    spaces += gameCopy.Players[idHere].Name + " " + i + " " + moveString(possibleMove) + " " + thinkingPlayerScore + " " + alpha + " " + beta;
                    Console.WriteLine(spaces);
                }

                if (timeDone) { return; }
                // At opponent nodes the window and score are flipped into the mover's view for the
                // cutoff test, then flipped back.
                if (thinkingPlayer != idHere) { switchAlphaBeta(); }

                // Beta cutoff: remember the move as a killer at this depth and return beta.
                if (thinkingPlayerScore >= beta) //fail high
                {
                    updateKillers(moveList[i]);
                    thinkingPlayerScore = beta;
                    if (thinkingPlayer != idHere) { switchAlphaBeta(); }
                    return;
                }

                // A new best move is stored at this depth in the chain and becomes the new lower
                // bound.
                if (thinkingPlayerScore > alpha) //new best to beat
                {
                    bestMoveChain[currDepth] = possibleMove;
                    alpha = thinkingPlayerScore;
                }
                if (thinkingPlayer != idHere) { switchAlphaBeta(); } //switch back if neither was triggered
            }

        }
        #region updated rule functions
        /// <summary>
        /// Counts placed tiles where exactly two of the three neighbours at offsets +1, +37 and +38
        /// are placed. Positions past the end of the array count as empty. Example: right and down
        /// placed with down-right empty counts once.
        /// </summary>
        public static int NumLShapesOnMap(Player activeplayer)
        {
            int numLShape = 0;

            for (int C = 0; C < activeplayer.Tiles.Length; C++)
            {
                if (activeplayer.Tiles[C] != 255)            //If this is a placed tile.                     
                {
                    int countNeighbours = 3;

                    int R = C + 1;                  //Check Right
                    int D = C + 37;                //Check Down
                    int DR = C + 38;                 //Check Down-Right

                    if (R >= activeplayer.Tiles.Length || activeplayer.Tiles[R] == 255)
                        countNeighbours--;

                    if (D >= activeplayer.Tiles.Length || activeplayer.Tiles[D] == 255)
                        countNeighbours--;

                    if (DR >= activeplayer.Tiles.Length || activeplayer.Tiles[DR] == 255)
                        countNeighbours--;

                    if (countNeighbours == 2)
                        numLShape++;
                }
            }
            return numLShape;
        }
        #endregion

        #region nested types
        public struct regionCompletion
        {
            public Guid playerId;
            public LandscapeType type;
            public int openEdges;
            public int roundsToGo;
            public int scrollTileId;
        }
        #endregion

        /// <summary>
        /// Point values for EvaluatePlayer. The PER_ROUND constants scale sumScoreRounds; the
        /// others value partial or incomplete features.
        /// </summary>
        private static readonly double SQUARES_POINTS_PER_ROUND = 1.3;
        private static readonly double ANY_COMPLETE_POINTS_PER_ROUND = 1.3;
        private static readonly double SIZE_3_COMPLETE_POINTS_PER_ROUND = 0.8;
        private static readonly double SHEEP_POINTS_PER_ROUND = 0.7;
        private static readonly double CONNECTED_COW_POINTS_PER_ROUND = 0.2;
        private static readonly double BROCHS_POINTS_PER_ROUND = 1.0;
        /// <summary>
        /// The incomplete values, 1.2 and 3.2, exceed the complete ones, 1 and 3, for the same
        /// broch counts.
        /// </summary>
        private static readonly double BROCHS_IN_INCOMPLETE_1 = 1.2;
        private static readonly double BROCHS_IN_INCOMPLETE_2 = 3.2;
        private static readonly double INCOMPLETE_SET_OF_BUILDINGS = 1.5;
        private static readonly double SET_OF_BUILDINGS_POINTS_PER_ROUND = 1.6;
        private static readonly double MOST_OBJECTS_INTERCEPT = 2.9;
        private static readonly double MOST_OBJECTS_SLOPE = 1.16;
        private static readonly double MOST_GOLD_INTERCEPT = 2.3;
        private static readonly double MOST_GOLD_SLOPE = 0.13;
        private static readonly double ALMOST_COMPLETE_REGION = 1.0;
        private static readonly double FARM_ANIMALS_POINTS_PER_ROUND = 1.0;
        private static readonly double ANIMALS_WITHOUT_FARMS = 0.5;
        private static readonly double LIGHTHOUSE_SHIP_POINTS_PER_ROUND = 1.0;
        private static readonly double INCOMPLETE_LIGHTHOUSE_SHIP = 0.7;
        private static readonly double CONNECTED_ROADS_POINTS_PER_ROUND = 1.0;
        private static readonly double VIRTICAL_GROUP_OF_2 = 1.9;
        private static readonly double VIRTICAL_POINTS_PER_ROUND = 1.0;
        private static readonly double SCROLL_POINTS_PER_ROUND = 1.0;
    }
}
