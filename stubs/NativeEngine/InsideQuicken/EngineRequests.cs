// Stand-in for the requests the engine (qw.dll) makes of the managed side from its own screens:
// the stand-in's window offers each as a button, the text box as its input, and shows the answer.
// The buttons of the plug-in panels come last (EnginePlugIns.cs and the bill-pay part's entries).
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Intuit.Dalvevik.Quicken.Interface.App;
using Intuit.VALRENO.BillPay.Helper;
using QuickenInteropNS;

namespace InsideQuicken
{
    internal static unsafe class EngineRequests
    {
        /// <summary>
        /// Adds the requests below the label: security lookup and selection for the name in the
        /// box, a patch download of the URL in the box, the support contact message, the CC error
        /// file update, a sign-in for the engine's auth headers, the usage upload, the registration
        /// intro and start for the type in the box, the check of a "kind;value" field and the
        /// import of the tax-return file in the box; then the tax optimizer panel, its drift
        /// alerts, the bill-pay panel and the bill-pay entries, with the reminder id, the reminder
        /// JSON, the refresh time or "width;height" in the box.
        /// </summary>
        internal static void AddTo(Form window, Label label)
        {
            var input = new TextBox { Width = 300 };
            var panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            panel.Controls.Add(input);
            Add(panel, label, "Look up security", () => Call(input.Text, name => (IntPtr)CQMainManager.Instance().FireSymbolLookUpRequest((byte*)name)));
            Add(panel, label, "Select security", () => Call(input.Text, name => (IntPtr)CQMainManager.Instance().FireSymbolLookUpSelection((byte*)name)));
            Add(panel, label, "Download patch", () =>
            {
                string path = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(input.Text).LocalPath));
                Call(input.Text, url =>
                {
                    Call(path, store =>
                    {
                        CQMainManager.Instance().FireAutoPatchFileDownloaderRequest((byte*)url, (byte*)store);
                        return IntPtr.Zero;
                    });
                    return IntPtr.Zero;
                });
                return path + ", " + new FileInfo(path).Length + " bytes";
            });
            Add(panel, label, "Contact message", () => Call("", none => (IntPtr)CQMainManager.Instance().FireGetContactMessageRequest()));
            Add(panel, label, "Update CC error file", () =>
            {
                string path = CQWAppManager.Instance().LogFolder + "\\Log\\CCLogToolXML.xml";
                Call(path, file =>
                {
                    CQMainManager.Instance().FireUpdateCCErrorFile((byte*)file);
                    return IntPtr.Zero;
                });
                return path;
            });
            Add(panel, label, "Sign in", () =>
            {
                CQMainManager.Instance().FireRequestAuthHeaders(new RequestAuthHeadersEventArgs { ShowUIAlways = true, bMaintainSession = true });
                return "requested";
            });
            Add(panel, label, "Upload usage", () =>
            {
                CQMainManager.Instance().FireInstrumentationUploadEvent();
                return "started";
            });
            Add(panel, label, "Registration intro", () => CQMainManager.Instance().FireRegistrationProcessIntro(new RegistrationIntroEventArgs { RegFlowEnum = RegistrationType(input.Text) }));
            Add(panel, label, "Start registration", () => CQMainManager.Instance().FireStartRegistration(new SignupEventArgs { RegType = RegistrationType(input.Text) }));
            Add(panel, label, "Validate field", () => ValidateField(input.Text));
            Add(panel, label, "Import tax return", () => ImportTaxReturn(input.Text));
            Add(panel, label, "Tax optimizer", () => EnginePlugIns.ShowTaxOptimizer());
            Add(panel, label, "Drift alerts", () => EnginePlugIns.AskDriftAlerts());
            Add(panel, label, "Bill pay", () => EnginePlugIns.ShowBillPay());
            Add(panel, label, "Get started", () => BillPayHelper.Instance.LaunchGetStartedPage());
            Add(panel, label, "Add biller", () => BillPayHelper.Instance.LaunchAddBillerDialog(uint.Parse(input.Text)));
            Add(panel, label, "Account summary", () => BillPayHelper.Instance.LaunchAccountSummaryDialog());
            Add(panel, label, "Set up bill", () => "biller " + BillPayHelper.Instance.SetupBill(input.Text));
            Add(panel, label, "Fetch billers", () => BillPayHelper.Instance.FetchBillersAndRemindersForOSU().ToString());
            Add(panel, label, "Refresh billers", () => BillPayHelper.Instance.RefreshBillersAndRemindersForOSU().ToString());
            Add(panel, label, "Refresh bills", () => BillPayHelper.Instance.RefreshBillDashBoard(input.Text));
            Add(panel, label, "Bill pay size", () =>
            {
                string[] size = input.Text.Split(';');
                BillPayHelper.Instance.SetBillPayWindowPosition(int.Parse(size[0]), int.Parse(size[1]));
            });
            window.Controls.Add(panel);
        }

        private static void Add(FlowLayoutPanel panel, Label label, string text, Action request)
        {
            Add(panel, label, text, () =>
            {
                request();
                return "done";
            });
        }

        private static void Add(FlowLayoutPanel panel, Label label, string text, Func<string> request)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (sender, e) =>
            {
                try
                {
                    label.Text += Environment.NewLine + text + ": " + request();
                }
                catch (Exception ex)
                {
                    label.Text += Environment.NewLine + text + " failed: " + ex.Message;
                }
            };
            panel.Controls.Add(button);
        }

        /// <summary>
        /// The registration type named or numbered in the text; none when it is empty.
        /// </summary>
        private static RegFlowSelection.RegistrationType RegistrationType(string text)
        {
            return text.Length == 0 ? RegFlowSelection.RegistrationType.NoType
                : (RegFlowSelection.RegistrationType)Enum.Parse(typeof(RegFlowSelection.RegistrationType), text, true);
        }

        /// <summary>
        /// Checks the value after the first ';' as the kind of field before it.
        /// </summary>
        private static string ValidateField(string text)
        {
            string[] kindAndValue = text.Split(new[] { ';' }, 2);
            var args = new ValidateFieldEventArgs
            {
                FieldToCheck = (eValidateField)Enum.Parse(typeof(eValidateField), kindAndValue[0], true),
                StrToCheck = kindAndValue.Length > 1 ? kindAndValue[1] : ""
            };
            CQMainManager.Instance().FireValidateField(args);
            if (!args.bStatus)
            {
                return "not checked";
            }
            return args.bValid ? "valid, " + args.ValidatedString : "not valid, " + args.ErrorMsg;
        }

        /// <summary>
        /// The engine's import: it reads the file, asks for the names on the return and imports
        /// its values, stopping when the file cannot be read. The name buffers hold the whole
        /// file, so no name can overrun them.
        /// </summary>
        private static string ImportTaxReturn(string file)
        {
            uint initialized = 0;
            Call(file, name =>
            {
                Call("", exportDefinition =>
                {
                    initialized = CQMainManager.Instance().FireTurboTaxImportInitialize((byte*)name, (byte*)exportDefinition);
                    return IntPtr.Zero;
                });
                return IntPtr.Zero;
            });
            if (initialized != 0)
            {
                return "initialize " + initialized;
            }
            var taxPayer = new byte[new FileInfo(file).Length + 1];
            var spouse = new byte[taxPayer.Length];
            ushort taxPayerSize = 0, spouseSize = 0, year = 0;
            uint named;
            string names;
            fixed (byte* taxPayerName = taxPayer, spouseName = spouse)
            {
                named = CQMainManager.Instance().FireTurboTaxGetTaxPayerNames(taxPayerName, &taxPayerSize, spouseName, &spouseSize, &year);
                names = Marshal.PtrToStringAnsi((IntPtr)taxPayerName) + " / " + Marshal.PtrToStringAnsi((IntPtr)spouseName) + ", " + year;
            }
            return "initialize 0, names " + named + " (" + names + "), import " + CQMainManager.Instance().FireTurboTaxImportData(0);
        }

        /// <summary>
        /// Hands the text to the request as a native ANSI string and returns the ANSI answer, which
        /// the engine owns and frees, like the engine.
        /// </summary>
        private static string Call(string text, Func<IntPtr, IntPtr> request)
        {
            IntPtr ansi = Marshal.StringToHGlobalAnsi(text);
            try
            {
                IntPtr answer = request(ansi);
                string result = Marshal.PtrToStringAnsi(answer);
                Marshal.FreeHGlobal(answer);
                return result;
            }
            finally
            {
                Marshal.FreeHGlobal(ansi);
            }
        }
    }
}
