/*
 * Passes calls from native code to managed event handlers and carries the handlers' answers back.
 * Some Fire methods take raw pointers and convert null-terminated ANSI text into a new args
 * object. Others take an args object the caller has already built. Each then calls the matching
 * protected raise method and reads the handlers' answers from the same object, either as new
 * HGlobal strings or as writes through the caller's pointers. Every event has one delegate backing
 * field, changed only by synchronized add and remove accessors and read once per raise. Handlers
 * only see events fired on the instance they subscribed to, and Instance hands out one shared
 * instance that both sides can reach.
 */
using System;

namespace QuickenInteropNS
{
    /// <summary>
    /// The only per-instance state is the set of delegate fields. Fire methods keep nothing between
    /// calls, and each args object lives only for the call that created it.
    /// </summary>
    public class CQMainManager
    {
        /// <summary>
        /// Starts null and is set by the first call to Instance. Nothing shown here ever clears it,
        /// so the same object is returned from then on.
        /// </summary>
        private static CQMainManager myInstance;
        /// <summary>
        /// Each backing field holds the combined invocation list for one event and is null while
        /// that event has no subscribers. Only the event's add and remove accessors write it, and
        /// only its raise method reads it.
        /// </summary>
        private EventHandler<EventArgs> instrumentationUpload;

        private EventHandler<Intuit.Dalvevik.Quicken.Interface.App.InstrumentationEventArgs> instrumentationEvent;

        private EventHandler<Intuit.Dalvevik.Quicken.Interface.App.FileEventArgs> fileUpdate;

        private EventHandler<Intuit.Dalvevik.Quicken.Interface.App.TitleEventArgs> titleChange;

        private EventHandler<Intuit.Dalvevik.Quicken.Interface.App.SymbolLookupResultArgs> symbolLookUpRequest;

        private EventHandler<Intuit.Dalvevik.Quicken.Interface.App.SymbolLookupResultArgs> symbolLookUpSelection;

        private EventHandler<Intuit.Dalvevik.Quicken.Interface.App.SignupEventArgs> startRegistration;

        private EventHandler<Intuit.Dalvevik.Quicken.Interface.App.RequestAuthHeadersEventArgs> requestAuthHeaders;

        /// <summary>
        /// Same delegate type as requestAuthHeaders but a separate list, so a handler attached to
        /// one of these two events is never called for the other.
        /// </summary>
        private EventHandler<Intuit.Dalvevik.Quicken.Interface.App.RequestAuthHeadersEventArgs> authSignInDialog;

        private EventHandler<Intuit.Dalvevik.Quicken.Interface.App.GetUserInfoEventArgs> getUserInfo;

        private EventHandler<EventArgs> resetUserAuthToken;

        private EventHandler<Intuit.Dalvevik.Quicken.Interface.App.UpdateUserInfoEventArgs> signIn;

        private EventHandler<Intuit.Dalvevik.Quicken.Interface.App.UpdateUserInfoEventArgs> validateIntuitID;

        private EventHandler<Intuit.Dalvevik.Quicken.Interface.App.RegistrationIntroEventArgs> registrationProcessIntro;

        private EventHandler<EventArgs> closeManagedWindows;

        private EventHandler<Intuit.Dalvevik.Quicken.Interface.App.UserAttributeEventArgs> updateUserAttribute;

        private EventHandler<Intuit.Dalvevik.Quicken.Interface.App.UserAttributeEventArgs> getUserAttribute;

        private EventHandler<EventArgs> endUpdateSession;

        private EventHandler<Intuit.Dalvevik.Quicken.Interface.App.ValidateFieldEventArgs> validateField;

        private EventHandler<EventArgs> signOut;

        private EventHandler<Intuit.Dalvevik.Quicken.Interface.App.AutoPatchFileDownloaderArgs> autoPatchFileDownloaderRequest;

        private EventHandler<Intuit.Dalvevik.Quicken.Interface.App.ContactsMessageArgs> contactMessageRequest;

        private EventHandler<Intuit.Dalvevik.Quicken.Interface.App.TT_InitializeEventArgs> turboTaxImportInitializeRequest;

        private EventHandler<Intuit.Dalvevik.Quicken.Interface.App.TT_GetTaxPayerNamesEventArgs> turboTaxGetTaxPayerNamesRequest;

        private EventHandler<Intuit.Dalvevik.Quicken.Interface.App.TT_DoImportEventArgs> turboTaxImportDataRequest;

        private EventHandler<Intuit.Dalvevik.Quicken.Interface.App.TaxOptimizerSSOEventArgs> singleSignOnForTaxOptimizerRequest;


