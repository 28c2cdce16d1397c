using System;
using System.Collections.Generic;
using garvoVo.Logic.IXS.Model;

namespace garvoVo.Logic.IXS.AI
{
    // a computer player: each call answers with one request to the message manager
    public interface IIXSAI
    {
        void DoSetPricePhase(Game game, IIXSMessageManager messageManager, Guid playerId);
        void DoPurchasingPhase(Game game, IIXSMessageManager messageManager, Guid playerId);
        void DoConstructionPhase(Game game, IIXSMessageManager messageManager, Guid playerId, List<int> tilesToPlace);
        void DoEndTurn(Game game, IIXSMessageManager messageManager, Guid playerId);
    }
}
