/*
 * Supplies MySQL connections to the persistence code.
 */
using MySql.Data.MySqlClient;

namespace QuaneLin.Client.Persistence
{
	public interface ConnectionFactory
	{
		MySqlConnection getConnection();
	}
}
