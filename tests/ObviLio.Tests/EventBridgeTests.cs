/*
 * Drives CQMainManager's Fire methods with raw pointers as a native caller would. The tests check
 * that each method hands its inputs to the subscribed handler and turns the handler's answer back
 * into ANSI text, numbers or status bytes. Strings go in through Marshal.StringToHGlobalAnsi and
 * come back through Ansi. The tests free both their own buffers and the returned ones with
 * FreeHGlobal. One test checks the defaults when no handler is subscribed.
 */
using System;
using System.Runtime.InteropServices;
using Intuit.Dalvevik.Quicken.Interface.App;
using QuickenInteropNS;
using Xunit;

namespace ObviLio.Tests
{
    /// <summary>
    /// The native side of CQMainManager, driven with HGlobal memory. Each test uses its own
    /// instance, so no handler leaks between tests.
    /// </summary>
    public unsafe class EventBridgeTests
    {
        private static string Ansi(byte* p)
        {
            // Reads a zero-terminated ANSI string at the pointer; a null pointer gives null.
            return Marshal.PtrToStringAnsi((IntPtr)p);
        }

        [Fact]
        public void InstrumentationEventHandsTheTextAndGroupToTheSubscriber()
        {
            var manager = new CQMainManager();
            InstrumentationEventArgs received = null;
            manager.InstrumentationEvent += (s, e) => received = e;
            IntPtr text = Marshal.StringToHGlobalAnsi("FirstUse/ForgotID");
            try
            {
                // The group goes over as an int, as a native caller passes it, and reaches the
                // handler as enumEventGroup.
                manager.FireInstrumentationEvent((int)enumEventGroup.MSDE_FirstUse, (byte*)text);
            }
            finally
            {
                // Freed right after the call, so the handler must already hold its own copy of the
                // text.
                Marshal.FreeHGlobal(text);
            }
            Assert.Equal("FirstUse/ForgotID", received.EventData);
            Assert.Equal(enumEventGroup.MSDE_FirstUse, received.EventGroup);
        }

        [Fact]
        public void SymbolLookUpAndContactMessageReturnTheHandlersAnswerAsAnsi()
        {
            var manager = new CQMainManager();
            // The answer is built from the name passed in, so the test sees the name cross both
            // ways.
            manager.SymbolLookUpRequest += (s, e) => e.Result = "INTU;Intuit Inc;False;NASDAQ;US;" + e.SecurityName;
            manager.ContactMessageRequest += (s, e) => e.ContactMessage = "Call us";
            IntPtr name = Marshal.StringToHGlobalAnsi("Intuit");
            // The returned buffers are freed with FreeHGlobal below, so they are treated as
            // HGlobal memory the caller owns.
            byte* symbol = manager.FireSymbolLookUpRequest((byte*)name);
            byte* message = manager.FireGetContactMessageRequest();
            try
            {
                Assert.Equal("INTU;Intuit Inc;False;NASDAQ;US;Intuit", Ansi(symbol));
                Assert.Equal("Call us", Ansi(message));
            }
            finally
            {
                Marshal.FreeHGlobal(name);
                Marshal.FreeHGlobal((IntPtr)symbol);
                Marshal.FreeHGlobal((IntPtr)message);
            }
        }

        [Fact]
        public void WithoutSubscribersTheCallerGetsNullAndDefaults()
        {
            var manager = new CQMainManager();
            IntPtr name = Marshal.StringToHGlobalAnsi("Intuit");
            try
            {
                // With no handler, the string-returning calls give null pointers, compared with ==
                // because they are pointers.
                Assert.True(manager.FireSymbolLookUpSelection((byte*)name) == null);
                Assert.True(manager.FireGetContactMessageRequest() == null);
                Assert.True(manager.FireSingleSignOnForTaxOptimizer() == null);
                // One buffer serves for both string arguments. The unhandled initialize call
                // returns 0 and the data call returns false.
                Assert.Equal(0u, manager.FireTurboTaxImportInitialize((byte*)name, (byte*)name));
                Assert.False(manager.FireTurboTaxImportData(7));
                // Passes only if FireValidateField does not throw without a handler.
                manager.FireValidateField(new ValidateFieldEventArgs());
            }
            finally
            {
                Marshal.FreeHGlobal(name);
            }
        }

