/*
 * Holds one player's state: gold, score, the tiles drawn this round with their prices, the tiles
 * still to place and orders to place them, the 37 by 37 kingdom grid, its regions and counts of
 * landscape objects. The copy constructor gives the copy its own new lists, arrays and Region
 * objects, so changing the copy's collections leaves the original's untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace garvoVo.Logic.IXS.Model
{
    public class Player
    {
        public Guid Id;
        public string Name;
        public int Gold;
        public int Score;
        // the 3 tiles drawn this round, and their prices (-1: discarded or sold)
        public List<int> AvailableTiles = new List<int>();
        public List<int> TilePrices = new List<int>();
        public List<int> TilesToPlace = new List<int>();
        // orders given this construction phase, not yet on the board
        public List<ConstructionOrder> TilePlacementOrders = new List<ConstructionOrder>();
        // the kingdom: cell = 37 * y + x, a tile id or 255 when empty
        public byte[] Tiles = Enumerable.Repeat((byte)255, 37 * 37).ToArray();
        public List<int> TileList = new List<int>();
        public Dictionary<int, Region> Regions = new Dictionary<int, Region>();
        /// <summary>
        /// One counter per LandscapeObjectType value, sized by its COUNT member.
        /// </summary>
        public int[] LandscapeObjects = new int[(int)LandscapeObjectType.COUNT];

        public Player()
        {
        }

        public Player(Player other)
        {
            Id = other.Id;
            Name = other.Name;
            Gold = other.Gold;
            Score = other.Score;
            AvailableTiles = new List<int>(other.AvailableTiles);
            TilePrices = new List<int>(other.TilePrices);
            TilesToPlace = new List<int>(other.TilesToPlace);
            TilePlacementOrders = new List<ConstructionOrder>(other.TilePlacementOrders);
            Tiles = (byte[])other.Tiles.Clone();
            TileList = new List<int>(other.TileList);
            // Keeps the same keys but builds each Region through Region's copy constructor instead
            // of sharing the original objects.
            Regions = other.Regions.ToDictionary(r => r.Key, r => new Region(r.Value));
            LandscapeObjects = (int[])other.LandscapeObjects.Clone();
        }
    }
}
