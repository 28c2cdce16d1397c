namespace garvoVo.Logic.IXS.Model.Actions
{
    // an action carried out by ActionController.DoFollowupAction
    public class IXSActionBase
    {
    }
}
