namespace QuaneLin.Client.Interfaces
{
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
