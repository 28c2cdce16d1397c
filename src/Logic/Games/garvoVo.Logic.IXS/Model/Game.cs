using System;
using System.Collections.Generic;
using System.Linq;
using garvoVo.Logic.IXS.Model.Actions;

namespace garvoVo.Logic.IXS.Model
{
    public class MetaGameInfos
    {
        public bool GameEnded;
    }

    public class RoundDescription
    {
        public Queue<IXSActionBase> EnqueuedActions = new Queue<IXSActionBase>();
    }

    public class Game
    {
        public bool Copy;
        public bool StopContinuing;
        public Dictionary<Guid, Player> Players = new Dictionary<Guid, Player>();
        // sorted, a fixed index per player
        public List<Guid> PlayerGuidsSorted = new List<Guid>();
        // this round's turn order
        public List<Guid> PlayerOrder = new List<Guid>();
        // index = tile id
        public List<LandscapeTile> LandscapeTiles = new List<LandscapeTile>();
        // the undrawn tiles, drawn from the front
        public List<int> Bag = new List<int>();
        // for each round the indices of the RoundScorings that score at its end
        public List<List<int>> Rounds = new List<List<int>>();
        public List<RoundScoring> RoundScorings = new List<RoundScoring>();
        public int CurrentRoundIndex;
        public GamePhase GamePhase;
        public List<Guid> AwaitingInputFromPlayers = new List<Guid>();
        // the game as it was before each request, newest last
        public List<Game> UndoActions = new List<Game>();
        public MetaGameInfos MetaGameInfos = new MetaGameInfos();
        public RoundDescription RoundDescription = new RoundDescription();
        public Random RandGenerator = new Random();

        public Game()
        {
        }

        public Game(Game other)
        {
            other.ValueCopy(this);
            Copy = true;
        }

        // every value copied deep into target; scorings, scrolls and the random generator are shared
        public void ValueCopy(Game target)
        {
            target.Copy = Copy;
            target.StopContinuing = StopContinuing;
            target.Players = Players.ToDictionary(p => p.Key, p => new Player(p.Value));
            target.PlayerGuidsSorted = new List<Guid>(PlayerGuidsSorted);
            target.PlayerOrder = new List<Guid>(PlayerOrder);
            target.LandscapeTiles = LandscapeTiles.Select(t => new LandscapeTile(t)).ToList();
            target.Bag = new List<int>(Bag);
            target.Rounds = Rounds.Select(r => new List<int>(r)).ToList();
            target.RoundScorings = new List<RoundScoring>(RoundScorings);
            target.CurrentRoundIndex = CurrentRoundIndex;
            target.GamePhase = GamePhase;
            target.AwaitingInputFromPlayers = new List<Guid>(AwaitingInputFromPlayers);
            target.UndoActions = new List<Game>(UndoActions);
            target.MetaGameInfos = new MetaGameInfos() { GameEnded = MetaGameInfos.GameEnded };
            target.RoundDescription = new RoundDescription() { EnqueuedActions = new Queue<IXSActionBase>(RoundDescription.EnqueuedActions) };
            target.RandGenerator = RandGenerator;
        }
    }
}
