namespace QuaneLin.Client.Interfaces
{
    /// <summary>
    /// The object factory. create new chatlets using this factory
    /// </summary>
    public interface Factory
    {
        InputChatletFactory input ();
        LimitedInputChatletFactory limitedInput ();
        SelectChatletFactory select ();
        RadioButtonChatletFactory radio ();

        FormChatletFactory form ();
        TableChatletFactory table ();
    }
}