        /// <summary>
        /// Does no work. Every delegate field starts null, so firing on a new instance runs no
        /// handlers and leaves every args object at the defaults its own constructor set.
        /// </summary>
        public CQMainManager()
        {
        }
        /// <summary>
        /// The instance is created on first use and returned on every later call. The constructor
        /// is public, so a separately created instance has its own, independent handler lists.
        /// </summary>
        public static CQMainManager Instance()
        {
            if (null == myInstance)
            {
                myInstance = new CQMainManager();
            }
            return myInstance;
        }
        /// <summary>
        /// Handlers run synchronously on the caller's thread. Any exception they throw propagates
        /// back across the native boundary, because none of the Fire methods catch.
        /// </summary>
        public void FireInstrumentationUploadEvent()
        {
            // A new EventArgs is made for each call. The event carries no data, so handlers learn
            // only that the call happened.
            EventArgs args = new EventArgs();
            raise_InstrumentationUpload(this, args);
        }
        /// <summary>
        /// evGroup is cast straight to enumEventGroup without a range check. Values outside the
        /// enum reach handlers as they are.
        /// </summary>
        unsafe public void FireInstrumentationEvent(int evGroup, byte* eventData)
        {
            // The args are fully filled in before any handler runs, so every subscriber in the
            // list sees the same group and text.
            Intuit.Dalvevik.Quicken.Interface.App.InstrumentationEventArgs args;
            args = new Intuit.Dalvevik.Quicken.Interface.App.InstrumentationEventArgs();
            args.EventGroup = ((Intuit.Dalvevik.Quicken.Interface.App.enumEventGroup)(evGroup));
            // The native text is read as a null-terminated string in the system ANSI code page.
            args.EventData = new string((sbyte*)eventData);
            // Nothing goes back to the native side. Whatever handlers change on these args is
            // dropped when this method returns.
            raise_InstrumentationEvent(this, args);
        }
        /// <summary>
        /// The path is converted from ANSI and handed on. Nothing about the file is checked here.
        /// </summary>
        unsafe public void FireUpdateCCErrorFile(byte* filePath)
        {
            Intuit.Dalvevik.Quicken.Interface.App.FileEventArgs args;
            args = new Intuit.Dalvevik.Quicken.Interface.App.FileEventArgs();
            // The ANSI text is copied into a managed string here, so the native buffer only has to
            // stay valid until this line finishes, not while handlers use the path.
            args.Filepath = new string((sbyte*)filePath);
            raise_FileUpdate(this, args);
        }
        /// <summary>
        /// The title is converted from ANSI. Handlers receive it exactly as the native side wrote
        /// it.
        /// </summary>
        unsafe public void FireApplicationTitleChanged(byte* title)
        {
            Intuit.Dalvevik.Quicken.Interface.App.TitleEventArgs args;
            args = new Intuit.Dalvevik.Quicken.Interface.App.TitleEventArgs();
            args.Title = new string((sbyte*)title);
            // Returns nothing. Handlers can read the title but have no way to send a different one
            // back to the native caller.
            raise_TitleChange(this, args);
        }
        /// <summary>
        /// Returns a new ANSI copy of the handler's Result in HGlobal memory. The native caller
        /// owns it and must release it with the matching HGlobal free. A null Result, including
        /// when no handler is attached, comes back as a null pointer.
        /// </summary>
        unsafe public byte* FireSymbolLookUpRequest(byte* pSecurityName)
        {
            Intuit.Dalvevik.Quicken.Interface.App.SymbolLookupResultArgs args;
            args = new Intuit.Dalvevik.Quicken.Interface.App.SymbolLookupResultArgs();
            // The security name is the only input. Handlers answer by setting Result on this same
            // args object.
            args.SecurityName = new string((sbyte*)pSecurityName);
            raise_SymbolLookUpRequest(this, args);
            // The conversion happens after every handler has run, so the last handler to set
            // Result wins.
            return ((byte*)(System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(args.Result).ToPointer()));
        }
        /// <summary>
        /// Same contract as FireSymbolLookUpRequest: the caller owns and frees the returned HGlobal
        /// string, and a null Result returns null.
        /// </summary>
        unsafe public byte* FireSymbolLookUpSelection(byte* pSecurityName)
        {
            Intuit.Dalvevik.Quicken.Interface.App.SymbolLookupResultArgs args;
            args = new Intuit.Dalvevik.Quicken.Interface.App.SymbolLookupResultArgs();
            // Converts the input the same way as the request variant but raises
            // SymbolLookUpSelection, whose handler list is separate even though the args type is
            // shared.
            args.SecurityName = new string((sbyte*)pSecurityName);
            raise_SymbolLookUpSelection(this, args);
            // A non-null Result becomes a new HGlobal block on every call. For example, two calls
            // whose handlers return the same text give two different pointers, and each must be
            // freed on its own.
            return ((byte*)(System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(args.Result).ToPointer()));
        }
        /// <summary>
        /// Both strings are converted before the event is raised. Handlers get managed copies and
        /// never see the native pointers.
        /// </summary>
        unsafe public void FireAutoPatchFileDownloaderRequest(byte* fileUrl, byte* fileStorePath)
        {
            Intuit.Dalvevik.Quicken.Interface.App.AutoPatchFileDownloaderArgs args;
            args = new Intuit.Dalvevik.Quicken.Interface.App.AutoPatchFileDownloaderArgs();
            // The URL and the store path are converted in this order. Each conversion reads up to
            // the first zero byte, so both pointers must reference terminated text.
            args.FileURL = new string((sbyte*)fileUrl);
            args.FileStorePath = new string((sbyte*)fileStorePath);
            // Returns nothing, so any outcome a handler records on these args stays on the managed
            // side.
            raise_AutoPatchFileDownloaderRequest(this, args);
        }
        /// <summary>
        /// The returned HGlobal string belongs to the native caller. If no handler sets
        /// ContactMessage, a null pointer is returned.
        /// </summary>
        unsafe public byte* FireGetContactMessageRequest()
        {
            // There is no native input. The args start at their defaults, and only the handlers
            // supply ContactMessage.
            Intuit.Dalvevik.Quicken.Interface.App.ContactsMessageArgs args = new Intuit.Dalvevik.Quicken.Interface.App.ContactsMessageArgs();
            raise_ContactMessageRequest(this, args);
            // The conversion uses the system ANSI code page, so characters in ContactMessage that
            // the code page cannot represent are not returned as written.
            return ((byte*)(System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(args.ContactMessage).ToPointer()));
        }

