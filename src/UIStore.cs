/// <summary>
/// The store; its screens begin with the items by StoreItemType, then diamonds (1) and money (2).
/// </summary>
public class UIStore : UIBaseMultiScreen
{
    public static UIStore Instance;

    protected override void Awake()
    {
        base.Awake();
        Instance = this;
    }

    public void ShowScreen(StoreItemType item, bool withoutTab)
    {
        ShowScreen((int)item, withoutTab);
    }
}
