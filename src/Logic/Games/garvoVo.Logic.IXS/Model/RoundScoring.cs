using garvoVo.Logic.IXS.Model.Actions;

namespace garvoVo.Logic.IXS.Model
{
    // a scoring tile, scored for every player at the end of the rounds that list it
    public class RoundScoring : IXSActionBase
    {
        public int Id;
        public RoundScoringType Type;
    }
}
