// Stand-in for the requests the engine (qw.dll) makes of the managed side from its own screens:
// the stand-in's window offers each as a button, the text box as its input, and shows the answer.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Intuit.Dalvevik.Quicken.Interface.App;
using QuickenInteropNS;

namespace InsideQuicken
{
    internal static unsafe class EngineRequests
    {
        /// <summary>
        /// Adds the requests below the label: security lookup and selection for the name in the
        /// box, a patch download of the URL in the box, the support contact message, the CC error
        /// file update, a sign-in for the engine's auth headers and the usage upload.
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
            window.Controls.Add(panel);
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
