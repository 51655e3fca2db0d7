/*
 * Stores tax documents as AES-encrypted entries in a zip archive, with a manifest entry that maps
 * entity types to entry names. To read, the archive is opened, the manifest entry is extracted and
 * decrypted with its own fixed key, and its bytes are loaded into ManifestService; GetDocument
 * then looks up an entry name there, extracts it and decrypts it with the document key. To write,
 * OpenContainerToPutDocuments starts empty lists, PutDocument and CreateRelationship queue items,
 * and SaveContainer builds a new manifest, encrypts every entry, writes a temporary archive beside
 * the target and swaps it in, restoring a backup if the swap fails. Each stage wraps the
 * exceptions it catches in PersistenceException with a ContainerErrorCodes value, and
 * ZipContainerHelper supplies temporary names and best-effort deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;
using Intuit.Dalvevik.Wte.ApplicationShellFramework.Core;

namespace Intuit.Dalvevik.Wte.TaxContainer
{
    /// <summary>
    /// One instance holds both read state (a lazily opened reader and the loaded manifest) and
    /// write state (pending documents and relationships). The open flag gates GetDocument,
    /// PutDocument and SaveContainer, which throw ContainerNotOpen while it is false.
    /// </summary>
    public class ZipContainer : IDisposable
    {
        /// <summary>
        /// Manifest entry context: the one extracted and decrypted on load, or the one rebuilt
        /// during a save.
        /// </summary>
        private DocumentContext containerManifestDocument;
        /// <summary>
        /// Documents queued for the next save, stored unencrypted; created only by
        /// OpenContainerToPutDocuments and set back to null after a save or Dispose.
        /// </summary>
        private List<DocumentContext> containerDocuments;
        /// <summary>
        /// Relationships queued for the next save; they are passed to the manifest service when the
        /// manifest is built.
        /// </summary>
        private List<RelationshipContext> containerRelationships;
        private ManifestService manifestService;
        /// <summary>
        /// Cached reader over the archive at containerPath. It is reset to null whenever the file
        /// is reopened, saved or closed, so the next access reads the file again.
        /// </summary>
        private ZipFile zipFileInstance;

        public ZipContainer()
        {
            this.manifestService = new ManifestService();
            Logger.Instance().Info("FileIO.ZipContainer.Constructor");
        }

        /// <summary>
        /// Set to true by SetOpenParameters, and cleared by SaveContainer and CloseContainer.
        /// </summary>
        private bool isContainerOpen = false;
        public bool IsContainerOpen
        {
            get { return this.isContainerOpen; }
        }

        /// <summary>
        /// Serves both as the source the reader opens and as the target a save replaces.
        /// </summary>
        private string containerPath = string.Empty;

        /// <summary>
        /// Entity-to-document map held by the manifest service, filled by the most recent manifest
        /// load.
        /// </summary>
        public Dictionary<string, ManifestDocument> DocumentsList
        {
            get { return this.manifestService.EntiyKeyToDocumentMap; }
        }

        /// <summary>
        /// True when the manifest service holds a non-empty identity.
        /// </summary>
        public bool IsContainerPasswordProtected
        {
            get { return !string.IsNullOrEmpty(manifestService.IntuitIdentity); }
        }

        /// <summary>
        /// Reads and writes the identity stored on the manifest service.
        /// </summary>
        public string IAMUserNameForPasswordProtectedContainer
        {
            get { return manifestService.IntuitIdentity; }
            set { manifestService.IntuitIdentity = value; }
        }

        /// <summary>
        /// Opens the archive on first access, using whatever containerPath holds at that moment.
        /// Failures from ZipFile.Read therefore surface inside the caller's try block.
        /// </summary>
        private ZipFile ZipFileInstance
        {
            get
            {
                if (this.zipFileInstance == null)
                {
                    this.zipFileInstance = ZipFile.Read(containerPath);
                }

                return this.zipFileInstance;
            }
        }


        private byte[] aesEncryption_IV_Document = System.Text.Encoding.UTF8.GetBytes("PLACEHOLDER_IV_1");
        /// <summary>
        /// IV for document entries other than the manifest. It is read at each decrypt and at each
        /// save, so it must be set before GetDocument or SaveContainer when it differs from the
        /// default.
        /// </summary>
        public byte[] AesEncryptionIVDocument
        {
            get { return aesEncryption_IV_Document; }
            set { aesEncryption_IV_Document = value; }
        }

        private byte[] aesEncryption_Key_Document = System.Text.Encoding.UTF8.GetBytes("PLACEHOLDER_KEY1");
        /// <summary>
        /// Key paired with AesEncryptionIVDocument for document entries. It is read at the same
        /// points, so the same timing rule applies.
        /// </summary>
        public byte[] AesEncryptionKeyDocument
        {
            get { return aesEncryption_Key_Document; }
            set { aesEncryption_Key_Document = value; }
        }

        /// <summary>
        /// Changes only the path. A reader that is already cached stays on its old file until
        /// something resets it; the next save writes to the new path.
        /// </summary>
        public void UpdateContainerFilePath(string filePath)
        {
            this.containerPath = filePath;
        }

        /// <summary>
        /// Read mode. It marks the container open and loads the manifest, but it does not create
        /// the pending lists, so PutDocument and SaveContainer need OpenContainerToPutDocuments
        /// first.
        /// </summary>
        public void OpenContainerAndPrepareManifest(string filePath)
        {
            this.SetOpenParameters(filePath);

            this.LoadManifestDocument();
        }

        /// <summary>
        /// Write mode. The manifest service is not reloaded here, so PutDocument still reuses entry
        /// names from any manifest this instance loaded earlier.
        /// </summary>
        public void OpenContainerToPutDocuments(string filePath)
        {
            this.SetOpenParameters(filePath);

            this.containerDocuments = new List<DocumentContext>();
            this.containerRelationships = new List<RelationshipContext>();
        }

        /// <summary>
        /// The manifest must be built before encryption so it is encrypted and written with the
        /// other entries. Afterwards the container is closed and its lists are dropped, so more
        /// puts need a fresh open.
        /// </summary>
        public void SaveContainer()
        {
            if (this.isContainerOpen)
            {
                Logger.Instance().Info("FileIO.ZipContainer.SaveContainer.Start");
                // Releases the reader on the container file before that file is moved aside and
                // replaced.
                this.zipFileInstance?.Dispose();
                this.zipFileInstance = null; // reset read instance.

                this.PrepareManifest();

                this.ZipFiles(this.EncryptFiles());

                this.containerDocuments = null;
                this.containerRelationships = null;
                this.isContainerOpen = false; 
                Logger.Instance().Info("FileIO.ZipContainer.SaveContainer.End");
            }
            else
            {
                // A save without an open container throws rather than writing nothing.
                throw new PersistenceException(ContainerErrorCodes.ContainerNotOpen);
            }
        }

        /// <summary>
        /// Discards nothing and writes nothing. Queued documents stay in memory but can no longer
        /// be saved until the container is reopened, which recreates the lists.
        /// </summary>
        public void CloseContainer()
        {
            this.isContainerOpen = false;
            this.zipFileInstance?.Dispose();
            this.zipFileInstance = null;
            Logger.Instance().Info("FileIO.ZipContainer.CloseContainer");
        }

        /// <summary>
        /// Looks up the entry name for the type in the loaded manifest, extracts that entry into
        /// memory and decrypts it with the document key. The result is a fresh context whose
        /// EntityId is the zip entry name.
        /// </summary>
        public DocumentContext GetDocument(EntityType documentType)
        {
            if (this.isContainerOpen)
            {
                Logger.Instance().Info("FileIO.ZipContainer.GetDocument.Start");
                DocumentContext documentContext;

                string documentId = this.manifestService.GetDocumentId(documentType);

                // An empty or null id means the manifest has no entry for this type, so the method
                // throws DocumentNotFound.
                if (!string.IsNullOrEmpty(documentId))
                {
                    try
                    {
                        // Any failure in the lookup or extraction is reported as
                        // ContainerLoadError.
                        ZipEntry zipEntry = this.ZipFileInstance[documentId];
                        using (MemoryStream entryStream = new MemoryStream())
                        {
                            //Extract to memory stream
                            zipEntry.Extract(entryStream);

                            Logger.Instance().Info(
                                "FileIO.ZipContainer.GetDocument.ExtractedDocumentWithId: " + documentId);
                            //We cannot use inline as we are disposing the memory stream
                            documentContext = new DocumentContext()
                                                  {
                                                      EntityId =
                                                          zipEntry.FileName,
                                                      DocumentContent =
                                                          entryStream
                                                              .ToArray(),
                                                      DocumentType =
                                                          documentType
                                                  };
                        }
                    }
                    catch (Exception exception)
                    {
                        throw new PersistenceException(ContainerErrorCodes.ContainerLoadError, exception.Message, exception);
                    }

                    // Decrypt it.
                    documentContext = this.DecryptDocumentContent(documentContext, false);

                    Logger.Instance().Info("FileIO.ZipContainer.GetDocument.End");
                    return documentContext;
                }

                Logger.Instance().Error("FileIO.ZipContainer.GetDocument.DocumentNotFound");
                throw new PersistenceException(ContainerErrorCodes.DocumentNotFound);
            }

            Logger.Instance().Error("FileIO.ZipContainer.GetDocument.ContainerNotOpen");
            throw new PersistenceException(ContainerErrorCodes.ContainerNotOpen);
        }

        /// <summary>
        /// Queues the document for the next save without encrypting or writing it.
        /// </summary>
        public void PutDocument(DocumentContext documentToStore)
        {
            if (this.isContainerOpen)
            {
                Logger.Instance().Info("FileIO.ZipContainer.PutDocument.Start");               
                string existingEntityId = this.manifestService.GetDocumentId(documentToStore.DocumentType);

                // If the manifest already maps this type to an entry, say "abc", the document
                // takes "abc" and the saved archive overwrites that entry's role; otherwise it
                // gets a new GUID name. The document's EntityId is changed in place.
                documentToStore.EntityId = string.IsNullOrEmpty(existingEntityId) ? Guid.NewGuid().ToString() : existingEntityId;

                this.containerDocuments.Add(documentToStore);               
                Logger.Instance().Info("FileIO.ZipContainer.PutDocument.End"); 
            }
            else
            {
                throw new PersistenceException(ContainerErrorCodes.ContainerNotOpen);
            }
        }

        /// <summary>
        /// Records a relationship only while the container is open; otherwise it silently does
        /// nothing. The list exists only after OpenContainerToPutDocuments.
        /// </summary>
        public void CreateRelationship(RelationshipType relationshipType, DocumentContext fromDocument, DocumentContext toDocument)
        {
            if (this.isContainerOpen)
            {
                this.containerRelationships.Add(new RelationshipContext() { RelationshipType = relationshipType, From = fromDocument, To = toDocument });
            }
        }

        /// <summary>
        /// Releases the reader and drops every reference without saving. Members that go through
        /// the manifest service fail after this.
        /// </summary>
        public void Dispose()
        {
            this.containerManifestDocument = null;
            this.containerDocuments = null;
            this.containerRelationships = null;
            this.manifestService = null;
            this.zipFileInstance?.Dispose();
            this.zipFileInstance = null;
            Logger.Instance().Info("FileIO.ZipContainer.Dispose");
        }

        /// <summary>
        /// An empty path throws FilePathEmpty before any state changes. Disposing the old reader
        /// makes the next ZipFileInstance access read the new path.
        /// </summary>
        private void SetOpenParameters(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new PersistenceException(ContainerErrorCodes.FilePathEmpty);
            }

            this.isContainerOpen = true;
            this.containerPath = filePath;
            this.zipFileInstance?.Dispose();
            this.zipFileInstance = null;
        }

        /// <summary>
        /// Decrypts the manifest context in place with the manifest key, then hands its bytes to
        /// the manifest service to fill the document map.
        /// </summary>
        private void LoadManifestDocumentsList()
        {
            Logger.Instance().Info("FileIO.ZipContainer.LoadManifestDocumentsList.Start");
            this.containerManifestDocument = this.DecryptDocumentContent(this.containerManifestDocument, true);
            this.manifestService.LoadManifestDocumentsList(this.containerManifestDocument.DocumentContent);
            Logger.Instance().Info("FileIO.ZipContainer.LoadManifestDocumentsList.End");
        }

        /// <summary>
        /// Creates a provider for each call and replaces DocumentContent on the given context,
        /// returning the same object. Any failure becomes DecryptionError.
        /// </summary>
        private DocumentContext DecryptDocumentContent(DocumentContext docContext, bool isManifest)
        {
            try
            {
                Logger.Instance().Info("FileIO.ZipContainer.DecryptDocumentContent.Start IsManifest = " + isManifest.ToString());
                AESEncryptionProvider encryptionProvider;
                // The manifest always uses the key pair built here, independent of the document IV
                // and key properties; every other entry uses those properties.
                if (isManifest)
                    encryptionProvider = new AESEncryptionProvider(System.Text.Encoding.UTF8.GetBytes("PLACEHOLDER_IV_2"),
                                                                  System.Text.Encoding.UTF8.GetBytes("PLACEHOLDER_KEY2"));
                else
                    encryptionProvider = new AESEncryptionProvider(aesEncryption_IV_Document, aesEncryption_Key_Document);

                // A null content is left as null and not decrypted.
                if (docContext.DocumentContent != null)
                    docContext.DocumentContent = encryptionProvider.Decrypt(docContext.DocumentContent);
                Logger.Instance().Info("FileIO.ZipContainer.DecryptDocumentContent.End");
            }
            catch (Exception exception)
            {
                throw new PersistenceException(ContainerErrorCodes.DecryptionError, exception.Message, exception);
            }

            return docContext;
        }

        /// <summary>
        /// First access to ZipFileInstance opens the archive here, so read failures from opening,
        /// extracting, decrypting or parsing all pass through these catches.
        /// </summary>
        private void LoadManifestDocument()
        {
            try
            {
                Logger.Instance().Info("FileIO.ZipContainer.LoadManifestDocument.Start");
                // The manifest is found by its fixed entry name from ManifestService.
                ZipEntry zipEntry = this.ZipFileInstance[ManifestService.ManifestName];

                using (MemoryStream entryStream = new MemoryStream())
                {
                    zipEntry.Extract(entryStream);

                    this.containerManifestDocument = new DocumentContext()
                    {
                        EntityId = zipEntry.FileName,
                        DocumentContent = entryStream.ToArray(),
                    };
                }

                this.LoadManifestDocumentsList();
                Logger.Instance().Info("FileIO.ZipContainer.LoadManifestDocument.End");
            }
            catch (UnauthorizedAccessException exception)
            {
                throw new PersistenceException(ContainerErrorCodes.AccessDenied, exception.Message, exception);
            }
            catch (ZipException exception)
            {
                throw new PersistenceException(ContainerErrorCodes.CorruptContainer, "Corrupt Tax Container", exception);
            }
            catch (PersistenceException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new PersistenceException(ContainerErrorCodes.ContainerLoadError, exception.Message, exception);
            }
        }

        /// <summary>
        /// Reuses a queued document whose EntityId is the manifest name, or creates a new context
        /// with that name. It fills the context from the manifest service and appends it to the
        /// documents being saved.
        /// </summary>
        private void PrepareManifest()
        {
            Logger.Instance().Info("FileIO.ZipContainer.PrepareManifest.Start");

            var manifestDoc = containerDocuments.FirstOrDefault(z => z.EntityId == ManifestService.ManifestName);
            if (manifestDoc != null)
            {
                Logger.Instance().Info("FileIO.ZipContainer.PrepareManifest.FoundManifestDocument - Removing it from container documents");
                this.containerManifestDocument = manifestDoc;
                // Taken out before the service builds the manifest, so the manifest describes only
                // the other documents.
                this.containerDocuments.Remove(this.containerManifestDocument);
            }
            else
            {
                Logger.Instance().Info("FileIO.ZipContainer.PrepareManifest.CouldNotFoundManifestDocument - Creating new context");
                this.containerManifestDocument = new DocumentContext();
                this.containerManifestDocument.EntityId = ManifestService.ManifestName;
            }

            this.containerManifestDocument.DocumentContent = this.manifestService.PrepareManifest(this.containerDocuments, this.containerRelationships);

            // Re-added after building so the manifest is encrypted and zipped along with the rest.
            this.containerDocuments.Add(this.containerManifestDocument);
            Logger.Instance().Info("FileIO.ZipContainer.PrepareManifest.End");
        }

        /// <summary>
        /// Builds new contexts holding only the entry name and encrypted bytes, leaving the queued
        /// documents unencrypted. Any failure becomes EncryptionError.
        /// </summary>
        private List<DocumentContext> EncryptFiles()
        {
            Logger.Instance().Info("FileIO.ZipContainer.EncryptFiles.Start");
            AESEncryptionProvider encryptDocumentProvider =
                new AESEncryptionProvider(aesEncryption_IV_Document, aesEncryption_Key_Document);
            AESEncryptionProvider encryptManifestProvider =
                new AESEncryptionProvider(System.Text.Encoding.UTF8.GetBytes("PLACEHOLDER_IV_2"),
                                          System.Text.Encoding.UTF8.GetBytes("PLACEHOLDER_KEY2"));
            List<DocumentContext> encryptedDocuments = new List<DocumentContext>();
            try
            {
                foreach (var document in containerDocuments)
                {
                    // The entry name decides the key: the manifest name gets the manifest pair,
                    // and every other name gets the document IV and key.
                    if (document.EntityId != ManifestService.ManifestName)
                        encryptedDocuments.Add(new DocumentContext() { EntityId = document.EntityId, DocumentContent = encryptDocumentProvider.Encrypt(document.DocumentContent) });
                    else
                        encryptedDocuments.Add(new DocumentContext() { EntityId = document.EntityId, DocumentContent = encryptManifestProvider.Encrypt(document.DocumentContent) });
                }
                Logger.Instance().Info("FileIO.ZipContainer.EncryptFiles.End");
                return encryptedDocuments;
            }
            catch (Exception exception)
            {
                throw new PersistenceException(ContainerErrorCodes.EncryptionError, exception.Message, exception);
            }
        }

        /// <summary>
        /// Writes every encrypted entry to a temporary archive in the target's directory, then
        /// swaps it over the target with SaveToOriginalPath.
        /// </summary>
        private void ZipFiles(List<DocumentContext> encryptedDocuments)
        {
            Logger.Instance().Info("FileIO.ZipContainer.ZipFiles.Start");
            string tempFileName = ZipContainerHelper.GetTempFileName(containerPath);

            try
            {
                // This local shadows the field of the same name; the cached reader field is not
                // touched here.
                using (ZipFile zipFileInstance = new ZipFile())
                {
                    foreach (DocumentContext docCtx in encryptedDocuments)
                    {
                        zipFileInstance.AddEntry(docCtx.EntityId, docCtx.DocumentContent);
                    }

                    // Writing to a temporary file first leaves the existing container intact if
                    // writing fails.
                    zipFileInstance.Save(tempFileName);

                    Logger.Instance().Info(string.Format("FileIO.ZipContainer.ZipFiles.SaveToTempFileSuccessful {0}", tempFileName));

                    SaveToOriginalPath(tempFileName);
                }

                Logger.Instance().Info("FileIO.ZipContainer.ZipFiles.End");
            }
            catch (UnauthorizedAccessException exception)
            {
                Logger.Instance().Error("FileIO.ZipContainer.ZipFiles.UnauthorizedAccessException");
                ZipContainerHelper.TryDelete(tempFileName);
                throw new PersistenceException(ContainerErrorCodes.AccessDenied, exception.Message, exception);
            }
            catch (IOException exception)
            {
                Logger.Instance().Error("FileIO.ZipContainer.ZipFiles.IOException");
                ZipContainerHelper.TryDelete(tempFileName);
                throw new PersistenceException(ContainerErrorCodes.ContainerSaveError, exception.Message, exception);
            }
            catch (PersistenceException)
            {
                throw;
            }
            catch (Exception exception)
            {
                Logger.Instance().Error("FileIO.ZipContainer.ZipFiles.Exception");
                throw new PersistenceException(ContainerErrorCodes.ContainerSaveError, exception.Message, exception);
            }
        }

        /// <summary>
        /// Moves the existing container to a backup name, moves the temporary archive into its
        /// place, then deletes the backup. If that fails, the backup is moved back before the
        /// method throws.
        /// </summary>
        private void SaveToOriginalPath(string tempPath)
        {
            Logger.Instance().Info("FileIO.ZipContainer.SaveToOriginalPath.Start");
            // If the temporary archive does not exist, nothing is swapped and the method returns
            // without error.
            if (!File.Exists(tempPath)) return;

            // Backup the original file.
            string backupPath = ZipContainerHelper.GetTempFileName(containerPath);

            if (File.Exists(containerPath))
            {
                Logger.Instance().Info("FileIO.ZipContainer.SaveToOriginalPath.MoveOriginalFileToBakFile.Start");
                // This move is outside the try, so a failure here reaches ZipFiles' catches
                // directly, with the temporary archive still present and the original untouched.
                File.Move(containerPath, backupPath);
                Logger.Instance().Info("FileIO.ZipContainer.SaveToOriginalPath.MoveOriginalFileToBakFile.End");
            }

            try
            {
                // The original has already been moved away when it existed, so this best-effort
                // delete finds nothing to delete in that case.
                ZipContainerHelper.TryDelete(containerPath);
                Logger.Instance().Info("FileIO.ZipContainer.SaveToOriginalPath.MovingTempFileToOriginalFile.Start");
                File.Move(tempPath, containerPath);
                Logger.Instance().Info("FileIO.ZipContainer.SaveToOriginalPath.MovingTempFileToOriginalFile.End");
                // The backup is removed only after the new archive is in place.
                ZipContainerHelper.TryDelete(backupPath);
                Logger.Instance().Info("FileIO.ZipContainer.SaveToOriginalPath.End");
            }
            catch (Exception exception)
            {
                Logger.Instance().Error("FileIO.ZipContainer.SaveToOriginalPath.Exception", exception);
                var ec = ContainerErrorCodes.ContainerSaveError;
                // Access failures keep AccessDenied; any other failure reports ContainerSaveError.
                if (exception is UnauthorizedAccessException)
                    ec = ContainerErrorCodes.AccessDenied;

                // Restore backup.
                if (File.Exists(backupPath))
                {
                    if (File.Exists(containerPath))
                        ZipContainerHelper.TryDelete(containerPath);

                    Logger.Instance().Info("FileIO.ZipContainer.SaveToOriginalPath.RestoringFromBackupFile.Start");
                    File.Move(backupPath, containerPath);
                    Logger.Instance().Info("FileIO.ZipContainer.SaveToOriginalPath.RestoringFromBackupFile.End");
                }

                throw new PersistenceException(ec, exception.Message, exception);
            }
        }
    }

    /// <summary>
    /// File helpers shared by the save path.
    /// </summary>
    public class ZipContainerHelper
    {
        /// <summary>
        /// Best-effort delete that logs any exception and swallows it, so cleanup never interrupts
        /// the caller's own error handling.
        /// </summary>
        public static void TryDelete(string fileName)
        {
            try
            {
                Logger.Instance().Info(string.Format("FileIO.ZipContainer.ZipFiles.TryDelete Attempting to delete {0}", fileName));

                File.Delete(fileName);
            }
            catch (Exception exception)
            {
                Logger.Instance().Info(string.Format("FileIO.ZipContainer.ZipFiles.TryDelete.Exception {0}", fileName));

                Logger.Instance().Error(exception);
            }
        }

        /// <summary>
        /// Returns a GUID name with a .taxbak extension in the directory of the given path; for
        /// example, C:\Returns\mine.tax gives C:\Returns\&lt;guid&gt;.taxbak.
        /// </summary>
        public static string GetTempFileName(string filePathForDirectory)
        {
            string tempFilename = string.Empty;

            try
            {
                // GetFullPath can throw for an empty or malformed path, and GetDirectoryName
                // returns null for a root such as C:\. Either case leaves the name empty.
                var dirName = Path.GetDirectoryName(Path.GetFullPath(filePathForDirectory));
                if (!string.IsNullOrEmpty(dirName))
                {
                    tempFilename = Path.Combine(dirName, Guid.NewGuid().ToString() + ".taxbak");
                }
            }
            catch (Exception exception)
            {
                Logger.Instance().Error(exception);
            }
            finally
            {
                // When no name was built, it falls back to Path.GetTempFileName, which creates an
                // empty file in the system temp folder and returns its path.
                if (string.IsNullOrEmpty(tempFilename))
                {
                    tempFilename = Path.GetTempFileName();
                }
            }

            return tempFilename;
        }
    }

}
