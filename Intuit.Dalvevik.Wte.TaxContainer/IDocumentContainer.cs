/*
 * Contract for a container of tax documents. Callers open it either to read the documents named in
 * its manifest or to queue documents for a save, then fetch or put documents by entity type, and
 * finally save or close it.
 */
using System.Collections.Generic;

namespace Intuit.Dalvevik.Wte.TaxContainer
{
    public interface IDocumentContainer
    {
        bool IsContainerOpen { get; }

        Dictionary<string, ManifestDocument> DocumentsList { get; }

        void OpenExistingContainerToGetDocuments(string containerPath);

        void OpenContainerToPutDocuments(string containerPath);

        void SaveContainer();

        void CloseContainer();

        DocumentContext GetDocument(EntityType documentType);

        void PutDocument(DocumentContext documentToStore);
    }
}
