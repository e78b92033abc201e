/*
 * Contract for a document view told when its document has been saved.
 */
namespace Allabex.DwhCore.DomainObjectsManagers
{
    public interface IDocumentUI
    {
        void OnDocumentSaved();
    }
}
