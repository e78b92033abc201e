/*
 * Object with an Initialize method and an Initialized flag to query.
 */
namespace Allabex.ASP.Server
{
    public interface IBean
    {
        bool Initialized { get; }

        void Initialize();
    }
}
