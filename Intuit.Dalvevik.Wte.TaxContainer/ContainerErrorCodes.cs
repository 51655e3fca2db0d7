/*
 * Error codes carried by PersistenceException when a tax container cannot be opened, read,
 * decrypted, encrypted or saved; each member has a fixed number from 1000 to 1010.
 */
namespace Intuit.Dalvevik.Wte.TaxContainer
{
    public enum ContainerErrorCodes
    {
        ContainerNotOpen = 1000,

        FilePathEmpty = 1001,

        AccessDenied = 1002,

        DocumentNotFound = 1003,

        CorruptContainer = 1004,

        EncryptionError = 1005,

        DecryptionError = 1006,

        ContainerSaveError = 1007,

        ContainerLoadError = 1008,

        ContailerLoadErrorDuringTaxMLLoad = 1009,

        ContailerSaveErrorDuringTaxMLSave = 1010,
    }
}
