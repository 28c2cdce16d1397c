namespace garvoVo.Logic.IXS.Model.Actions
{
    // a scroll: at the end of the game GainedScore points per RequiredRessourceAmount objects of a kind
    public class EarnScorePerRessourcesAction : IXSActionBase
    {
        public LandscapeObjectType RessourceType;
        public int RequiredRessourceAmount;
        public int GainedScore;
    }
}
