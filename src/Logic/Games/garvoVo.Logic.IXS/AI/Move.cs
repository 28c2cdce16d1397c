using System;
using System.Collections.Generic;
using garvoVo.Logic.IXS.Model;

namespace garvoVo.Logic.IXS.AI
{
    // one decision of any phase, as the search sorts and tries them
    public class Move
    {
        public List<int> pricingChoices;
        public KeyValuePair<Guid, int> buyingChoice;
        public ConstructionOrder placingChoice;
        public int sortScore;
    }
}