        /// <summary>
        /// Both inputs must be null-terminated ANSI strings. The handler's Result is passed back
        /// unchanged. With no handler attached, it is whatever the event args hold by default.
        /// </summary>
        unsafe public uint FireTurboTaxImportInitialize(byte* fileName, byte* ttaxexptDatFile)
        {
            Intuit.Dalvevik.Quicken.Interface.App.TT_InitializeEventArgs eventArgs;
            eventArgs = new Intuit.Dalvevik.Quicken.Interface.App.TT_InitializeEventArgs();
            // The two paths are set before the event is raised so that handlers can read both.
            // Neither is checked for existence or format here.
            eventArgs.FileName = new string((sbyte*)fileName);
            eventArgs.FileTTaxExpDat = new string((sbyte*)ttaxexptDatFile);
            raise_TurboTaxImportInitializeRequest(this, eventArgs);
            return (eventArgs.Result);
        }
        /// <summary>
        /// The five pointers are outputs owned by the native caller. Nothing is written through any
        /// of them unless the handler reports a result of 0.
        /// </summary>
        unsafe public uint FireTurboTaxGetTaxPayerNames(byte* pTaxPayerName, ushort* wTaxPayerBufferSize, byte* pSpouseName, ushort* wSpouseBufferSize, ushort* wTaxYear)
        {
            // No native input goes into these args. Handlers fill every field, and the output
            // pointers are touched only after the raise returns.
            Intuit.Dalvevik.Quicken.Interface.App.TT_GetTaxPayerNamesEventArgs eventArgs = new Intuit.Dalvevik.Quicken.Interface.App.TT_GetTaxPayerNamesEventArgs();
            raise_TurboTaxGetTaxPayerNamesRequest(this, eventArgs);
            byte* tempSpouseName;
            byte* tempTaxPayerName;
            // The result is copied into a local before any pointer is written. That same value
            // decides the branch below and is the method's return value.
            uint result = eventArgs.Result;
            // On a non-zero result, the sizes, the year and both name buffers all keep whatever
            // the caller put in them.
            if ((result == 0))
            {
                // Pack into out parameters
                *wTaxPayerBufferSize = eventArgs.TaxPayerBufferSize;
                *wSpouseBufferSize = eventArgs.SpouseBufferSize;
                *wTaxYear = eventArgs.TaxYear;
                // A reported size of 0 skips the copy, so the name buffer keeps its previous
                // contents. The size used as the copy limit comes from the handler, not from a
                // capacity the caller passed in, so the handler has to report no more than the
                // real buffer length.
                if ((*wTaxPayerBufferSize > 0))
                {
                    // The ANSI copy is only temporary. It is freed right after the copy into the
                    // caller's buffer, so no unmanaged memory outlives this call.
                    System.IntPtr ip = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(eventArgs.TaxPayerName);
                    tempTaxPayerName = ((byte*)(ip.ToPointer()));
                    // A null TaxPayerName gives a null HGlobal pointer, and then nothing is
                    // copied.
                    if ((tempTaxPayerName != null))
                    {
                        // Worked case: the handler reports 32 and sets a five-character name. The
                        // size out-parameter becomes 32, not 6, and pTaxPayerName, 32 and the
                        // converted name are passed to NativeBuffers.strcpy_s.
                        NativeBuffers.strcpy_s(pTaxPayerName, *wTaxPayerBufferSize, tempTaxPayerName);
                    }
                    // Runs on both branches. When the conversion returned IntPtr.Zero because the
                    // name was null, FreeHGlobal does nothing.
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(ip);
                }
                // Checked independently of the taxpayer branch, so a taxpayer size of 0 does not
                // stop the spouse name from being copied.
                if ((*wSpouseBufferSize > 0))
                {
                    // Same rules as the taxpayer name: the copy is limited by the handler's size,
                    // and the temporary copy is freed after use.
                    System.IntPtr ip = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(eventArgs.SpouseName);
                    tempSpouseName = ((byte*)(ip.ToPointer()));
                    if ((tempSpouseName != null))
                    {
                        NativeBuffers.strcpy_s(pSpouseName, *wSpouseBufferSize, tempSpouseName);
                    }
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(ip);
                }
            }
            // Returned even when it is non-zero. The native caller must check it before relying on
            // any of the five outputs, because on that path none of them were written.
            return (result);
        }
        /// <summary>
        /// The bool is marshalled as a single byte, so the native side sees 1 or 0 rather than a
        /// 4-byte BOOL.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool FireTurboTaxImportData(uint hFile)
        {
            Intuit.Dalvevik.Quicken.Interface.App.TT_DoImportEventArgs eventArgs;
            // The args start at their defaults, and only the handle is set before the event is
            // raised.
            eventArgs = new Intuit.Dalvevik.Quicken.Interface.App.TT_DoImportEventArgs();
            // The 32-bit handle is zero-extended into the 64-bit field. For example, 0xFFFFFFFF
            // becomes 0x00000000FFFFFFFF and is never sign-extended.
            eventArgs.QDBHandle = ((System.UInt64)(hFile));
            raise_TurboTaxImportDataRequest(this, eventArgs);
            // Only an explicit true from the handler reports success. With no handler, the result
            // stays false.
            return eventArgs.Result;
        }
        public void FireResetUserAuthToken()
        {
            // Carries no data. Whatever the reset involves is done entirely by the subscribers.
            EventArgs args = new EventArgs();
            raise_ResetUserAuthToken(this, args);
        }
        public void FireCloseAllManagedWindows()
        {
            // Handlers run synchronously, so every subscriber has already run by the time this
            // returns to the native caller.
            EventArgs args = new EventArgs();
            raise_CloseManagedWindows(this, args);
        }
        /// <summary>
        /// The native block at pUserData is read and written in place. Byte offset 5 must hold a
        /// pointer-sized address, and the first byte receives the status. Any change to that native
        /// layout has to be matched here.
        /// </summary>
        unsafe public void FireValidateIntuitIDEvent(void * pUserData)
        {
            Intuit.Dalvevik.Quicken.Interface.App.UpdateUserInfoEventArgs args;
            UpdateUserInfoDetails* userDetails;
            // A null block is ignored: no handler runs and nothing is written back.
            if ((pUserData != null))
            {
                System.IntPtr userInfoAddress;
                // Must get the userid
                userInfoAddress = *((System.IntPtr*)((byte*)pUserData + 5));
                // A zero address also ends the call without raising the event or touching the
                // status byte.
                if ((userInfoAddress != System.IntPtr.Zero))
                {
                    // The user details are taken to start 8 bytes past the address read above.
                    // The address is read at the process's pointer width, so it is whole in a
                    // 64-bit process as well.
                    userDetails = ((UpdateUserInfoDetails*)((byte*)userInfoAddress + 8));
                    // NativeBuffers.IsEmpty decides whether the details hold anything. When it
                    // returns true, the handlers are skipped and the status byte keeps its old
                    // value.
                    if ((!NativeBuffers.IsEmpty(userDetails)))
                    {
                        // The args are created only on this path, so handlers are never raised
                        // with a username that was not read.
                        args = new Intuit.Dalvevik.Quicken.Interface.App.UpdateUserInfoEventArgs();
                        // Whatever GetUsername points to is read as null-terminated ANSI text and
                        // copied into CurrentUsername before the handlers run.
                        args.CurrentUsername = new string((sbyte*)NativeBuffers.GetUsername(userDetails));
                        // The handler decides bStatus. Only this path writes the status back, so
                        // an empty user id or a zero address leaves the caller's byte untouched.
                        raise_ValidateIntuitID(this, args);
                        *((bool*)(pUserData)) = args.bStatus;
                    }
                }
            }
        }
        public void FireEndUpdateSessionEvent()
        {
            // Like the other Fire methods without data, this makes a new EventArgs for each call
            // and reads nothing back.
            EventArgs args = new EventArgs();
            raise_EndUpdateSession(this, args);
        }
        public void FireSignOutEvent()
        {
            EventArgs args = new EventArgs();
            raise_SignOut(this, args);
        }
        /// <summary>
        /// The returned HGlobal string belongs to the native caller. If TaxOptimizerEndPoint is
        /// left null, a null pointer is returned.
        /// </summary>
        unsafe public byte* FireSingleSignOnForTaxOptimizer()
        {
            // Only the endpoint field is read back after the raise. Anything else a handler sets
            // on these args is dropped.
            Intuit.Dalvevik.Quicken.Interface.App.TaxOptimizerSSOEventArgs args = new Intuit.Dalvevik.Quicken.Interface.App.TaxOptimizerSSOEventArgs();
            raise_SingleSignOnForTaxOptimizerRequest(this, args);
            return ((byte*)(System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(args.TaxOptimizerEndPoint).ToPointer()));
        }
        /// <summary>
        /// The caller builds the args and reads the handler's answers from the same object once
        /// the call returns. The args are handed on as they are.
        /// </summary>
        public void FireStartRegistration(Intuit.Dalvevik.Quicken.Interface.App.SignupEventArgs args)
        {
            raise_StartRegistration(this, args);
        }
        public void FireRequestAuthHeaders(Intuit.Dalvevik.Quicken.Interface.App.RequestAuthHeadersEventArgs args)
        {
            // Raised with the caller's own args, so any headers the handlers write are visible
            // through the caller's reference once this returns.
            raise_RequestAuthHeaders(this, args);
        }
        public void FireGetUserInfo(Intuit.Dalvevik.Quicken.Interface.App.GetUserInfoEventArgs args)
        {
            // Handlers fill the caller's args in place. No copy is made between the caller and the
            // handlers.
            raise_GetUserInfo(this, args);
        }
        public void FireSignIn(Intuit.Dalvevik.Quicken.Interface.App.UpdateUserInfoEventArgs args)
        {
            // Unlike the native ID validation path, no pointer is read here. The caller supplies
            // the args already filled in and reads the answers from them afterwards.
            raise_SignIn(this, args);
        }
        public void FireRegistrationProcessIntro(Intuit.Dalvevik.Quicken.Interface.App.RegistrationIntroEventArgs args)
        {
            // The args reference is passed through as it is, with no check. Handlers receive
            // exactly what the caller supplied.
            raise_RegistrationProcessIntro(this, args);
        }
        public void FireUpdateUserAttribute(Intuit.Dalvevik.Quicken.Interface.App.UserAttributeEventArgs args)
        {
            // Each attribute method runs only its own event's list, even if the caller passes the
            // same args object to both.
            raise_UpdateUserAttribute(this, args);
        }
        public void FireGetUserAttribute(Intuit.Dalvevik.Quicken.Interface.App.UserAttributeEventArgs args)
        {
            raise_GetUserAttribute(this, args);
        }
        public void FireValidateField(Intuit.Dalvevik.Quicken.Interface.App.ValidateFieldEventArgs args)
        {
            // The validation outcome is whatever the handlers leave in the caller's args. The
            // method itself returns nothing.
            raise_ValidateField(this, args);
        }
        /// <summary>
        /// The event is virtual. A subclass override that does not call these accessors stores its
        /// handlers elsewhere, and raise_InstrumentationUpload, which reads the backing field,
        /// would not invoke them.
        /// </summary>
        public virtual event EventHandler<EventArgs> InstrumentationUpload
        {
            // The add and remove accessors lock on this instance, so concurrent subscriptions
            // cannot lose a delegate from the combined list.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                // Combine appends to the end of the list, so handlers run in the order they
                // subscribed. Adding the same handler twice makes it run twice per raise.
                instrumentationUpload = ((EventHandler<EventArgs>)(System.Delegate.Combine(instrumentationUpload, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                // Remove takes out only the last matching occurrence. Removing a handler that was
                // never added leaves the list unchanged, and removing the final one sets the field
                // back to null.
                instrumentationUpload = ((EventHandler<EventArgs>)(System.Delegate.Remove(instrumentationUpload, value)));
            }
        }
        /// <summary>
        /// SpecialName marks the method's name as special in metadata. From C# it is still called
        /// like any other protected method, as each Fire method does.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void raise_InstrumentationUpload(object sender, EventArgs e)
        {
            // The delegate is copied to a local first. This way a remove on another thread between
            // the null check and the call cannot make the call fail.
            EventHandler<EventArgs> evt = instrumentationUpload;
            // With no subscribers, raising is a no-op. The args keep their defaults, and that is
            // what the Fire methods then pass back.
            if ((null != evt))
            {
                // Every subscriber in the invocation list runs in order with the same args object.
                // A value set by one handler can be overwritten by a later one.
                evt.Invoke(sender, e);
            }
        }
        /// <summary>
        /// Subscribers receive the group and the ANSI-decoded text that FireInstrumentationEvent
        /// builds from the native pointer.
        /// </summary>
        public virtual event EventHandler<Intuit.Dalvevik.Quicken.Interface.App.InstrumentationEventArgs> InstrumentationEvent
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                // Every accessor in this class locks the same instance, so subscribing to one
                // event briefly blocks subscribing to or unsubscribing from any other.
                instrumentationEvent = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.InstrumentationEventArgs>)(System.Delegate.Combine(instrumentationEvent, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                instrumentationEvent = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.InstrumentationEventArgs>)(System.Delegate.Remove(instrumentationEvent, value)));
            }
        }
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void raise_InstrumentationEvent(object sender, Intuit.Dalvevik.Quicken.Interface.App.InstrumentationEventArgs e)
        {
            EventHandler<Intuit.Dalvevik.Quicken.Interface.App.InstrumentationEventArgs> evt = instrumentationEvent;
            if ((null != evt))
            {
                evt.Invoke(sender, e);
            }
        }
        /// <summary>
        /// FireUpdateCCErrorFile is the only method here that raises this event.
        /// </summary>
        public virtual event EventHandler<Intuit.Dalvevik.Quicken.Interface.App.FileEventArgs> FileUpdate
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                fileUpdate = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.FileEventArgs>)(System.Delegate.Combine(fileUpdate, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                fileUpdate = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.FileEventArgs>)(System.Delegate.Remove(fileUpdate, value)));
            }
        }
        /// <summary>
        /// Overriding this in a subclass changes what FireUpdateCCErrorFile does, because that
        /// method calls it directly.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void raise_FileUpdate(object sender, Intuit.Dalvevik.Quicken.Interface.App.FileEventArgs e)
        {
            EventHandler<Intuit.Dalvevik.Quicken.Interface.App.FileEventArgs> evt = fileUpdate;
            if ((null != evt))
            {
                evt.Invoke(sender, e);
            }
        }
        /// <summary>
        /// Raised by FireApplicationTitleChanged. Handlers cannot send a new title back through it.
        /// </summary>
        public virtual event EventHandler<Intuit.Dalvevik.Quicken.Interface.App.TitleEventArgs> TitleChange
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                titleChange = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.TitleEventArgs>)(System.Delegate.Combine(titleChange, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                titleChange = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.TitleEventArgs>)(System.Delegate.Remove(titleChange, value)));
            }
        }
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void raise_TitleChange(object sender, Intuit.Dalvevik.Quicken.Interface.App.TitleEventArgs e)
        {
            EventHandler<Intuit.Dalvevik.Quicken.Interface.App.TitleEventArgs> evt = titleChange;
            if ((null != evt))
            {
                evt.Invoke(sender, e);
            }
        }
        /// <summary>
        /// A handler sets Result on the args, and FireSymbolLookUpRequest hands that string to the
        /// native caller.
        /// </summary>
        public virtual event EventHandler<Intuit.Dalvevik.Quicken.Interface.App.SymbolLookupResultArgs> SymbolLookUpRequest
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                symbolLookUpRequest = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.SymbolLookupResultArgs>)(System.Delegate.Combine(symbolLookUpRequest, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                symbolLookUpRequest = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.SymbolLookupResultArgs>)(System.Delegate.Remove(symbolLookUpRequest, value)));
            }
        }
        /// <summary>
        /// If a handler throws, later handlers in the list do not run and FireSymbolLookUpRequest
        /// never reaches its conversion, so no HGlobal block is allocated for that call.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void raise_SymbolLookUpRequest(object sender, Intuit.Dalvevik.Quicken.Interface.App.SymbolLookupResultArgs e)
        {
            EventHandler<Intuit.Dalvevik.Quicken.Interface.App.SymbolLookupResultArgs> evt = symbolLookUpRequest;
            if ((null != evt))
            {
                evt.Invoke(sender, e);
            }
        }
        /// <summary>
        /// Shares the args type with SymbolLookUpRequest, but FireSymbolLookUpSelection raises only
        /// this list.
        /// </summary>
        public virtual event EventHandler<Intuit.Dalvevik.Quicken.Interface.App.SymbolLookupResultArgs> SymbolLookUpSelection
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                symbolLookUpSelection = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.SymbolLookupResultArgs>)(System.Delegate.Combine(symbolLookUpSelection, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                symbolLookUpSelection = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.SymbolLookupResultArgs>)(System.Delegate.Remove(symbolLookUpSelection, value)));
            }
        }
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void raise_SymbolLookUpSelection(object sender, Intuit.Dalvevik.Quicken.Interface.App.SymbolLookupResultArgs e)
        {
            EventHandler<Intuit.Dalvevik.Quicken.Interface.App.SymbolLookupResultArgs> evt = symbolLookUpSelection;
            if ((null != evt))
            {
                evt.Invoke(sender, e);
            }
        }
        /// <summary>
        /// The args come from the caller of FireStartRegistration, so handlers and that caller
        /// share one object.
        /// </summary>
        public virtual event EventHandler<Intuit.Dalvevik.Quicken.Interface.App.SignupEventArgs> StartRegistration
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                startRegistration = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.SignupEventArgs>)(System.Delegate.Combine(startRegistration, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                startRegistration = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.SignupEventArgs>)(System.Delegate.Remove(startRegistration, value)));
            }
        }
        /// <summary>
        /// FireStartRegistration raises StartRegistration. Subclasses can override this raise
        /// method, because every raise method is protected virtual.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void raise_StartRegistration(object sender, Intuit.Dalvevik.Quicken.Interface.App.SignupEventArgs e)
        {
            EventHandler<Intuit.Dalvevik.Quicken.Interface.App.SignupEventArgs> evt = startRegistration;
            if ((null != evt))
            {
                evt.Invoke(sender, e);
            }
        }
        /// <summary>
        /// Raised only through FireRequestAuthHeaders, with args built by its caller.
        /// </summary>
        public virtual event EventHandler<Intuit.Dalvevik.Quicken.Interface.App.RequestAuthHeadersEventArgs> RequestAuthHeaders
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                requestAuthHeaders = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.RequestAuthHeadersEventArgs>)(System.Delegate.Combine(requestAuthHeaders, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                requestAuthHeaders = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.RequestAuthHeadersEventArgs>)(System.Delegate.Remove(requestAuthHeaders, value)));
            }
        }
        /// <summary>
        /// FireRequestAuthHeaders raises RequestAuthHeaders with the args its caller built.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void raise_RequestAuthHeaders(object sender, Intuit.Dalvevik.Quicken.Interface.App.RequestAuthHeadersEventArgs e)
        {
            EventHandler<Intuit.Dalvevik.Quicken.Interface.App.RequestAuthHeadersEventArgs> evt = requestAuthHeaders;
            if ((null != evt))
            {
                evt.Invoke(sender, e);
            }
        }
        public virtual event EventHandler<Intuit.Dalvevik.Quicken.Interface.App.RequestAuthHeadersEventArgs> AuthSignInDialog
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                authSignInDialog = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.RequestAuthHeadersEventArgs>)(System.Delegate.Combine(authSignInDialog, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                authSignInDialog = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.RequestAuthHeadersEventArgs>)(System.Delegate.Remove(authSignInDialog, value)));
            }
        }
        /// <summary>
        /// AuthSignInDialog uses the same args type as RequestAuthHeaders but keeps its own handler
        /// list.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void raise_AuthSignInDialog(object sender, Intuit.Dalvevik.Quicken.Interface.App.RequestAuthHeadersEventArgs e)
        {
            EventHandler<Intuit.Dalvevik.Quicken.Interface.App.RequestAuthHeadersEventArgs> evt = authSignInDialog;
            if ((null != evt))
            {
                evt.Invoke(sender, e);
            }
        }
        /// <summary>
        /// Handlers of this event answer through the GetUserInfoEventArgs object that
        /// FireGetUserInfo passes in.
        /// </summary>
        public virtual event EventHandler<Intuit.Dalvevik.Quicken.Interface.App.GetUserInfoEventArgs> GetUserInfo
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                getUserInfo = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.GetUserInfoEventArgs>)(System.Delegate.Combine(getUserInfo, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                getUserInfo = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.GetUserInfoEventArgs>)(System.Delegate.Remove(getUserInfo, value)));
            }
        }
        /// <summary>
        /// FireGetUserInfo raises GetUserInfo.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void raise_GetUserInfo(object sender, Intuit.Dalvevik.Quicken.Interface.App.GetUserInfoEventArgs e)
        {
            EventHandler<Intuit.Dalvevik.Quicken.Interface.App.GetUserInfoEventArgs> evt = getUserInfo;
            if ((null != evt))
            {
                evt.Invoke(sender, e);
            }
        }
        /// <summary>
        /// Raised by FireResetUserAuthToken with an empty EventArgs made for that call.
        /// </summary>
        public virtual event EventHandler<EventArgs> ResetUserAuthToken
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                resetUserAuthToken = ((EventHandler<EventArgs>)(System.Delegate.Combine(resetUserAuthToken, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                resetUserAuthToken = ((EventHandler<EventArgs>)(System.Delegate.Remove(resetUserAuthToken, value)));
            }
        }
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void raise_ResetUserAuthToken(object sender, EventArgs e)
        {
            EventHandler<EventArgs> evt = resetUserAuthToken;
            if ((null != evt))
            {
                evt.Invoke(sender, e);
            }
        }
        /// <summary>
        /// Handlers get args built by the managed caller of FireSignIn, never args decoded from a
        /// native block.
        /// </summary>
        public virtual event EventHandler<Intuit.Dalvevik.Quicken.Interface.App.UpdateUserInfoEventArgs> SignIn
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                signIn = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.UpdateUserInfoEventArgs>)(System.Delegate.Combine(signIn, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                signIn = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.UpdateUserInfoEventArgs>)(System.Delegate.Remove(signIn, value)));
            }
        }
        /// <summary>
        /// SignIn and ValidateIntuitID share UpdateUserInfoEventArgs but keep separate handler
        /// lists. FireSignIn raises SignIn, FireValidateIntuitIDEvent raises ValidateIntuitID.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void raise_SignIn(object sender, Intuit.Dalvevik.Quicken.Interface.App.UpdateUserInfoEventArgs e)
        {
            EventHandler<Intuit.Dalvevik.Quicken.Interface.App.UpdateUserInfoEventArgs> evt = signIn;
            if ((null != evt))
            {
                evt.Invoke(sender, e);
            }
        }
        /// <summary>
        /// Subscribers decide bStatus, which is the only field written back into the native block.
        /// CurrentUsername is already set when they run.
        /// </summary>
        public virtual event EventHandler<Intuit.Dalvevik.Quicken.Interface.App.UpdateUserInfoEventArgs> ValidateIntuitID
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                validateIntuitID = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.UpdateUserInfoEventArgs>)(System.Delegate.Combine(validateIntuitID, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                validateIntuitID = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.UpdateUserInfoEventArgs>)(System.Delegate.Remove(validateIntuitID, value)));
            }
        }
        /// <summary>
        /// With no subscribers, bStatus keeps whatever the args constructor set, and
        /// FireValidateIntuitIDEvent still writes that value into the first byte of the native
        /// block.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void raise_ValidateIntuitID(object sender, Intuit.Dalvevik.Quicken.Interface.App.UpdateUserInfoEventArgs e)
        {
            EventHandler<Intuit.Dalvevik.Quicken.Interface.App.UpdateUserInfoEventArgs> evt = validateIntuitID;
            if ((null != evt))
            {
                evt.Invoke(sender, e);
            }
        }
        /// <summary>
        /// Raised by FireRegistrationProcessIntro with the caller's args.
        /// </summary>
        public virtual event EventHandler<Intuit.Dalvevik.Quicken.Interface.App.RegistrationIntroEventArgs> RegistrationProcessIntro
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                registrationProcessIntro = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.RegistrationIntroEventArgs>)(System.Delegate.Combine(registrationProcessIntro, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                registrationProcessIntro = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.RegistrationIntroEventArgs>)(System.Delegate.Remove(registrationProcessIntro, value)));
            }
        }
        /// <summary>
        /// FireRegistrationProcessIntro raises RegistrationProcessIntro.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void raise_RegistrationProcessIntro(object sender, Intuit.Dalvevik.Quicken.Interface.App.RegistrationIntroEventArgs e)
        {
            EventHandler<Intuit.Dalvevik.Quicken.Interface.App.RegistrationIntroEventArgs> evt = registrationProcessIntro;
            if ((null != evt))
            {
                evt.Invoke(sender, e);
            }
        }
        /// <summary>
        /// Raised by FireCloseAllManagedWindows. The args carry no data.
        /// </summary>
        public virtual event EventHandler<EventArgs> CloseManagedWindows
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                closeManagedWindows = ((EventHandler<EventArgs>)(System.Delegate.Combine(closeManagedWindows, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                closeManagedWindows = ((EventHandler<EventArgs>)(System.Delegate.Remove(closeManagedWindows, value)));
            }
        }
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void raise_CloseManagedWindows(object sender, EventArgs e)
        {
            EventHandler<EventArgs> evt = closeManagedWindows;
            if ((null != evt))
            {
                evt.Invoke(sender, e);
            }
        }
        /// <summary>
        /// Handlers get the UserAttributeEventArgs built by the caller of FireUpdateUserAttribute.
        /// </summary>
        public virtual event EventHandler<Intuit.Dalvevik.Quicken.Interface.App.UserAttributeEventArgs> UpdateUserAttribute
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                updateUserAttribute = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.UserAttributeEventArgs>)(System.Delegate.Combine(updateUserAttribute, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                updateUserAttribute = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.UserAttributeEventArgs>)(System.Delegate.Remove(updateUserAttribute, value)));
            }
        }
        /// <summary>
        /// UpdateUserAttribute and GetUserAttribute share UserAttributeEventArgs but keep separate
        /// handler lists. FireUpdateUserAttribute and FireGetUserAttribute raise them.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void raise_UpdateUserAttribute(object sender, Intuit.Dalvevik.Quicken.Interface.App.UserAttributeEventArgs e)
        {
            EventHandler<Intuit.Dalvevik.Quicken.Interface.App.UserAttributeEventArgs> evt = updateUserAttribute;
            if ((null != evt))
            {
                evt.Invoke(sender, e);
            }
        }
        /// <summary>
        /// Raised by FireGetUserAttribute. Any attribute value a handler returns travels back on
        /// the caller's args.
        /// </summary>
        public virtual event EventHandler<Intuit.Dalvevik.Quicken.Interface.App.UserAttributeEventArgs> GetUserAttribute
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                getUserAttribute = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.UserAttributeEventArgs>)(System.Delegate.Combine(getUserAttribute, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                getUserAttribute = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.UserAttributeEventArgs>)(System.Delegate.Remove(getUserAttribute, value)));
            }
        }
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void raise_GetUserAttribute(object sender, Intuit.Dalvevik.Quicken.Interface.App.UserAttributeEventArgs e)
        {
            EventHandler<Intuit.Dalvevik.Quicken.Interface.App.UserAttributeEventArgs> evt = getUserAttribute;
            if ((null != evt))
            {
                evt.Invoke(sender, e);
            }
        }
        /// <summary>
        /// Raised by FireEndUpdateSessionEvent with an empty EventArgs. Nothing is read back.
        /// </summary>
        public virtual event EventHandler<EventArgs> EndUpdateSession
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                endUpdateSession = ((EventHandler<EventArgs>)(System.Delegate.Combine(endUpdateSession, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                endUpdateSession = ((EventHandler<EventArgs>)(System.Delegate.Remove(endUpdateSession, value)));
            }
        }
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void raise_EndUpdateSession(object sender, EventArgs e)
        {
            EventHandler<EventArgs> evt = endUpdateSession;
            if ((null != evt))
            {
                evt.Invoke(sender, e);
            }
        }
        /// <summary>
        /// Handlers get the caller's ValidateFieldEventArgs and report on that same object.
        /// </summary>
        public virtual event EventHandler<Intuit.Dalvevik.Quicken.Interface.App.ValidateFieldEventArgs> ValidateField
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                validateField = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.ValidateFieldEventArgs>)(System.Delegate.Combine(validateField, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                validateField = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.ValidateFieldEventArgs>)(System.Delegate.Remove(validateField, value)));
            }
        }
        /// <summary>
        /// FireValidateField raises ValidateField.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void raise_ValidateField(object sender, Intuit.Dalvevik.Quicken.Interface.App.ValidateFieldEventArgs e)
        {
            EventHandler<Intuit.Dalvevik.Quicken.Interface.App.ValidateFieldEventArgs> evt = validateField;
            if ((null != evt))
            {
                evt.Invoke(sender, e);
            }
        }
        /// <summary>
        /// Raised by FireSignOutEvent. Subscribers learn only that the call happened.
        /// </summary>
        public virtual event EventHandler<EventArgs> SignOut
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                signOut = ((EventHandler<EventArgs>)(System.Delegate.Combine(signOut, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                signOut = ((EventHandler<EventArgs>)(System.Delegate.Remove(signOut, value)));
            }
        }
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void raise_SignOut(object sender, EventArgs e)
        {
            EventHandler<EventArgs> evt = signOut;
            if ((null != evt))
            {
                evt.Invoke(sender, e);
            }
        }
        /// <summary>
        /// The URL and store path are already managed strings when these handlers run.
        /// </summary>
        public virtual event EventHandler<Intuit.Dalvevik.Quicken.Interface.App.AutoPatchFileDownloaderArgs> AutoPatchFileDownloaderRequest
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                autoPatchFileDownloaderRequest = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.AutoPatchFileDownloaderArgs>)(System.Delegate.Combine(autoPatchFileDownloaderRequest, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                autoPatchFileDownloaderRequest = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.AutoPatchFileDownloaderArgs>)(System.Delegate.Remove(autoPatchFileDownloaderRequest, value)));
            }
        }
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void raise_AutoPatchFileDownloaderRequest(object sender, Intuit.Dalvevik.Quicken.Interface.App.AutoPatchFileDownloaderArgs e)
        {
            EventHandler<Intuit.Dalvevik.Quicken.Interface.App.AutoPatchFileDownloaderArgs> evt = autoPatchFileDownloaderRequest;
            if ((null != evt))
            {
                evt.Invoke(sender, e);
            }
        }
        /// <summary>
        /// A handler is expected to set ContactMessage. With several subscribers, the last one to
        /// set it decides what the native caller receives.
        /// </summary>
        public virtual event EventHandler<Intuit.Dalvevik.Quicken.Interface.App.ContactsMessageArgs> ContactMessageRequest
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                contactMessageRequest = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.ContactsMessageArgs>)(System.Delegate.Combine(contactMessageRequest, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                contactMessageRequest = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.ContactsMessageArgs>)(System.Delegate.Remove(contactMessageRequest, value)));
            }
        }
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void raise_ContactMessageRequest(object sender, Intuit.Dalvevik.Quicken.Interface.App.ContactsMessageArgs e)
        {
            EventHandler<Intuit.Dalvevik.Quicken.Interface.App.ContactsMessageArgs> evt = contactMessageRequest;
            if ((null != evt))
            {
                evt.Invoke(sender, e);
            }
        }
        /// <summary>
        /// Handlers see both paths and report through Result, which the native caller receives as a
        /// uint.
        /// </summary>
        public virtual event EventHandler<Intuit.Dalvevik.Quicken.Interface.App.TT_InitializeEventArgs> TurboTaxImportInitializeRequest
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                turboTaxImportInitializeRequest = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.TT_InitializeEventArgs>)(System.Delegate.Combine(turboTaxImportInitializeRequest, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                turboTaxImportInitializeRequest = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.TT_InitializeEventArgs>)(System.Delegate.Remove(turboTaxImportInitializeRequest, value)));
            }
        }
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void raise_TurboTaxImportInitializeRequest(object sender, Intuit.Dalvevik.Quicken.Interface.App.TT_InitializeEventArgs e)
        {
            EventHandler<Intuit.Dalvevik.Quicken.Interface.App.TT_InitializeEventArgs> evt = turboTaxImportInitializeRequest;
            if ((null != evt))
            {
                evt.Invoke(sender, e);
            }
        }
        /// <summary>
        /// Fires once per taxpayer-names request. Every output the native caller receives comes
        /// from what these handlers set on the args.
        /// </summary>
        public virtual event EventHandler<Intuit.Dalvevik.Quicken.Interface.App.TT_GetTaxPayerNamesEventArgs> TurboTaxGetTaxPayerNamesRequest
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                turboTaxGetTaxPayerNamesRequest = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.TT_GetTaxPayerNamesEventArgs>)(System.Delegate.Combine(turboTaxGetTaxPayerNamesRequest, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                turboTaxGetTaxPayerNamesRequest = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.TT_GetTaxPayerNamesEventArgs>)(System.Delegate.Remove(turboTaxGetTaxPayerNamesRequest, value)));
            }
        }
        /// <summary>
        /// The handler must fill in the result, both sizes, the year and the names.
        /// FireTurboTaxGetTaxPayerNames copies out exactly what it sets.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void raise_TurboTaxGetTaxPayerNamesRequest(object sender, Intuit.Dalvevik.Quicken.Interface.App.TT_GetTaxPayerNamesEventArgs e)
        {
            EventHandler<Intuit.Dalvevik.Quicken.Interface.App.TT_GetTaxPayerNamesEventArgs> evt = turboTaxGetTaxPayerNamesRequest;
            if ((null != evt))
            {
                // With no handlers the Fire method still reads Result. If that default is 0, the
                // sizes and year written out are also the args' own defaults.
                evt.Invoke(sender, e);
            }
        }
        /// <summary>
        /// Handlers receive the zero-extended handle in QDBHandle and report success through
        /// Result.
        /// </summary>
        public virtual event EventHandler<Intuit.Dalvevik.Quicken.Interface.App.TT_DoImportEventArgs> TurboTaxImportDataRequest
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                turboTaxImportDataRequest = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.TT_DoImportEventArgs>)(System.Delegate.Combine(turboTaxImportDataRequest, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                turboTaxImportDataRequest = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.TT_DoImportEventArgs>)(System.Delegate.Remove(turboTaxImportDataRequest, value)));
            }
        }
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void raise_TurboTaxImportDataRequest(object sender, Intuit.Dalvevik.Quicken.Interface.App.TT_DoImportEventArgs e)
        {
            EventHandler<Intuit.Dalvevik.Quicken.Interface.App.TT_DoImportEventArgs> evt = turboTaxImportDataRequest;
            if ((null != evt))
            {
                evt.Invoke(sender, e);
            }
        }

        /// <summary>
        /// Handlers answer by setting TaxOptimizerEndPoint, which becomes a new HGlobal string for
        /// the native caller.
        /// </summary>
        public virtual event EventHandler<Intuit.Dalvevik.Quicken.Interface.App.TaxOptimizerSSOEventArgs> SingleSignOnForTaxOptimizerRequest
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                singleSignOnForTaxOptimizerRequest = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.TaxOptimizerSSOEventArgs>)(System.Delegate.Combine(singleSignOnForTaxOptimizerRequest, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                singleSignOnForTaxOptimizerRequest = ((EventHandler<Intuit.Dalvevik.Quicken.Interface.App.TaxOptimizerSSOEventArgs>)(System.Delegate.Remove(singleSignOnForTaxOptimizerRequest, value)));
            }
        }
        /// <summary>
        /// The handler is expected to set TaxOptimizerEndPoint. FireSingleSignOnForTaxOptimizer
        /// converts it for the native caller after this returns.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void raise_SingleSignOnForTaxOptimizerRequest(object sender, Intuit.Dalvevik.Quicken.Interface.App.TaxOptimizerSSOEventArgs e)
        {
            EventHandler<Intuit.Dalvevik.Quicken.Interface.App.TaxOptimizerSSOEventArgs> evt = singleSignOnForTaxOptimizerRequest;
            if ((null != evt))
            {
                evt.Invoke(sender, e);
            }
        }
    }
}
