namespace garvoVo.BaseLogic.AI
{
    // marks a computer player of any game
    public interface IBaseAi
    {
    }
}
