/*
 * Declares the requests a player's side sends for each decision of a round, plus a text output for
 * showing AI thinking. AIMessageManager carries them out on a copy of the game.
 */
using System;
using System.Collections.Generic;

namespace garvoVo.Logic.IXS.Model
{
    public interface IIXSMessageManager
    {
        void RequestSetPrice(Guid playerId, List<int> prices);
        // (Guid.Empty, -1) buys nothing
        void RequestPurchase(Guid buyerId, Guid sellerId, int tileId);
        // x -1: the tile leaves the game
        void RequestPlaceTile(Guid playerId, int tileId, int x, int y, int orientation);
        void RequestEndTurn(Guid playerId);
        void DisplayAIThinking(string text);
    }
}
