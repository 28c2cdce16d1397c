using System;
using System.Collections.Generic;
using System.Linq;
using garvoVo.Logic.IXS.Model.Actions;

namespace garvoVo.Logic.IXS.Model
{
    public class LandscapeTile
    {
        public int Id;
        // indexed by Position, as seen in the current orientation
        public LandscapeType[] LandscapeTypes = new LandscapeType[5];
        // unplaced: the tile's own grouping of its sides and centre; placed: its player's region ids
        public int[] RegionIds = new int[5];
        // Roads[i][i]: a road leaves side i; Roads[i][j]: it joins the road of side j
        public bool[][] Roads;
        public bool ConnectedToCastle;
        public IXSActionBase BonusScore;
        // each object and the position it stands on, as in orientation 0
        public List<KeyValuePair<LandscapeObjectType, Position>> Objects = new List<KeyValuePair<LandscapeObjectType, Position>>();
        private int orientation;

        // one line of the tile data: types, region groups, roads, objects, scroll; e.g. "PPWWP,00110,1010,Sheep:0 Ship:2,Sheep:2:1"
        public LandscapeTile(int id, string line)
        {
            Id = id;
            var fields = line.Split(',');
            for (int pos = 0; pos < 5; pos++)
            {
                LandscapeTypes[pos] = (LandscapeType)"NPFWM".IndexOf(fields[0][pos]);
                RegionIds[pos] = fields[1][pos] - '0';
            }
            Roads = new bool[4][];
            for (int i = 0; i < 4; i++)
            {
                Roads[i] = new bool[4];
                for (int j = 0; j < 4; j++)
                {
                    Roads[i][j] = fields[2][i] == '1' && fields[2][j] == '1';
                }
            }
            foreach (var item in fields[3].Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = item.Split(':');
                Objects.Add(new KeyValuePair<LandscapeObjectType, Position>(Enum.Parse<LandscapeObjectType>(parts[0]), (Position)int.Parse(parts[1])));
            }
            if (fields[4] != "")
            {
                var parts = fields[4].Split(':');
                BonusScore = new EarnScorePerRessourcesAction() { RessourceType = Enum.Parse<LandscapeObjectType>(parts[0]), RequiredRessourceAmount = int.Parse(parts[1]), GainedScore = int.Parse(parts[2]) };
            }
        }

        public LandscapeTile(LandscapeTile other)
        {
            Id = other.Id;
            LandscapeTypes = (LandscapeType[])other.LandscapeTypes.Clone();
            RegionIds = (int[])other.RegionIds.Clone();
            Roads = other.Roads.Select(r => (bool[])r.Clone()).ToArray();
            ConnectedToCastle = other.ConnectedToCastle;
            BonusScore = other.BonusScore;
            Objects = other.Objects;
            orientation = other.orientation;
        }

        // quarter turns; setting it turns the sides, regions and roads
        public int Orientation
        {
            get { return orientation; }
            set
            {
                int turns = ((value - orientation) % 4 + 4) % 4;
                var types = (LandscapeType[])LandscapeTypes.Clone();
                var regions = (int[])RegionIds.Clone();
                var roads = Roads.Select(r => (bool[])r.Clone()).ToArray();
                for (int i = 0; i < 4; i++)
                {
                    LandscapeTypes[(i + turns) % 4] = types[i];
                    RegionIds[(i + turns) % 4] = regions[i];
                    for (int j = 0; j < 4; j++)
                    {
                        Roads[(i + turns) % 4][(j + turns) % 4] = roads[i][j];
                    }
                }
                orientation = value;
            }
        }

        // the position an object stands on in the current orientation
        public Position CurrentPosition(Position position)
        {
            return position == Position.Center ? position : (Position)(((int)position + orientation) % 4);
        }

        // the centre is a region touching no side
        public bool hasCentralRegion()
        {
            for (int i = 0; i < 4; i++)
            {
                if (RegionIds[i] == RegionIds[(int)Position.Center])
                {
                    return false;
                }
            }
            return true;
        }

        public int GetAllLandscapeObjects(LandscapeObjectType type)
        {
            return Objects.Count(o => o.Key == type);
        }
    }
}
