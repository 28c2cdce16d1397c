namespace garvoVo.Logic.IXS.Model
{
    public enum GamePhase
    {
        SetPricePhase,
        PurchasingPhase,
        ConstructionPhase
    }

    // None is the castle's, and stands for any type in filters
    public enum LandscapeType
    {
        None,
        Pasture,
        Farmland,
        Water,
        Mountain
    }

    // COUNT stands for gold where a kind of resource is asked for
    public enum LandscapeObjectType
    {
        Sheep,
        Whisky,
        Ship,
        Cattle,
        Broch,
        Lighthouse,
        Farm,
        Scroll,
        COUNT
    }

    // the sides in IXSBaseAI.OFFSET4's order, then the centre
    public enum Position
    {
        Up,
        Left,
        Down,
        Right,
        Center
    }

    public enum RoundScoringType
    {
        Squares,
        RegionCompleted,
        Sheep,
        Points3,
        BrochsSet,
        SetOfBuildings,
        MostWhisky,
        LongestLighthouseShip,
        FarmAnimals,
        MostGold,
        ConnectedCow,
        LongestLighthouseShip2,
        NumberOfConnectedRoadTiles,
        VirticalLines,
        Points2,
        CastleGroup
    }
}
