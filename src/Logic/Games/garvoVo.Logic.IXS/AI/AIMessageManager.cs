/*
 * Plays a game forward for a search. Each request is carried out on game through GameController,
 * and then Continue asks Ai to decide for the first awaited player according to the phase. Ai
 * answers by sending one request back here, so decisions nest until StopContinuing is set or the
 * game ends. Undo, stop, resume, and placing or undoing construction orders do not continue. Ai
 * and game must be set before the first request.
 */
using System;
using System.Collections.Generic;
using garvoVo.Logic.IXS.Controller;
using garvoVo.Logic.IXS.Model;

namespace garvoVo.Logic.IXS.AI
{
    // carries the AI's requests out on its own copy of the game and asks Ai for the next decision, so a search plays the round out
    public class AIMessageManager : IIXSMessageManager
    {
        public IIXSAI Ai;
        public Game game;

        public void RequestSetPrice(Guid playerId, List<int> prices)
        {
            GameController.SetPrice(game, playerId, prices);
            Continue();
        }

        public void RequestPurchase(Guid buyerId, Guid sellerId, int tileId)
        {
            GameController.Purchase(game, buyerId, sellerId, tileId);
            Continue();
        }

        public void RequestPlaceTile(Guid playerId, int tileId, int x, int y, int orientation)
        {
            GameController.PlaceTile(game, playerId, tileId, x, y, orientation);
            Continue();
        }

        public void RequestEndTurn(Guid playerId)
        {
            GameController.EndTurn(game, playerId, this);
            Continue();
        }

        public void RequestUndo()
        {
            GameController.Undo(game);
        }

        public void RequestAIStopContinuing()
        {
            game.StopContinuing = true;
        }

        public void RequestAIResumeContinuing()
        {
            game.StopContinuing = false;
        }

        public void PlacePriorConstructionOrders(Guid playerId)
        {
            GameController.PlaceOrders(game, playerId);
        }

        public void UndoPriorConstructionOrders()
        {
            GameController.Undo(game);
        }

        public void DisplayAIThinking(string text)
        {
            Console.WriteLine(text);
        }

        // Ai decides for the first awaited player
        private void Continue()
        {
            // Returning here ends the nesting, so with StopContinuing set a caller can carry out a
            // single request and look at the result.
            if (game.StopContinuing || game.MetaGameInfos.GameEnded)
            {
                return;
            }
            // Only the first awaited player is asked. The list must not be empty while the game
            // runs, or the index throws.
            var playerId = game.AwaitingInputFromPlayers[0];
            switch (game.GamePhase)
            {
                case GamePhase.SetPricePhase:
                    Ai.DoSetPricePhase(game, this, playerId);
                    break;
                case GamePhase.PurchasingPhase:
                    Ai.DoPurchasingPhase(game, this, playerId);
                    break;
                case GamePhase.ConstructionPhase:
                    // A player with no tiles left to place is made to end the turn instead of
                    // being asked to place.
                    if (game.Players[playerId].TilesToPlace.Count == 0)
                    {
                        Ai.DoEndTurn(game, this, playerId);
                    }
                    else
                    {
                        Ai.DoConstructionPhase(game, this, playerId, game.Players[playerId].TilesToPlace);
                    }
                    break;
                default:
                    // Thrown for a phase value outside the enum's three.
                    throw new Exception("Don't recognize game phase");
            }
        }
    }
}
