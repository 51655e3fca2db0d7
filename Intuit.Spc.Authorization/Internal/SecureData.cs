/*
 * Stores authorization values (client credentials, username, access and refresh tokens and their
 * validity times) as one encrypted file per item in isolated storage. Each property setter
 * serializes the value with BinaryFormatter, encrypts it with ProtectedData and writes it under a
 * folder named from the host, app token and identity slot. Each getter reverses those steps, and
 * setting null deletes the item's file. The constructor picks matching user or machine scopes for
 * both the encryption and the store, so a value saved with one scope is not found by an instance
 * built with the other. Reads accept only string and DateTime through StoredValueBinder.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

namespace Intuit.Spc.Authorization.Internal {
	//*********************************************
	//* Class: SecureData
	//*********************************************
	internal class SecureData {
		/// <summary>
		/// Chooses the protection scope and the store scope together. It then rejects an app token
		/// holding any character from Path.GetInvalidPathChars, because the token becomes part of
		/// the folder name. A storage scope other than User or Machine leaves both scope fields at
		/// their defaults.
		/// </summary>
		public SecureData(DataStorageScope dataStorageScope, string authorizationServerHost, string appToken,  int authorizedIdentitySlot) {
			if (dataStorageScope == DataStorageScope.User) {
				mDataProtectionScope    = DataProtectionScope.CurrentUser;
				mIsolatedStorageScope   = IsolatedStorageScope.User | IsolatedStorageScope.Assembly;
			}
			else if (dataStorageScope == DataStorageScope.Machine) {
				mDataProtectionScope    = DataProtectionScope.LocalMachine;
				mIsolatedStorageScope   = IsolatedStorageScope.Machine | IsolatedStorageScope.Assembly;
			}

			char[] invalidFilePathCharacterList = Path.GetInvalidPathChars();
			
			// Split yields one piece when none of the listed characters occur. A token with one
			// invalid character splits into two pieces, so a length above one catches any
			// occurrence.
			if (appToken.Split(invalidFilePathCharacterList).Length > 1) {
				throw new NotSupportedException(String.Concat("AppToken: '", appToken, "' contains 1 or more characters not allowed in file paths."));
			}

			mAuthorizationServerHost	= authorizationServerHost;
			AppToken			= appToken;
			mAuthorizedIdentitySlot		= authorizedIdentitySlot;
		}

		public string AppToken { get; private set; }

		/// <summary>
		/// Checks only that the item's file exists; it does not decrypt or read it.
		/// </summary>
		public bool HasClientId {
			get { return HasItem(ClientIdKeyName); } }

		public string ClientId {
			get { return LoadText(ClientIdKeyName); }
			// Assigning null removes the stored file, so a later read returns null and the
			// matching Has property returns false; every setter below follows the same rule.
			set { if (value == null) { Delete(ClientIdKeyName); } else { Save(ClientIdKeyName, value); } } }

		public bool HasClientSecret {
			get { return HasItem(ClientSecretKeyName); } }

		public string ClientSecret {
			get { return LoadText(ClientSecretKeyName); }
			set { if (value == null) { Delete(ClientSecretKeyName); } else { Save(ClientSecretKeyName, value); } } }

		public bool HasUsername {
			get { return HasItem(UsernameKeyName); } }

		public string Username {
			get { return LoadText(UsernameKeyName); }
			set { if (value == null) { Delete(UsernameKeyName); } else { Save(UsernameKeyName, value); } } }

		public bool HasAccessToken {
			get { return HasItem(AccessTokenKeyName); } }

		public string AccessToken {
			get { return LoadText(AccessTokenKeyName); }
			set { if (value == null) { Delete(AccessTokenKeyName); } else { Save(AccessTokenKeyName, value); } } }

		public DateTime? AccessTokenValidStartDateTime {
			get { return LoadDateTime(AccessTokenValidStartDateTimeKeyName); }
			// A non-null DateTime? is boxed as a plain DateTime, which is the type
			// StoredValueBinder accepts when the value is read back.
			set { if (value == null) { Delete(AccessTokenValidStartDateTimeKeyName); } else { Save(AccessTokenValidStartDateTimeKeyName, value); } } }

		public DateTime? AccessTokenValidEndDateTime {
			get { return LoadDateTime(AccessTokenValidEndDateTimeKeyName); }
			set { if (value == null) { Delete(AccessTokenValidEndDateTimeKeyName); } else { Save(AccessTokenValidEndDateTimeKeyName, value); } } }

		public bool HasRefreshToken {
			get { return HasItem(RefreshTokenKeyName); } }

		public string RefreshToken {
			get { return LoadText(RefreshTokenKeyName); }
			set { if (value == null) { Delete(RefreshTokenKeyName); } else { Save(RefreshTokenKeyName, value); } } }

		public DateTime? RefreshTokenValidStartDateTime {
			get { return LoadDateTime(RefreshTokenValidStartDateTimeKeyName); }
			set { if (value == null) { Delete(RefreshTokenValidStartDateTimeKeyName); } else { Save(RefreshTokenValidStartDateTimeKeyName, value); } } }

		public DateTime? RefreshTokenValidEndDateTime {
			get { return LoadDateTime(RefreshTokenValidEndDateTimeKeyName); }
			set { if(value == null) { Delete(RefreshTokenValidEndDateTimeKeyName); } else { Save(RefreshTokenValidEndDateTimeKeyName, value); } } }

		private IsolatedStorageFile GetIsolatedStorageFile() {
			return IsolatedStorageFile.GetStore(mIsolatedStorageScope, null, null);
		}

		/// <summary>
		/// Joins host, app token and slot with hyphens. For example, host 'srv', token 'abc' and
		/// slot 2 give 'srv-abc-2', so each combination keeps its own items.
		/// </summary>
		private string GetDataFolderName() {
			return mAuthorizationServerHost + "-" + AppToken + "-" + mAuthorizedIdentitySlot; }

		private string CreateFilePathFromItemName(string name) {
			// Item files sit directly inside the data folder, for example 'srv-abc-2/cid'.
			return GetDataFolderName() + "/" + name; }

		/// <summary>
		/// Serializes the value, encrypts it with no extra entropy, and writes the whole result to
		/// the item's file. FileMode.Create replaces earlier content, so a shorter value leaves no
		/// trailing bytes from an older one.
		/// </summary>
		private void Save(string itemName, object value) {
			string filePath = CreateFilePathFromItemName(itemName);

			// Create a memory stream
			using(MemoryStream memoryStream = new MemoryStream()) {
				// Write the value to the memory stream.
				BinaryFormatter formatter = new BinaryFormatter();
				formatter.Serialize(memoryStream, value);

				// Protect the memory stream.
				byte[] encryptedValue = ProtectedData.Protect(memoryStream.ToArray(), null, mDataProtectionScope);
			
				// Get the isolated storage.
				using(IsolatedStorageFile isolatedStorageFile = GetIsolatedStorageFile()) {
					// Create the data folder if it does not exist yet.
					if (!isolatedStorageFile.DirectoryExists(GetDataFolderName())) { isolatedStorageFile.CreateDirectory(GetDataFolderName()); }

					// The folder is created first because a file stream cannot be opened inside a
					// missing isolated storage directory.
					using(IsolatedStorageFileStream isolatedStorageFileStream = new IsolatedStorageFileStream(filePath, FileMode.Create, isolatedStorageFile)) {
						isolatedStorageFileStream.Write(encryptedValue, 0, encryptedValue.Length); } } } }

		/// <summary>
		/// Returns null when the item file is absent. Otherwise it reads the whole file, decrypts
		/// it with the same scope and null entropy that Save used, and deserializes the result.
		/// </summary>
		private object Load(string itemName) {
			string filePath = CreateFilePathFromItemName(itemName);

			// Get the isolated storage.
			using(IsolatedStorageFile isolatedStorageFile = GetIsolatedStorageFile()) {
				if (!isolatedStorageFile.FileExists(filePath)) {
					return null; }

				using(IsolatedStorageFileStream isolatedStorageFileStream = new IsolatedStorageFileStream(filePath, FileMode.Open, isolatedStorageFile)) {
					// Read the item stored in the isolated storage file.
					byte[] encryptedValue = new byte[isolatedStorageFileStream.Length];
					isolatedStorageFileStream.Read(encryptedValue, 0, encryptedValue.Length);

					// Unprotect the value from the item stored in the isolated storage.
					using(MemoryStream memoryStream = new MemoryStream(ProtectedData.Unprotect(encryptedValue, null, mDataProtectionScope))) {
						// Return the value cast to an object.
						BinaryFormatter formatter = new BinaryFormatter();
						// The binder limits deserialization to string and DateTime, and any other
						// type name in the data throws SerializationException.
						formatter.Binder = new StoredValueBinder();
						return formatter.Deserialize(memoryStream); } } } }

		private string LoadText(string itemName) {
			// A missing item yields null, and casting null to string keeps it null; an item
			// holding a DateTime would fail this cast.
			return((string)Load(itemName));
		}

		private DateTime? LoadDateTime(string itemName) {
			object value = Load(itemName);

			if (value == null) {
				return null; }

			// Unboxes the stored DateTime into the nullable result.
			return((DateTime)value);
		}

		private bool HasItem(string itemName) {
			string filePath = CreateFilePathFromItemName(itemName);

			// Get the isolated storage.
			using(IsolatedStorageFile isolatedStorageFile = GetIsolatedStorageFile()) {
				return isolatedStorageFile.FileExists(filePath); } }

		/// <summary>
		/// Deleting an item that is not stored does nothing.
		/// </summary>
		private void Delete(string itemName) {
			string filePath = CreateFilePathFromItemName(itemName);

			// Get the isolated storage.
			using(IsolatedStorageFile isolatedStorageFile = GetIsolatedStorageFile()) {
				// Remove the existing file if it exists because we are removing the value.
				if (!isolatedStorageFile.FileExists(filePath)) {
					return; }

				isolatedStorageFile.DeleteFile(filePath); } }

		/// <summary>
		/// Removes the whole data folder for this host, token and slot. Items saved for other
		/// combinations in the same store are left in place.
		/// </summary>
		internal void DeleteAll() {
			using(IsolatedStorageFile isolatedStorageFile = GetIsolatedStorageFile()) {
				RecursivelyDeleteIsolatedStorageDirectory(isolatedStorageFile, GetDataFolderName()); } }

		/// <summary>
		/// Returns at once if the folder is missing. Otherwise it deletes the files, then recurses
		/// into subfolders, and removes the folder last because isolated storage deletes only empty
		/// directories.
		/// </summary>
		private void RecursivelyDeleteIsolatedStorageDirectory(IsolatedStorageFile isolatedStorageContainer, string directoryPath) {
			if (!isolatedStorageContainer.DirectoryExists(directoryPath)) {
				return; }

			string[] fileNames = isolatedStorageContainer.GetFileNames(directoryPath + "/*");

			foreach(string fileName in fileNames) {
				isolatedStorageContainer.DeleteFile(directoryPath + "/" + fileName); }

			string[] directoryNames = isolatedStorageContainer.GetDirectoryNames(directoryPath + "/*");

			foreach(string directoryName in directoryNames) {
				RecursivelyDeleteIsolatedStorageDirectory(isolatedStorageContainer, directoryPath + "/" + directoryName); }

			if (isolatedStorageContainer.DirectoryExists(directoryPath)) {
				isolatedStorageContainer.DeleteDirectory(directoryPath); } }

		//*********************************************
		//* Class: StoredValueBinder
		//*********************************************
		private sealed class StoredValueBinder : SerializationBinder {
			/// <summary>
			/// Compares only the type name, so the assembly name in the data does not affect the
			/// result.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName) {
				if (typeName == typeof(string).FullName) {
					return typeof(string); }

				if (typeName == typeof(DateTime).FullName) {
					return typeof(DateTime); }

				throw new SerializationException("Unexpected type in stored data: " + typeName); } }

		// do not localize
		private							DataProtectionScope	mDataProtectionScope;
		/// <summary>
		/// Set in the constructor together with the protection scope, and used each time the store
		/// is opened.
		/// </summary>
		private							IsolatedStorageScope	mIsolatedStorageScope;
		private							string			mAuthorizationServerHost;
		private							int			mAuthorizedIdentitySlot;

		/// <summary>
		/// Each key is the file name of one item inside the data folder; changing a key makes
		/// values saved under the old name unreachable.
		/// </summary>
		private const string ClientIdKeyName			= "cid";
		private const string ClientSecretKeyName		= "cs";
		private const string UsernameKeyName			= "un";
		private const string AccessTokenKeyName			= "at";
		private const string AccessTokenValidStartDateTimeKeyName   = "atsd";
		private const string AccessTokenValidEndDateTimeKeyName	    = "ated";
		private const string RefreshTokenKeyName		= "rt";
		private const string RefreshTokenValidStartDateTimeKeyName  = "rtsd";
		private const string RefreshTokenValidEndDateTimeKeyName    = "rted"; } }
