namespace garvoVo.Logic.IXS.Model
{
    // XPos -1: the tile fits nowhere and leaves the game
    public class ConstructionOrder
    {
        public int TileId;
        public int XPos;
        public int YPos;
        public int Orientation;
    }
}
