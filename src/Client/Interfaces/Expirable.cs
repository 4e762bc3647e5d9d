/*
 * Something that can be expired at once, which yields a Reply.
 */
namespace QuaneLin.Client.Interfaces
{
	public interface Expirable
	{
		Reply expireNow();
	}
}
