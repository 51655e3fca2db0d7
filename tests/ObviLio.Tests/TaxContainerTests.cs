/*
 * Tests write documents into a zip-based tax container and read them back. Writing goes
 * open-to-put, PutDocument and SaveContainer, and reading goes through
 * OpenContainerAndPrepareManifest and GetDocument. The tests check that the zip holds a manifest
 * plus one entry per document named by its EntityId, and that none of the stored bytes show the
 * plain text. Failures come as PersistenceException with an error code for a missing file, a bad
 * manifest or a failed save. Each test gets its own temp directory, which Dispose removes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Intuit.Dalvevik.Wte.TaxContainer;
using Ionic.Zip;
using Xunit;

namespace ObviLio.Tests
{
    /// <summary>
    /// One test changes the working directory, so this class runs alone.
    /// </summary>
    [CollectionDefinition("TaxContainer", DisableParallelization = true)]
    public class TaxContainerCollection
    {
    }

    /// <summary>
    /// Joins the "TaxContainer" collection defined above, so these tests never run alongside other
    /// tests.
    /// </summary>
    [Collection("TaxContainer")]
    public class TaxContainerTests : IDisposable
    {
        /// <summary>
        /// The document text; after saving, no stored entry may contain the word "taxml" or
        /// "experience".
        /// </summary>
        private const string PlainText = "<taxml><form1040 wages=\"52000\"/></taxml>";
        private readonly string dir;

        public TaxContainerTests()
        {
            // A GUID keeps each test's directory apart, since xUnit builds a new instance for
            // every test.
            dir = Path.Combine(Path.GetTempPath(), "taxcontainer-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The text is stored as UTF-8 bytes, and every read in these tests decodes it the same
        /// way.
        /// </summary>
        private static DocumentContext Doc(EntityType type, string text)
        {
            return new DocumentContext { DocumentType = type, DocumentContent = Encoding.UTF8.GetBytes(text) };
        }

        /// <summary>
        /// Opens a new container for each read and disposes it, so no state carries over from the
        /// container that wrote the file.
        /// </summary>
        private static string ReadText(string path, EntityType type)
        {
            using (var container = new ZipContainer())
            {
                container.OpenContainerAndPrepareManifest(path);
                return Encoding.UTF8.GetString(container.GetDocument(type).DocumentContent);
            }
        }

        /// <summary>
        /// The order is fixed: open for putting, put, then save, all within one container that is
        /// disposed afterwards.
        /// </summary>
        private static void Save(string path, DocumentContext document)
        {
            using (var container = new ZipContainer())
            {
                container.OpenContainerToPutDocuments(path);
                container.PutDocument(document);
                container.SaveContainer();
            }
        }

        [Fact]
        public void SavedDocumentsAndManifestComeBackAndAreEncryptedOnDisk()
        {
            string path = Path.Combine(dir, "return.tax");
            var taxml = Doc(EntityType.TAXML, PlainText);
            var experience = Doc(EntityType.FUEGO_DASUE, "<experience/>");
            using (var container = new ZipContainer())
            {
                container.OpenContainerToPutDocuments(path);
                // The user name is set between opening and saving, and it is read back from the
                // file after reopening.
                container.IAMUserNameForPasswordProtectedContainer = "user@example.com";
                container.PutDocument(taxml);
                container.PutDocument(experience);
                container.CreateRelationship(RelationshipType.EXPERIENCE, taxml, experience);
                container.SaveContainer();
            }
            // The caller's document still holds its plain bytes after SaveContainer.
            Assert.Equal(PlainText, Encoding.UTF8.GetString(taxml.DocumentContent));

            using (var container = new ZipContainer())
            {
                container.OpenContainerAndPrepareManifest(path);
                // Doc never sets EntityId; the container keys both DocumentsList and the zip entry
                // names by it.
                Assert.Equal(EntityType.TAXML, container.DocumentsList[taxml.EntityId].EntityType);
                Assert.Equal(EntityType.FUEGO_DASUE, container.DocumentsList[experience.EntityId].EntityType);
                Assert.Equal("user@example.com", container.IAMUserNameForPasswordProtectedContainer);
                Assert.Equal(PlainText, Encoding.UTF8.GetString(container.GetDocument(EntityType.TAXML).DocumentContent));
                Assert.Equal("<experience/>", Encoding.UTF8.GetString(container.GetDocument(EntityType.FUEGO_DASUE).DocumentContent));
                // Asking for a type that was never put fails with DocumentNotFound rather than
                // returning null.
                Assert.Equal(ContainerErrorCodes.DocumentNotFound,
                    Assert.Throws<PersistenceException>(() => container.GetDocument(EntityType.PO)).ContainerExceptionErrorCode);
            }

            using (var zip = ZipFile.Read(path))
            {
                // Both lists are sorted because only the set of names is checked, not their order
                // in the zip: exactly manifest.xml plus one entry for each EntityId.
                Assert.Equal(new[] { "manifest.xml", experience.EntityId, taxml.EntityId }.OrderBy(n => n),
                    zip.Entries.Select(e => e.FileName).OrderBy(n => n));
                // The check covers every entry, the manifest included, so the manifest's contents
                // are not stored as plain text either.
                foreach (ZipEntry entry in zip.Entries)
                {
                    using (var stream = new MemoryStream())
                    {
                        entry.Extract(stream);
                        string stored = Encoding.UTF8.GetString(stream.ToArray());
                        Assert.DoesNotContain("taxml", stored);
                        Assert.DoesNotContain("experience", stored);
                    }
                }
            }
        }

        [Fact]
        public void OpeningAMissingContainerFails()
        {
            using (var container = new ZipContainer())
            {
                // A file that does not exist gives ContainerLoadError, and the
                // FileNotFoundException is kept as the inner exception.
                var error = Assert.Throws<PersistenceException>(
                    () => container.OpenContainerAndPrepareManifest(Path.Combine(dir, "missing.tax")));
                Assert.Equal(ContainerErrorCodes.ContainerLoadError, error.ContainerExceptionErrorCode);
                Assert.IsType<FileNotFoundException>(error.InnerException);
            }
        }

        [Fact]
        public void ABadManifestGivesADecryptionError()
        {
            string path = Path.Combine(dir, "bad.tax");
            using (var zip = new ZipFile())
            {
                // A plain zip whose manifest entry is ordinary text, not what the container
                // writes, gives DecryptionError rather than a load error.
                zip.AddEntry("manifest.xml", Encoding.UTF8.GetBytes("not a manifest"));
                zip.Save(path);
            }

            using (var container = new ZipContainer())
            {
                var error = Assert.Throws<PersistenceException>(() => container.OpenContainerAndPrepareManifest(path));
                Assert.Equal(ContainerErrorCodes.DecryptionError, error.ContainerExceptionErrorCode);
            }
        }

        [Fact]
        public void ASaveRetriedAfterAFailureStoresThePlainDocument()
        {
            // The "later" subdirectory does not exist yet, so the first save has nowhere to write.
            string path = Path.Combine(dir, "later", "return.tax");
            using (var container = new ZipContainer())
            {
                container.OpenContainerToPutDocuments(path);
                container.PutDocument(Doc(EntityType.TAXML, PlainText));
                // The failed save raises ContainerSaveError but keeps the documents already put,
                // so the same container can save again once the directory exists.
                var error = Assert.Throws<PersistenceException>(() => container.SaveContainer());
                Assert.Equal(ContainerErrorCodes.ContainerSaveError, error.ContainerExceptionErrorCode);

                Directory.CreateDirectory(Path.GetDirectoryName(path));
                container.SaveContainer();
            }

            // The retried save wrote the document, and its text reads back unchanged.
            Assert.Equal(PlainText, ReadText(path, EntityType.TAXML));
        }

        [Fact]
        public void OpeningAnotherContainerReadsThatContainer()
        {
            string first = Path.Combine(dir, "first.tax"), second = Path.Combine(dir, "second.tax");
            Save(first, Doc(EntityType.TAXML, "first"));
            Save(second, Doc(EntityType.TAXML, "second"));
            using (var container = new ZipContainer())
            {
                container.OpenContainerAndPrepareManifest(first);
                Assert.Equal("first", Encoding.UTF8.GetString(container.GetDocument(EntityType.TAXML).DocumentContent));

                // Reopening the same instance on another file replaces the manifest it read, so
                // the second read returns the second file's document.
                container.OpenContainerAndPrepareManifest(second);
                Assert.Equal("second", Encoding.UTF8.GetString(container.GetDocument(EntityType.TAXML).DocumentContent));
            }
        }

        [Fact]
        public void AContainerReadEarlierIsSavedOverByItsBareName()
        {
            string previousDirectory = Environment.CurrentDirectory;
            // The current directory is process-wide, which is why the collection turns off
            // parallel runs, and the finally block always restores it.
            Environment.CurrentDirectory = dir;
            try
            {
                Save("return.tax", Doc(EntityType.TAXML, "first"));
                using (var container = new ZipContainer())
                {
                    container.OpenContainerAndPrepareManifest("return.tax");
                    Assert.Equal("first", Encoding.UTF8.GetString(container.GetDocument(EntityType.TAXML).DocumentContent));

                    // After reading the file by its bare name, the same instance opens that name
                    // for putting, and the save writes over the file.
                    container.OpenContainerToPutDocuments("return.tax");
                    container.PutDocument(Doc(EntityType.TAXML, "second"));
                    container.SaveContainer();
                }

                Assert.Equal("second", ReadText("return.tax", EntityType.TAXML));
                // Only return.tax remains in the directory, so the save leaves no second copy or
                // side file beside it.
                Assert.Equal(new[] { "return.tax" }, Directory.GetFiles(dir).Select(Path.GetFileName));
            }
            finally
            {
                Environment.CurrentDirectory = previousDirectory;
            }
        }
    }
}
