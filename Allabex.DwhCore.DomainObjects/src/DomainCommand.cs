/*
 * Generic command delegate that takes CommandArguments and returns a value of its type parameter
 * DomainObject.
 */
namespace Allabex.DwhCore.DomainObjects
{
	public delegate DomainObject DomainCommand<DomainObject>(CommandArguments arguments);
}
