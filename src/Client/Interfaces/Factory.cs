namespace QuaneLin.Client.Interfaces
{
    /// <summary>
    /// The object factory. create new chatlets using this factory
    /// </summary>
    public interface Factory
    {
        Field label();
        Field input();
        Field select();
        Field hidden();

        Form formFromTemplate(string id);
        Form form();
    }
}
