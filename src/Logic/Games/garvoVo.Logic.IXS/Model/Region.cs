using System.Collections.Generic;

namespace garvoVo.Logic.IXS.Model
{
    // connected sides and centres of one landscape type on a player's board
    public class Region
    {
        public int Id;
        public LandscapeType LandscapeType;
        public List<int> TileIds = new List<int>();
        // sides of its tiles that face an empty cell
        public int OpenEdges;
        public int[] LandscapeObjects = new int[(int)LandscapeObjectType.COUNT];

        public Region()
        {
        }

        public Region(Region other)
        {
            Id = other.Id;
            LandscapeType = other.LandscapeType;
            TileIds = new List<int>(other.TileIds);
            OpenEdges = other.OpenEdges;
            LandscapeObjects = (int[])other.LandscapeObjects.Clone();
        }

        public bool IsComplete()
        {
            return OpenEdges == 0;
        }
    }
}
