/*
 * The modes that Room.addParam accepts for how a parameter is inherited.
 */
namespace QuaneLin.Client.Interfaces
{
	public enum InheritanceType {COPY, IGNORE, INCREMENT_BY, NEXT_IN_LIST}
}
