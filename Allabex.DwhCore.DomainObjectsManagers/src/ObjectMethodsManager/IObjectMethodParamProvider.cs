/*
 * Contract for something that supplies a method parameter's value, looked up by name.
 */
namespace Allabex.DwhCore.DomainObjectsManagers.ObjectMethodsManager
{
    public interface IObjectMethodParamProvider
    {
        object GetParamVal(string parName);
    }
}
