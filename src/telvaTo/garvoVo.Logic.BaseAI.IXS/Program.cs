/*
 * Plays a whole game between computer players on the console, from a player count and a seed. Main
 * builds the game, gives each player an IXSHardAI, and hands everything to Play. Play keeps asking
 * the first awaited player's AI for a decision. The AI answers through ConsoleMessageManager,
 * which prints each request and applies it to the game through GameController, so the game only
 * moves on through those calls. At the end Main prints each player's score, gold and regions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using garvoVo.Logic.IXS.AI;
using garvoVo.Logic.IXS.Controller;
using garvoVo.Logic.IXS.Model;

namespace garvoVo.Logic.IXS
{
    // a whole game between computer players: dotnet run -- [players] [seed]
    public static class Program
    {
        public static void Main(string[] args)
        {
            // int.Parse throws when the argument is not a number.
            int numPlayers = args.Length > 0 ? int.Parse(args[0]) : 2;
            // Without a seed argument the tick count is used, so runs differ; the seed is printed
            // below so it can be given back as the second argument.
            int seed = args.Length > 1 ? int.Parse(args[1]) : Environment.TickCount;
            var game = GameController.NewGame(numPlayers, seed);
            // Each player gets its own AI instance, found by the player's Guid.
            var ais = game.PlayerGuidsSorted.ToDictionary(id => id, id => (IIXSAI)new IXSHardAI(game));
            Console.WriteLine("{0} players, seed {1}, scorings {2}", numPlayers, seed, string.Join(", ", game.RoundScorings.Select(s => s.Type)));

            // Passing the number of rounds as the limit lets the game run to its end. The
            // manager's game field has to be set here, because its methods look up names in it and
            // pass it to GameController.
            Play(game, ais, new ConsoleMessageManager() { game = game }, game.Rounds.Count);

            foreach (var player in game.Players.Values)
            {
                Console.WriteLine("{0}: {1} points, {2} gold", player.Name, player.Score, player.Gold);
            }
            IXSBaseAI.printRegions(game);
        }

        // asks the AI of the first awaited player for its phase's decision until the game ends or the round is reached
        public static void Play(Game game, Dictionary<Guid, IIXSAI> ais, IIXSMessageManager messageManager, int untilRound)
        {
            // Each pass must lead to a request that changes the game, or the same player is asked
            // the same thing again.
            while (!game.MetaGameInfos.GameEnded && game.CurrentRoundIndex < untilRound)
            {
                int round = game.CurrentRoundIndex;
                // Only the first awaited player acts in one pass; the others get their turn in
                // later passes.
                var playerId = game.AwaitingInputFromPlayers[0];
                var player = game.Players[playerId];
                switch (game.GamePhase)
                {
                    case GamePhase.SetPricePhase:
                        ais[playerId].DoSetPricePhase(game, messageManager, playerId);
                        break;
                    case GamePhase.PurchasingPhase:
                        ais[playerId].DoPurchasingPhase(game, messageManager, playerId);
                        break;
                    case GamePhase.ConstructionPhase:
                        // A player with no tiles left to place ends its turn instead of being
                        // asked for a placement.
                        if (player.TilesToPlace.Count == 0)
                        {
                            ais[playerId].DoEndTurn(game, messageManager, playerId);
                        }
                        else
                        {
                            ais[playerId].DoConstructionPhase(game, messageManager, playerId, player.TilesToPlace);
                        }
                        break;
                }

                // A changed round index shows that the action just handled finished a round;
                // GameEnded catches the end of the game as well.
                if (game.CurrentRoundIndex != round || game.MetaGameInfos.GameEnded)
                {
                    // round + 1 prints the round counted from 1.
                    Console.WriteLine("Round {0} scored: {1}", round + 1, string.Join(", ", game.Players.Values.Select(p => p.Name + " " + p.Score)));
                }
            }
        }
    }

    // carries each request out on the game and prints it
    public class ConsoleMessageManager : IIXSMessageManager
    {
        public Game game;

        public void RequestSetPrice(Guid playerId, List<int> prices)
        {
            Console.WriteLine("{0} prices tiles {1} at {2}", game.Players[playerId].Name, string.Join(", ", game.Players[playerId].AvailableTiles), string.Join(", ", prices));
            GameController.SetPrice(game, playerId, prices);
        }

        public void RequestPurchase(Guid buyerId, Guid sellerId, int tileId)
        {
            // Guid.Empty as seller means the buyer takes nothing, so the format leaves out the
            // seller's name; Purchase is still called with it.
            Console.WriteLine(sellerId == Guid.Empty ? "{0} buys nothing" : "{0} buys tile {2} from {1}", game.Players[buyerId].Name, sellerId == Guid.Empty ? "" : game.Players[sellerId].Name, tileId);
            GameController.Purchase(game, buyerId, sellerId, tileId);
        }

        public void RequestPlaceTile(Guid playerId, int tileId, int x, int y, int orientation)
        {
            Console.WriteLine("{0} places tile {1} at ({2}, {3}) turned {4}", game.Players[playerId].Name, tileId, x, y, orientation);
            GameController.PlaceTile(game, playerId, tileId, x, y, orientation);
        }

        public void RequestEndTurn(Guid playerId)
        {
            Console.WriteLine("{0} ends its turn", game.Players[playerId].Name);
            // Hands itself on to EndTurn as the message manager.
            GameController.EndTurn(game, playerId, this);
        }

        public void DisplayAIThinking(string text)
        {
            Console.WriteLine(text);
        }
    }
}