        [Fact]
        public void NewFireMethodsHandTheCallersArgsToTheHandler()
        {
            var manager = new CQMainManager();
            manager.ValidateField += (s, e) =>
            {
                e.bStatus = true;
                e.bValid = e.FieldToCheck == eValidateField.CITY && e.StrToCheck == "Reno";
            };
            var args = new ValidateFieldEventArgs { FieldToCheck = eValidateField.CITY, StrToCheck = "Reno" };
            // The handler works on the caller's own args object, so its results are read straight
            // from args.
            manager.FireValidateField(args);
            Assert.True(args.bStatus);
            Assert.True(args.bValid);
        }

        [Fact]
        public void ValidateIntuitIdReadsAPointerSizedAddressAndWritesTheStatusByte()
        {
            var manager = new CQMainManager();
            string seen = null;
            manager.ValidateIntuitID += (s, e) =>
            {
                seen = e.CurrentUsername;
                e.bStatus = true;
            };
            // The status byte sits at offset 0 and the details pointer, unaligned, at offset 5, so
            // the block is 5 + IntPtr.Size bytes.
            IntPtr block = Marshal.AllocHGlobal(5 + IntPtr.Size);
            // The user name sits 8 bytes into the details block, so the block gets 8 bytes on top
            // of the struct.
            IntPtr details = Marshal.AllocHGlobal(8 + sizeof(UpdateUserInfoDetails));
            try
            {
                // Five letters plus the zero terminator.
                byte[] user = { (byte)'a', (byte)'l', (byte)'i', (byte)'c', (byte)'e', 0 };
                Marshal.Copy(user, 0, details + 8, user.Length);
                *(byte*)block = 0;
                *(IntPtr*)((byte*)block + 5) = details;
                // The handler's bStatus = true comes back as 1 in the status byte.
                manager.FireValidateIntuitIDEvent((void*)block);
                Assert.Equal("alice", seen);
                Assert.Equal(1, *(byte*)block);

                *(byte*)block = 7;
                *(IntPtr*)((byte*)block + 5) = IntPtr.Zero;
                // With a null details pointer the status byte keeps its 7.
                manager.FireValidateIntuitIDEvent((void*)block);
                Assert.Equal(7, *(byte*)block);
            }
            finally
            {
                Marshal.FreeHGlobal(block);
                Marshal.FreeHGlobal(details);
            }
        }

        [Fact]
        public void TaxPayerNamesAreCopiedAndANameTooLongForItsSizeComesBackEmpty()
        {
            var manager = new CQMainManager();
            manager.TurboTaxGetTaxPayerNamesRequest += (s, e) =>
            {
                e.Result = 0;
                e.TaxYear = 2023;
                e.TaxPayerName = "Ann";
                // Size 4 fits "Ann" with its terminator.
                e.TaxPayerBufferSize = 4;
                e.SpouseName = "Robert";
                // Size 3 is too small for "Robert", so the spouse name comes back empty.
                e.SpouseBufferSize = 3;
            };
            byte* taxPayer = stackalloc byte[16];
            byte* spouse = stackalloc byte[16];
            // Set first so that an empty result shows the buffer was actually written.
            spouse[0] = (byte)'x';
            ushort taxPayerSize = 16, spouseSize = 16, year = 0;
            // The sizes and the year go by pointer, and the handler's year is written back through
            // it.
            uint result = manager.FireTurboTaxGetTaxPayerNames(taxPayer, &taxPayerSize, spouse, &spouseSize, &year);
            Assert.Equal(0u, result);
            Assert.Equal(2023, year);
            Assert.Equal("Ann", Ansi(taxPayer));
            Assert.Equal("", Ansi(spouse));
        }
    }
}
